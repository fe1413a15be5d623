/*
 * Fetches a ranked list of TV anime from the web API, shuffles it and instantiates one card for
 * each entry under the deck transform. LoadCards starts the request as a coroutine and reports
 * back through its two callbacks. GameManager uses these callbacks either to deal cards or to
 * return to its pre-game state.
 */
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class Dealer : MonoBehaviour
{
    [SerializeField]
    private GameObject cardPrefab;
    [Space]
    [SerializeField]
    private Transform deck;

    void Start()
    {

    }

    [Button]
    public void LoadCards(int players,System.Action callback,System.Action failed)
    {
        StartCoroutine(LoadCardsRoutine(players,callback,failed));
    }

    IEnumerator LoadCardsRoutine(int players,System.Action callback,System.Action failed)
    {
        // 30 cards split evenly among 3 players, and 32 cards split evenly among 2 or 4.
        var limit = players == 3 ? 30 : 32;
        
        using UnityWebRequest www = UnityWebRequest.Get($"{MyAnimeListAPISettings.API_URL}/anime/ranking?ranking_type=tv&limit={limit}&fields=rank,start_date,num_episodes,popularity,mean");
        www.SetRequestHeader("X-MAL-CLIENT-ID", MyAnimeListAPISettings.CLIENT_ID);
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(www.error);
            failed.Invoke();
        }
        else
        {
            Debug.Log(www.downloadHandler.text);
            AnimeMainWrapper animeMainWrapper = JsonUtility.FromJson<AnimeMainWrapper>(www.downloadHandler.text);
            // Shuffles the list in place by swapping the first entry with a randomly chosen index
            // 1000 times.
            for (int i = 0; i < 1000; i++)
            {
                var index = Random.Range(0, animeMainWrapper.data.Count);
                var value = animeMainWrapper.data[0];
                animeMainWrapper.data[0] = animeMainWrapper.data[index];
                animeMainWrapper.data[index] = value;
            }
            foreach (var anime in animeMainWrapper.data)
            {
                // Every card spawns 15 units above the world origin as a child of deck, then gets
                // its anime data and starts its image download.
                var card = Instantiate(cardPrefab, Vector3.up*15, Quaternion.identity, deck).GetComponent<Card>();
                card.SetMyAnime(anime);
            }
            yield return new WaitForSeconds(3);
            // The callback runs only on success; a failed request runs failed instead.
            callback.Invoke();

        }
    }
}
