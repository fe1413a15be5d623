/*
 * Plays whole games through a Scene by pressing buttons by their label, pointing at cards in the
 * person's hand and advancing EngineLoop frames, then checks where card transforms sit and what
 * the screen text shows. One MyAnimeListServer is started for the whole class on a free loopback
 * port, and every test's constructor builds a fresh Scene pointed at it. Start, Play and PlayOut
 * chain a player's steps in order: pick a player count, force the first chooser, pick a category,
 * play a card. Rig overwrites a card's anime so that a round's outcome is known in advance.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Each test plays the example's scene against the MyAnimeList stand-in, as a player would.
/// </summary>
public class GameTests
{
    /// <summary>
    /// A static initializer runs once, so every test shares this server and its address, which ends
    /// in "/v2".
    /// </summary>
    static readonly string Address = StartServer();
    readonly Scene scene;
    readonly GameManager game;

    public GameTests()
    {
        // Clearing the loop before the Scene is built keeps objects and pending frames from an
        // earlier test from running in this one.
        EngineLoop.Clear();
        // Set before the Scene is built so that loading uses this server; the failed-load test
        // overrides it afterwards.
        MyAnimeListAPISettings.API_URL = Address;
        scene = new Scene();
        game = scene.gameManager;
    }

    static string StartServer()
    {
        var port = FreePort();
        MyAnimeListServer.Server.Start(port);
        return $"http://127.0.0.1:{port}/v2";
    }

    static int FreePort()
    {
        // Port 0 makes the OS choose an unused port; the listener is stopped straight away so the
        // port is free again for the caller.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Starts a game from player select; chance's first chooser is set through its field.
    /// </summary>
    void Start(int players, int chooser)
    {
        // The first frames let the player-select panel fade in, because its buttons can't be
        // clicked before that.
        scene.RunFrames();
        Assert.Equal($"Pressed \"{players} Players\".", scene.Press($"{players} Players"));
        // Overrides the chooser the game picked, so the test knows whether the person or a
        // computer picks the first category.
        Scene.Set(game, "currentPlayer", chooser);
        scene.RunFrames();
    }

    void Play(int card)
    {
        // Card numbers count from 1 within the person's hand: 2 refers to child 1.
        scene.Point("click", card);
        scene.RunFrames();
    }

    void PlayOut()
    {
        // The 20-round cap ends the loop even if Results never shows; each round picks Oldest
        // Anime and then plays the first card.
        for (int round = 0; round < 20 && !Shows("Results"); round++)
        {
            scene.Press("Oldest Anime");
            scene.RunFrames();
            Play(1);
        }
    }

    bool Shows(string panel) => scene.Screen().Contains($"== {panel} ==");

    static Card[] Cards(Transform pile) => pile.GetComponentsInChildren<Card>();

    /// <summary>
    /// The x angle is 30 for a card resting in a hand, 40 while hovered and 270 once it lies in a
    /// won pile.
    /// </summary>
    static float Tilt(Transform card) => card.localRotation.eulerAngles.x;

    /// <summary>
    /// Gives a card the episode count that a round is to be decided by.
    /// </summary>
    static Card Rig(Transform card, int episodes)
    {
        // Only the episode count is meant to matter; the other fields are filled with fixed values
        // and an empty picture address.
        card.GetComponent<Card>().SetMyAnime(new AnimeWrapper
        {
            node = new AnimeNode { title = $"Rigged {episodes}", start_date = "2000-01-01", num_episodes = episodes, main_picture = new AnimeMainPicture { large = "" } }
        });
        return card.GetComponent<Card>();
    }

    [Fact]
    public void StartLoadsTheRankingDealsFourEachAndClearsTheLastGame()
    {
        Start(3, 1);
        var cards = Cards(scene.mainDeck).Concat(scene.hands.SelectMany(Cards)).ToArray();
        // With 3 players, 30 cards = 18 left in the main deck + 3 hands of 4; the fourth hand
        // stays empty.
        Assert.Equal(30, cards.Length);
        Assert.Equal(18, scene.mainDeck.childCount);
        Assert.Equal(new[] { 4, 4, 4, 0 }, scene.hands.Select(h => h.childCount));
        // The first text on a card is its title, so 30 distinct titles means no anime was dealt
        // twice; the other texts must read as year, episodes and rating.
        Assert.Equal(30, cards.Select(c => c.GetComponentsInChildren<TMPro.TextMeshPro>()[0].text).Distinct().Count());
        Assert.All(cards, c => Assert.Matches(@"^\d{4} \d+ \d+(\.\d+)?$", string.Join(" ", c.GetComponentsInChildren<TMPro.TextMeshPro>().Skip(1).Select(t => t.text))));
        Assert.All(cards, c => Assert.NotNull(c.GetComponent<MeshRenderer>().material.GetTexture("_BaseMap")));

        PlayOut();
        // As when the last round is a tie.
        scene.decks.First(d => d.childCount > 0).GetChild(0).SetParent(scene.potDeck);
        scene.Press("New Game");
        Start(2, 0);
        // With 2 players the total is 32: 24 in the main deck plus two hands of 4.
        Assert.Equal(32, Cards(scene.mainDeck).Length + scene.hands.Sum(h => h.childCount));
        Assert.Equal(24, scene.mainDeck.childCount);
        Assert.Equal(new[] { 4, 4, 0, 0 }, scene.hands.Select(h => h.childCount));
        Assert.All(scene.decks, d => Assert.Equal(0, d.childCount));
        Assert.Equal(0, scene.potDeck.childCount + scene.selectedCards.childCount);
    }

    [Fact]
    public void AFailedLoadIsLoggedDealsNothingAndPlayerSelectLoadsAgain()
    {
        // Capturing standard error lets the test see that the failed load was logged.
        var log = new StringWriter();
        Console.SetError(log);
        // Nothing listens on this fresh port, so the ranking load fails.
        MyAnimeListAPISettings.API_URL = $"http://127.0.0.1:{FreePort()}/v2";
        Start(3, 0);
        Assert.NotEmpty(log.ToString());
        Assert.Equal(0, scene.mainDeck.childCount + scene.hands.Sum(h => h.childCount));
        Assert.False(Shows("Category Select"));

        MyAnimeListAPISettings.API_URL = Address;
        Start(3, 0);
        Assert.Equal(new[] { 4, 4, 4, 0 }, scene.hands.Select(h => h.childCount));
        Assert.True(Shows("Category Select"));
    }

    [Fact]
    public void ThePersonChoosesACategoryAndItIsAnnouncedByName()
    {
        Start(2, 0);
        Assert.Contains("[Oldest Anime] [Newest Anime] [Lowest Rating] [Highest Rating] [Least Episodes] [Most Episodes]", scene.Screen());
        scene.Press("Least Episodes");
        scene.RunFrames();
        Assert.Contains("== Selected Category ==\n  Least Episodes\n", scene.Screen());
        Assert.False(Shows("Category Select"));
        // The choose state means the person must now pick a card to play.
        Assert.True(game.IsChooseState());

        // Each category is announced by the name on its button.
        foreach (var (select, name) in new (Action, string)[] {
            (game.SelectLowestYearCategory, "Oldest Anime"), (game.SelectHighestYearCategory, "Newest Anime"),
            (game.SelectLowestRatingCategory, "Lowest Rating"), (game.SelectHighestRatingCategory, "Highest Rating"),
            (game.SelectLowestEpisodeCategory, "Least Episodes"), (game.SelectHighestEpisodeCategory, "Most Episodes") })
        {
            // The select methods are called directly, without frames, so only the stored category
            // name is checked.
            select();
            Assert.Equal(name, game.GetCurrentCategory());
        }
    }

    [Fact]
    public void AComputerChooserAnnouncesItsCategoryWithoutTheMenu()
    {
        Start(2, 1);
        Assert.False(Shows("Category Select"));
        Assert.Contains($"== Selected Category ==\n  {game.GetCurrentCategory()}\n", scene.Screen());
        Assert.True(game.IsChooseState());
    }

    [Fact]
    public void HoveringTiltsACardAndAClickPlaysIt()
    {
        Start(2, 1);
        var card = scene.hands[0].GetChild(1);
        scene.Point("hover", 2);
        scene.RunFrames();
        // The third argument is a precision in decimal places; hovering raises the tilt from 30 to
        // 40 and leaving returns it to 30.
        Assert.Equal(40, Tilt(card), 3);
        scene.Point("leave", 2);
        scene.RunFrames();
        Assert.Equal(30, Tilt(card), 3);

        scene.Point("click", 2);
        // The click takes effect without running frames, and the computer's card is already among
        // the selected cards, so there are 2.
        Assert.Equal(scene.selectedCards, card.parent);
        Assert.Equal(2, scene.selectedCards.childCount);
        Assert.False(game.IsChooseState());
    }

    [Fact]
    public void ComputersPlayByTheirStyle()
    {
        Start(4, 0);
        var brain = scene.brains[2];
        var hand = Cards(scene.hands[2]);
        foreach (var (category, value) in new (RoundCategories, Func<Card, float>)[] {
            (RoundCategories.LOWEST_RATING, c => c.Rating()), (RoundCategories.HIGHEST_EPISODE, c => -c.Episodes()) })
        {
            // Episodes are negated for Most Episodes so that, as with Lowest Rating, ascending
            // order puts the best card first; values are compared rather than cards so ties don't
            // matter.
            var ordered = hand.Select(value).OrderBy(v => v).ToArray();
            Scene.Set(brain, "mode", ComputerBrainMode.BEST);
            Assert.Equal(ordered[0], value(brain.GetCard(category)));
            Scene.Set(brain, "mode", ComputerBrainMode.SECOND);
            Assert.Equal(ordered[1], value(brain.GetCard(category)));
            Scene.Set(brain, "mode", ComputerBrainMode.FIRST);
            Assert.Same(hand[0], brain.GetCard(category));
            Scene.Set(brain, "mode", ComputerBrainMode.RANDOM);
            // Forty random picks are expected to include more than one card, all of them from this
            // hand.
            var picks = Enumerable.Range(0, 40).Select(_ => brain.GetCard(category)).Distinct().ToArray();
            Assert.True(picks.Length > 1 && picks.All(hand.Contains));
        }
    }

    [Fact]
    public void ATieGoesToThePotAndTheNextWinnerTakesPotThenPlayedCards()
    {
        Start(2, 1);
        // FIRST makes the computer play its child 0, the card rigged below.
        Scene.Set(scene.brains[1], "mode", ComputerBrainMode.FIRST);
        game.SetRoundCategory(RoundCategories.LOWEST_EPISODE);
        // Both cards have 12 episodes, so Least Episodes is a tie and both cards go to the pot
        // while no player's deck gets any.
        var tied = new[] { Rig(scene.hands[0].GetChild(0), 12), Rig(scene.hands[1].GetChild(0), 12) };
        Play(1);
        Assert.Equal(tied, Cards(scene.potDeck));
        Assert.All(scene.decks, d => Assert.Equal(0, d.childCount));

        scene.Press("Newest Anime");
        scene.RunFrames();
        game.SetRoundCategory(RoundCategories.HIGHEST_EPISODE);
        // Under Most Episodes the computer's 11 beats 10, so its deck receives the two pot cards
        // first and then the two played cards, in that order.
        var played = new[] { Rig(scene.hands[0].GetChild(0), 10), Rig(scene.hands[1].GetChild(0), 11) };
        Play(1);
        Assert.Empty(Cards(scene.potDeck));
        Assert.Equal(0, scene.decks[0].childCount);
        Assert.Equal(tied.Concat(played), Cards(scene.decks[1]));
    }

    [Fact]
    public void EachIsDealtOneAndTheChoicePassesOn()
    {
        Start(2, 1);
        Play(1);
        // Each player was dealt one card after the round: 24 − 2 = 22 in the deck, and both hands
        // are back to 4.
        Assert.Equal(22, scene.mainDeck.childCount);
        Assert.Equal(new[] { 4, 4 }, scene.hands.Take(2).Select(h => h.childCount));
        // The computer chose first, so the choice passes to the person, and after that round back
        // to the computer.
        Assert.True(Shows("Category Select"));

        scene.Press("Oldest Anime");
        scene.RunFrames();
        Play(1);
        Assert.False(Shows("Category Select"));
        Assert.True(game.IsChooseState());
    }

    [Fact]
    public void TheResultsListPlacesByWonCardsAndNewGameReturnsToPlayerSelect()
    {
        Start(4, 0);
        PlayOut();
        Assert.Empty(Cards(scene.hands[0]));
        // Group 1 is the place, group 4 the computer's number (absent for the person, whose deck
        // is 0) and group 5 the count of won cards.
        var places = Regex.Matches(scene.Screen(), @"(\d)(st|nd|rd|th) Place:\t (Player|Computer (\d))\t  \((\d+)\)");
        Assert.Equal(new[] { "1", "2", "3", "4" }, places.Select(p => p.Groups[1].Value));
        var counts = places.Select(p => int.Parse(p.Groups[5].Value)).ToArray();
        Assert.Equal(counts.OrderByDescending(c => c), counts);
        Assert.All(places, p => Assert.Equal(scene.decks[p.Groups[4].Success ? int.Parse(p.Groups[4].Value) : 0].childCount, int.Parse(p.Groups[5].Value)));

        scene.Press("New Game");
        scene.RunFrames();
        Assert.False(Shows("Results"));
        Assert.Contains("== Player Select ==\n  [2 Players] [3 Players] [4 Players]\n", scene.Screen());
    }

    [Fact]
    public void HandsLieInARowAndWonCardsStackFaceDown()
    {
        Start(2, 1);
        var hand = scene.hands[0];
        // Four cards are spaced 2.6 apart along the hand's right axis and centred on it: −3.9,
        // −1.3, 1.3 and 3.9.
        Assert.Equal(new[] { -3.9f, -1.3f, 1.3f, 3.9f }, Cards(hand).Select(c => MathF.Round(Vector3.Dot(c.transform.position - hand.position, hand.right), 3)));
        Assert.All(Cards(hand), c => Assert.Equal(30, Tilt(c.transform), 3));

        game.SetRoundCategory(RoundCategories.LOWEST_EPISODE);
        // One episode under Least Episodes makes the person's first card win, so their deck gets
        // both played cards.
        Rig(hand.GetChild(0), 1);
        Play(1);
        var deck = scene.decks[0];
        Assert.Equal(2, deck.childCount);
        for (int i = 0; i < 2; i++)
        {
            // Each won card sits 0.05 higher than the one below it and lies face down at a tilt of
            // 270.
            Assert.Equal(0.05f * i, Vector3.Dot(deck.GetChild(i).position - deck.position, Vector3.up), 3);
            Assert.Equal(270, Tilt(deck.GetChild(i)), 1);
        }
    }

    [Fact]
    public void PointingOutsideCardSelectOrAtOtherCardsDoesNothing()
    {
        Start(2, 0);
        var card = scene.hands[0].GetChild(0);
        // While category select is showing, hovering and clicking must neither tilt nor move the
        // card.
        scene.Point("hover", 1);
        scene.Point("click", 1);
        scene.RunFrames();
        Assert.Equal(scene.hands[0], card.parent);
        Assert.Equal(30, Tilt(card), 3);
        Assert.True(Shows("Category Select"));

        scene.Press("Oldest Anime");
        scene.RunFrames();
        var other = scene.hands[1].GetChild(0);
        // Pointer handlers are called directly on a computer's card, because the person can only
        // point at their own hand.
        other.GetComponent<Card>().OnPointerEnter(new PointerEventData());
        other.GetComponent<Card>().OnPointerClick(new PointerEventData());
        scene.RunFrames();
        Assert.Equal(scene.hands[1], other.parent);
        Assert.Equal(0, scene.selectedCards.childCount);
        Assert.True(game.IsChooseState());
    }

    [Fact]
    public void APanelsButtonsWaitForItsFadeIn()
    {
        // A single frame is not enough for the fade-in, so the button reports it can't be clicked
        // and nothing is loaded.
        EngineLoop.RunFrame();
        Assert.Contains("[2 Players (not clickable)]", scene.Screen());
        Assert.Equal("\"2 Players\" can't be clicked now.", scene.Press("2 Players"));
        scene.RunFrames();
        Assert.Equal(0, scene.mainDeck.childCount);
        Assert.Contains("[2 Players]", scene.Screen());
    }
}
