/*
 * Ranks players by how many children each one's winning-deck transform holds and, each time the
 * component is enabled, rewrites this object's TextMeshPro text with a placement table. Index 0 is
 * labelled Player and the others Computer N; winningDecks needs an entry for each player the
 * GameManager counts.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ResultsDisplay : MonoBehaviour
{
    [SerializeField]
    private GameManager gameManager;

    [SerializeField]
    private List<Transform> winningDecks;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    private void OnEnable()
    {
        List<string> scores = new List<string>();
        for (int i = 0; i < gameManager.GetNumberOfPlayers(); ++i)
        {
            // Stores 999 minus the count plus the index, so 12 cards for player 0 becomes "987_0"
            // and 5 cards becomes "994_1"; sorting then lists bigger counts first.
            scores.Add($"{Mathf.Abs(999 - winningDecks[i].transform.childCount)}_{i}");
        }

        scores.Sort();

        string scoreString = "";
        int rank = 1;
        foreach (string score in scores)
        {
            string[] split = score.Split('_');
            // Undoes the encoding: 999 - 987 gives back 12.
            int childCount = Mathf.Abs(999 - int.Parse(split[0]));
            int id = int.Parse(split[1]);

            // Ranks past 4 add no line.
            switch (rank)
            {
                case 1:
                    scoreString += $"{rank}st Place:\t {((id == 0) ? "Player" : $"Computer {id}")}\t  ({childCount.ToString("00")})\r\n";
                    break;
                case 2:
                    scoreString += $"{rank}nd Place:\t {((id == 0) ? "Player" : $"Computer {id}")}\t  ({childCount.ToString("00")})\r\n";
                    break;
                case 3:
                    scoreString += $"{rank}rd Place:\t {((id == 0) ? "Player" : $"Computer {id}")}\t  ({childCount.ToString("00")})\r\n";
                    break;
                case 4:
                    scoreString += $"{rank}th Place:\t {((id == 0) ? "Player" : $"Computer {id}")}\t  ({childCount.ToString("00")})\r\n";
                    break;
            }

            ++rank;
        }

        GetComponent<TextMeshProUGUI>().text = scoreString;
    }
}
