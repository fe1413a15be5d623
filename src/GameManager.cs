/*
 * Runs the card game as a state machine. NextPhase reads gameState and calls the handler for that
 * phase, and most handlers set the next state before calling NextPhase again, either directly or
 * after a coroutine delay. A game starts with pre-game setup, then loops through category select,
 * card select, evaluate and resolve until player 0's hand is empty, then shows the results. Player
 * 0 is the human and acts through UI buttons and card clicks, while players 1 and up use their
 * ComputerBrain.
 */
using DG.Tweening;
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> Players;
    [SerializeField]
    private Transform MainDeck;
    [SerializeField]
    private Transform PotDeck;
    [SerializeField]
    private Transform SelectedCards;
    /// <summary>
    /// Number of players in the game, from 2 to 4; every loop stops at this count, so entries in
    /// Players beyond it are skipped.
    /// </summary>
    [SerializeField,Range(2,4)]
    private int players = 2;
    [SerializeField]
    private RoundCategories roundCategories = RoundCategories.LOWEST_RATING;
    [SerializeField]
    private Dealer dealer;
    [SerializeField]
    private CanvasHandler canvasHandler;

    bool _waitingForCard;

    GameState gameState;
    private int currentPlayer;

    public void SetRoundCategory(RoundCategories category)
    {
        this.roundCategories = category;
    }

    public bool IsChooseState()
    {
        return gameState == GameState.CARD_SELECT;
    }

    public RoundCategories GetRoundCategory()
    {
        return roundCategories;
    }
    public int GetNumberOfPlayers()
    {
        return players;
    }


    private void Start()
    {
        gameState = GameState.PRE_GAME;
    }

    void Update()
    {

    }

    public bool IsWaitingForCard
    {
        get => _waitingForCard;
    }

    [Button]
    public void StartGame(int setPlayers = 0)
    {
        // A value of zero keeps the player count set in the inspector.
        if (setPlayers!=0)
        {
            players = setPlayers;
        }
        // The first category chooser is random, and EndRoundPhase rotates it after each round.
        currentPlayer = Random.Range(0, players);
        NextPhase();
    }


    private void NextPhase()
    {
        switch (gameState)
        {
            case GameState.PRE_GAME:
                // The state becomes CATEGORY_SELECT before loading starts, so the NextPhase call
                // inside the dealer's success callback lands in category select.
                gameState = GameState.CATEGORY_SELECT;
                PreGameState();
                break;
            case GameState.CATEGORY_SELECT:
                CategorySelectPhase();
                break;
            case GameState.CARD_SELECT:
                // Does nothing here, so the game waits for the human's click, which reaches
                // SelectCard.
                break;
            case GameState.EVALUATE:
                gameState = GameState.RESOLVE;
                EvaluatePhase();
                break;
            case GameState.RESOLVE:
                ResolvePhase();
                break;
            case GameState.END_ROUND:
                gameState = GameState.CATEGORY_SELECT;
                EndRoundPhase();
                break;
            case GameState.END_GAME:
                EndGamePhase();
                break;
        }
    }

    void EndRoundPhase()
    {
        // Rotates the category chooser; with 3 players, player 2 wraps around to 0, which gives
        // the choice back to the human.
        currentPlayer = (currentPlayer + 1) % players;
        NextPhase();
    }

    void EndGamePhase()
    {
        canvasHandler.ShowResults();
    }

    /// <summary>
    /// Resetting to PRE_GAME makes the next StartGame run the full setup again.
    /// </summary>
    public void NewGame()
    {
        canvasHandler.HideResults();
        canvasHandler.ShowSelectPlayers();
        gameState = GameState.PRE_GAME;
    }

    void ResolvePhase()
    {
        // Each player draws one card, and DealToPlayer stops without error once the main deck is
        // empty.
        for(int i = 0; i < players; i++)
        DealToPlayer(i,1);
        // The game ends once player 0's hand is still empty after the draw.
        if (Players[0].GetComponentInChildren<PlayingHand>().transform.childCount == 0)
        {
            gameState = GameState.END_GAME;
        } 
        else
        {
            gameState = GameState.END_ROUND;
        }
        NextPhase();
    }

    void PreGameState()
    {
        foreach (var player in Players)
        {
            foreach (Transform child in player.transform)
            {
                // Destroys every grandchild of each player object, which clears cards held one
                // level below it, such as in its hand and deck.
                foreach (Transform card in child.transform)
                {
                    Destroy(card.gameObject);                    
                }
            }
        }
        foreach (Transform child in MainDeck)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in PotDeck)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in SelectedCards)
        {
            Destroy(child.gameObject);
        }
        // Starts at 1, which skips the human player 0.
        for(int i = 1; i < players; i++)
        {
            Players[i].GetComponentInChildren<ComputerBrain>().Reset();
        }
        // A failed load goes back to player select, whose buttons load again.
        dealer.LoadCards(players,() => {
            // Each player gets four cards from the main deck, and the following NextPhase finds
            // CATEGORY_SELECT, which was set before loading.
            for (int i = 0; i < players; i++)
            {
                DealToPlayer(i,4);
            }
            NextPhase();
        }, () => gameState = GameState.PRE_GAME);
    }

    public string GetCurrentCategory()
    {
        switch (roundCategories)
        {
            case RoundCategories.LOWEST_EPISODE:
                return "Least Episodes";
            case RoundCategories.LOWEST_RATING:
                return "Lowest Rating";
            case RoundCategories.LOWEST_YEAR:
                return "Oldest Anime";
            case RoundCategories.HIGHEST_EPISODE:
                return "Most Episodes";
            case RoundCategories.HIGHEST_RATING:
                return "Highest Rating";
            case RoundCategories.HIGHEST_YEAR:
            default:
                return "Newest Anime";
        }
    }

    void CategorySelectPhase()
    {
        // A computer chooser draws one of the six categories with equal chance. When it is player
        // 0's turn, the category panel is shown instead, and its buttons call the Select methods
        // below.
        if (currentPlayer>0)
        {
            switch (Random.Range(0, 6))
            {
                case 0:
                    roundCategories = RoundCategories.LOWEST_YEAR;
                    break;
                case 1:
                    roundCategories = RoundCategories.HIGHEST_YEAR;
                    break;
                case 2:
                    roundCategories = RoundCategories.LOWEST_RATING;
                    break;
                case 3:
                    roundCategories = RoundCategories.HIGHEST_RATING;
                    break;
                case 4:
                    roundCategories = RoundCategories.LOWEST_EPISODE;
                    break;
                case 5:
                    roundCategories = RoundCategories.HIGHEST_EPISODE;
                    break;
            }
            StartCoroutine(CategorySelectRoutine());

        }
        else
        {
            canvasHandler.ShowCategorySelect();
        }
    }

    public void SelectLowestYearCategory()
    {
        SelectCategory(RoundCategories.LOWEST_YEAR);
    }
    public void SelectLowestRatingCategory()
    {
        SelectCategory(RoundCategories.LOWEST_RATING);
    }
    public void SelectLowestEpisodeCategory()
    {
        SelectCategory(RoundCategories.LOWEST_EPISODE);
    }
    public void SelectHighestYearCategory()
    {
        SelectCategory(RoundCategories.HIGHEST_YEAR);
    }
    public void SelectHighestRatingCategory()
    {
        SelectCategory(RoundCategories.HIGHEST_RATING);
    }
    public void SelectHighestEpisodeCategory()
    {
        SelectCategory(RoundCategories.HIGHEST_EPISODE);
    }

    /// <summary>
    /// Handles the human's choice: it sets the category, then continues through the same routine a
    /// computer's choice uses.
    /// </summary>
    public void SelectCategory(RoundCategories category)
    {
        roundCategories = category;
        canvasHandler.HideCategorySelect();
        StartCoroutine(CategorySelectRoutine());
    }

    IEnumerator CategorySelectRoutine()
    {

        // After a one-second pause the chosen category is shown and card selection opens; the
        // NextPhase call then finds CARD_SELECT and does nothing.
        yield return new WaitForSeconds(1);
        canvasHandler.ShowSelectedCategory();
        gameState = GameState.CARD_SELECT;
        NextPhase();
    }

    public void SelectCard(Card card)
    {
        // The human's card is parented first, so it becomes child 0 of SelectedCards, and
        // EvaluateRoutine relies on that order.
        card.transform.SetParent(SelectedCards);
        CardSelectPhase();
    }

    void CardSelectPhase()
    {
        canvasHandler.HideSelectedCategory();
        gameState = GameState.EVALUATE;
        StartCoroutine(CardSelectRoutine());
    }

    IEnumerator CardSelectRoutine()
    {
        // Each computer adds its card after the human's card, in player order, so child i of
        // SelectedCards belongs to player i.
        for (int i = 1; i < players; i++)
        {
            Players[i].GetComponentInChildren<ComputerBrain>().GetCard(roundCategories).transform.SetParent(SelectedCards);
        }

        // Leaves two seconds to view the played cards; NextPhase then finds EVALUATE and starts
        // the evaluation.
        yield return new WaitForSeconds(2);
        NextPhase();
    }

    void EvaluatePhase()
    {
        StartCoroutine(EvaluateRoutine());
    }

    IEnumerator EvaluateRoutine()
    {
        // Holds the best value found so far, starting at int.MaxValue for LOWEST categories and 0
        // for HIGHEST ones so that the first card enters winners.
        float winner = 0;
        var winners = new List<int>();
        switch (roundCategories)
        {
            case RoundCategories.LOWEST_EPISODE:
            case RoundCategories.LOWEST_RATING:
            case RoundCategories.LOWEST_YEAR:
                winner = int.MaxValue;
                break;
            case RoundCategories.HIGHEST_EPISODE:
            case RoundCategories.HIGHEST_RATING:
            case RoundCategories.HIGHEST_YEAR:
                winner = 0;
                break;
        }
        // A strictly better value restarts the winners list, and an equal value joins it. For
        // HIGHEST_RATING with ratings 8.1, 8.5 and 8.5, the list goes [0], then [1], then [1, 2],
        // which is a tie.
        for (int i = 0; i < SelectedCards.GetComponentsInChildren<Card>().Length; i++)
        {
            Card card = SelectedCards.GetComponentsInChildren<Card>()[i];
            switch (roundCategories)
            {
                case RoundCategories.LOWEST_EPISODE:
                    if (card.Episodes() < winner)
                    {
                        winners.Clear();
                        winners.Add(i);
                        winner = card.Episodes();
                    } else if (card.Episodes() == winner)
                    {
                        winners.Add(i);
                    }
                    break;
                case RoundCategories.LOWEST_RATING:
                    if (card.Rating() < winner)
                    {
                        winners.Clear();
                        winners.Add(i);
                        winner = card.Rating();
                    }
                    else if (card.Rating() == winner)
                    {
                        winners.Add(i);
                    }
                    break;
                case RoundCategories.LOWEST_YEAR:
                    if (card.Year() < winner)
                    {
                        winners.Clear();
                        winners.Add(i);
                        winner = card.Year();
                    }
                    else if (card.Year() == winner)
                    {
                        winners.Add(i);
                    }
                    break;
                case RoundCategories.HIGHEST_EPISODE:
                    if (card.Episodes() > winner)
                    {
                        winners.Clear();
                        winners.Add(i);
                        winner = card.Episodes();
                    }
                    else if (card.Episodes()==winner)
                    {
                        winners.Add(i);
                    }
                    break;
                case RoundCategories.HIGHEST_RATING:
                    if (card.Rating() > winner)
                    {
                        winners.Clear();
                        winners.Add(i);
                        winner = card.Rating();
                    }
                    else if (card.Rating() == winner)
                    {
                        winners.Add(i);
                    }
                    break;
                case RoundCategories.HIGHEST_YEAR:
                    if (card.Year() > winner)
                    {
                        winners.Clear();
                        winners.Add(i);
                        winner = card.Year();
                    }
                    else if (card.Year() == winner)
                    {
                        winners.Add(i);
                    }
                    break;
            }
        }

        // On a tie nobody scores: every played card moves to the pot, which stays there until a
        // round has a single winner.
        if (winners.Count > 1)
        {
            foreach(int i in winners)
            {
                SelectedCards.GetComponentsInChildren<Card>()[i].transform.DOShakeRotation(0.75f, 10, 10, 90, true);
            }
            yield return new WaitForSeconds(2);
            foreach (Card card in SelectedCards.GetComponentsInChildren<Card>())
            {
                card.transform.SetParent(PotDeck);
            }
        }
        
        // The winning card index is used as the player index, and that player's PlayingDeck
        // collects the pot and every played card.
        if (winners.Count == 1)
        {
            SelectedCards.GetComponentsInChildren<Card>()[winners[0]].transform.DOShakeRotation(0.75f, 10, 10, 90, true);
            yield return new WaitForSeconds(2);
            foreach (Card card in PotDeck.GetComponentsInChildren<Card>())
            {
                card.transform.SetParent(Players[winners[0]].GetComponentInChildren<PlayingDeck>().transform);
            }
            foreach (Card card in SelectedCards.GetComponentsInChildren<Card>())
            {
                card.transform.SetParent(Players[winners[0]].GetComponentInChildren<PlayingDeck>().transform);
            }
        }

        // The state is already RESOLVE, so this call deals the next round's cards.
        yield return new WaitForSeconds(2);
        NextPhase();
    }

    /// <summary>
    /// Moves child 0 of the main deck into the player's hand once per count. It returns early when
    /// the deck is empty, so fewer than count cards may be dealt.
    /// </summary>
    void DealToPlayer(int playerID,int count = 1)
    {
        for (int i = 0;i<count; i++)
        {
            if (MainDeck.childCount == 0)
            {
                return;
            }
            MainDeck.GetChild(0).transform.SetParent(Players[playerID].GetComponentInChildren<PlayingHand>().transform);
        }
    }
}
