/*
 * Picks which card a computer player plays from its PlayingHand. Reset draws one of four
 * strategies at random, and GetCard applies that strategy until the next Reset. The strategies are
 * the best card for the round's category, the first card in the hand, the second best card, or a
 * random card. GameManager calls Reset for each computer before dealing and calls GetCard once per
 * round, then reparents the returned card.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ComputerBrain : MonoBehaviour
{
    [ShowNonSerializedField]
    private ComputerBrainMode mode;
    [SerializeField]
    private PlayingHand hand;

    public void Reset()
    {
        // Random.Range with int bounds excludes the upper bound 4, so each of the four modes is
        // equally likely.
        switch (Random.Range(0,4))
        {
            case 0:
                mode = ComputerBrainMode.BEST;
                break;
            case 1:
                mode = ComputerBrainMode.FIRST;
                break;
            case 2:
                mode = ComputerBrainMode.SECOND;
                break;
            case 3:
                mode = ComputerBrainMode.RANDOM;
                break;

        }
    }

    public Card GetCard(RoundCategories currentCatgory)
    {
        // An empty hand yields null instead of a card.
        if (hand.transform.childCount == 0)
        {
            return null;
        }
        switch (mode)
        {
            case ComputerBrainMode.BEST:
                return BestBrain(currentCatgory);
            case ComputerBrainMode.FIRST:
                return FirstBrain();
            case ComputerBrainMode.SECOND:
                return SecondBrain(currentCatgory);
            case ComputerBrainMode.RANDOM:
            default:
                return RandomBrain();
        }
    }

    /// <summary>
    /// Sorts the hand by the category's value and takes the front card, ascending for LOWEST
    /// categories and descending for HIGHEST ones. OrderBy is stable, so among equal values the
    /// card that comes earliest in the hand wins.
    /// </summary>
    Card BestBrain(RoundCategories currentCatgory)
    {
        var cards = new List<Card>(hand.GetComponentsInChildren<Card>());
        if (cards.Count == 1)
        {
            return cards[0];
        }
        switch (currentCatgory)
        {
            case RoundCategories.LOWEST_EPISODE:
                return cards.OrderBy(card => card.Episodes()).ElementAt(0);
            case RoundCategories.LOWEST_RATING:
                return cards.OrderBy(card => card.Rating()).ElementAt(0);
            case RoundCategories.LOWEST_YEAR:
                return cards.OrderBy(card => card.Year()).ElementAt(0);
            case RoundCategories.HIGHEST_EPISODE:
                return cards.OrderByDescending(card => card.Episodes()).ElementAt(0);
            case RoundCategories.HIGHEST_RATING:
                return cards.OrderByDescending(card => card.Rating()).ElementAt(0);
            case RoundCategories.HIGHEST_YEAR:
                return cards.OrderByDescending(card => card.Year()).ElementAt(0);
            default:
                return cards[0];
        }
    }

    Card FirstBrain()
    {
        return hand.GetComponentsInChildren<Card>()[0];
    }

    /// <summary>
    /// Uses the same ordering as BestBrain but takes the second element. For ratings 7.2, 8.0 and
    /// 8.9 under HIGHEST_RATING, that is the 8.0 card. With a single card left there is no second
    /// element, so it returns that card.
    /// </summary>
    Card SecondBrain(RoundCategories currentCatgory)
    {
        var cards = new List<Card>(hand.GetComponentsInChildren<Card>());
        if (cards.Count == 1)
        {
            return cards[0];
        }
        switch (currentCatgory)
        {
            case RoundCategories.LOWEST_EPISODE:
                return cards.OrderBy(card => card.Episodes()).ElementAt(1);
            case RoundCategories.LOWEST_RATING:
                return cards.OrderBy(card => card.Rating()).ElementAt(1);
            case RoundCategories.LOWEST_YEAR:
                return cards.OrderBy(card => card.Year()).ElementAt(1);
            case RoundCategories.HIGHEST_EPISODE:
                return cards.OrderByDescending(card => card.Episodes()).ElementAt(1);
            case RoundCategories.HIGHEST_RATING:
                return cards.OrderByDescending(card => card.Rating()).ElementAt(1);
            case RoundCategories.HIGHEST_YEAR:
                return cards.OrderByDescending(card => card.Year()).ElementAt(1);
            default:
                return cards[1];
        }
    }

    Card RandomBrain()
    {
        // The int overload excludes the length, so the index stays inside the hand, which GetCard
        // has already checked is not empty.
        return hand.GetComponentsInChildren<Card>()[Random.Range(0,hand.GetComponentsInChildren<Card>().Length)];
    }
}
