/*
 * Shows one anime entry as a 3D card. SetMyAnime stores the data, fills the text labels and starts
 * a coroutine that downloads the large picture onto the card's material. Episodes, Rating and Year
 * return the values that ComputerBrain and GameManager compare each round. The pointer handlers
 * act only while the card's parent is tagged Player. Tilting and clicking also require GameManager
 * to be in its card select state, and a click hands the card to GameManager.SelectCard.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using DG.Tweening;

public class Card : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [SerializeField]
    private MeshRenderer cardImageRenderer;
    [SerializeField]
    private TextMeshPro tmpName;
    [SerializeField]
    private TextMeshPro tmpYear;
    [SerializeField]
    private TextMeshPro tmpEpisodes;
    [SerializeField]
    private TextMeshPro tmpRating;

    private AnimeWrapper myAnime;
    GameManager gameManager;

    bool IsUp;

    private void Start()
    {
        gameManager = FindObjectOfType<GameManager>();
    }

    public float Episodes()
    {
        return myAnime.node.num_episodes;
    }

    public float Rating()
    {
        return myAnime.node.mean;
    }

    /// <summary>
    /// Parses the first four characters of start_date as the year, so it throws if the string is
    /// shorter than four characters or those characters are not digits.
    /// </summary>
    public float Year()
    {
        return int.Parse(myAnime.node.start_date.Substring(0, 4));
    }

    public void SetMyAnime(AnimeWrapper anime)
    {
        myAnime = anime;
        StartCoroutine("DownloadImage", myAnime.node.main_picture.large);
        tmpName.text = myAnime.node.title;
        tmpEpisodes.text = myAnime.node.num_episodes.ToString();
        tmpRating.text = myAnime.node.mean.ToString();
        tmpYear.text = myAnime.node.start_date.Substring(0, 4);
    }

    IEnumerator DownloadImage(string imageURL)
    {
        using UnityWebRequest www = UnityWebRequestTexture.GetTexture(imageURL);
        yield return www.SendWebRequest();

        // On failure the error is only logged, and the material keeps whatever texture it already
        // had.
        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(www.error);
        }
        else
        {
            cardImageRenderer.material.SetTexture("_BaseMap", DownloadHandlerTexture.GetContent(www));
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (transform.parent.tag == "Player")
        {
            if (gameManager.IsChooseState())
            {
                // Tilts the card to 40 degrees on X while hovered; leaving it returns the card to
                // the 30 degrees that PlayingHand gives cards in a hand.
                transform.DOLocalRotate(Vector3.right * 40, 0.25f).OnComplete(() => { IsUp = true; });
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (transform.parent.tag == "Player")
        {
            transform.DOLocalRotate(Vector3.right * 30, 0.25f).OnComplete(() => {IsUp = false; });
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (transform.parent.tag == "Player")
        {
            if (gameManager.IsChooseState())
            {
                // Jumps any running tween to its end before the card leaves the hand.
                transform.DOComplete();
                gameManager.SelectCard(this);
            }
        }
    }
}
