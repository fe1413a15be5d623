// The example's scene: builds in code what the game's scene holds, runs the frames and delivers the
// player's clicks, doing the engine host's part.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Seats are indexed 0 to 3, seat 0 being the person, and hands, decks and brains share that index.
/// Clicks live in a map of their own because the Button used here carries no click handler.
/// </summary>
public class Scene
{
    public readonly GameManager gameManager;
    public readonly Transform mainDeck;
    public readonly Transform potDeck;
    public readonly Transform selectedCards;
    public readonly Transform[] hands = new Transform[4];
    public readonly Transform[] decks = new Transform[4];
    /// <summary>
    /// Stays null at seat 0; only seats 1 to 3 get a ComputerBrain.
    /// </summary>
    public readonly ComputerBrain[] brains = new ComputerBrain[4];
    readonly List<CanvasGroup> panels = new List<CanvasGroup>();
    readonly Dictionary<Button, Action> clicks = new Dictionary<Button, Action>();

    /// <summary>
    /// The scene stays inactive until its serialized fields are set, as a scene load does.
    /// </summary>
    public Scene()
    {
        var root = new GameObject("Scene");
        // While the root is inactive, AddComponent neither wakes nor enables the behaviours, so
        // their Awake and OnEnable first run at the SetActive(true) at the end, after every Set
        // call has filled their fields.
        root.SetActive(false);
        mainDeck = Child(root, "MainDeck").transform;
        potDeck = Child(root, "PotDeck").transform;
        selectedCards = Child(root, "SelectedCards").transform;
        var players = new List<GameObject>();
        for (int i = 0; i < 4; i++)
        {
            var player = Child(root, $"Player {i}");
            var hand = Child(player, "Hand").AddComponent<PlayingHand>();
            if (i == 0)
            {
                // Only the person's hand takes pointer input.
                hand.gameObject.tag = "Player";
            }
            hands[i] = hand.transform;
            decks[i] = Child(player, "Deck").AddComponent<PlayingDeck>().transform;
            if (i > 0)
            {
                Set(brains[i] = player.AddComponent<ComputerBrain>(), "hand", hand);
            }
            players.Add(player);
        }

        // The card prefab is an asset, kept out of the running scene.
        var assets = new GameObject("Assets");
        // Only Assets is inactive, not Card under it, so the prefab runs no messages, yet a copy
        // that Instantiate puts under an active parent keeps Card's own active state and comes out
        // active.
        assets.SetActive(false);
        var prefab = Child(assets, "Card");
        var card = prefab.AddComponent<Card>();
        // These fields point into the prefab's tree, so Instantiate points each copy's fields at
        // the copy's own renderer and texts.
        Set(card, "cardImageRenderer", prefab.AddComponent<MeshRenderer>());
        // This child order is what Show relies on: name, year, episodes, rating.
        foreach (var text in new[] { "Name", "Year", "Episodes", "Rating" })
        {
            Set(card, "tmp" + text, Child(prefab, text).AddComponent<TextMeshPro>());
        }
        var dealer = Child(root, "Dealer").AddComponent<Dealer>();
        Set(dealer, "cardPrefab", prefab);
        Set(dealer, "deck", mainDeck);

        var canvas = Child(root, "Canvas").AddComponent<CanvasHandler>();
        gameManager = Child(root, "GameManager").AddComponent<GameManager>();
        Set(gameManager, "Players", players);
        Set(gameManager, "MainDeck", mainDeck);
        Set(gameManager, "PotDeck", potDeck);
        Set(gameManager, "SelectedCards", selectedCards);
        Set(gameManager, "dealer", dealer);
        Set(gameManager, "canvasHandler", canvas);
        Set(canvas, "gameManager", gameManager);
        Set(canvas, "PlayersSelectPanel", Panel(canvas, "Player Select",
            ("2 Players", () => gameManager.StartGame(2)), ("3 Players", () => gameManager.StartGame(3)), ("4 Players", () => gameManager.StartGame(4))));
        Set(canvas, "CategorySelectPanel", Panel(canvas, "Category Select",
            ("Oldest Anime", gameManager.SelectLowestYearCategory), ("Newest Anime", gameManager.SelectHighestYearCategory),
            ("Lowest Rating", gameManager.SelectLowestRatingCategory), ("Highest Rating", gameManager.SelectHighestRatingCategory),
            ("Least Episodes", gameManager.SelectLowestEpisodeCategory), ("Most Episodes", gameManager.SelectHighestEpisodeCategory)));
        // A panel with no buttons; Screen shows it only through its text child.
        var selected = Panel(canvas, "Selected Category");
        Set(canvas, "SelectedCategoryPanel", selected);
        Set(canvas, "SelectedCategoryDisplay", Child(selected.gameObject, "Text").AddComponent<TextMeshProUGUI>());
        var results = Panel(canvas, "Results", ("New Game", gameManager.NewGame));
        var display = Child(results.gameObject, "Text");
        display.AddComponent<TextMeshProUGUI>();
        var resultsDisplay = display.AddComponent<ResultsDisplay>();
        Set(resultsDisplay, "gameManager", gameManager);
        Set(resultsDisplay, "winningDecks", decks.ToList());
        Set(canvas, "ResultsPanel", results);
        // Activation wakes and enables the behaviours depth first in child order; their Start
        // waits for the first RunFrame.
        root.SetActive(true);
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    /// <summary>
    /// Each button is a child named by its text, the name Press looks for and Screen prints; two
    /// active buttons with one text would leave Press taking whichever it meets first.
    /// </summary>
    CanvasGroup Panel(Component canvas, string name, params (string text, Action click)[] buttons)
    {
        var panel = Child(canvas.gameObject, name).AddComponent<CanvasGroup>();
        foreach (var (text, click) in buttons)
        {
            clicks[Child(panel.gameObject, text).AddComponent<Button>()] = click;
        }
        panels.Add(panel);
        return panel;
    }

    /// <summary>
    /// Sets a serialized field, as the editor does.
    /// </summary>
    public static void Set(object target, string field, object value)
    {
        // GetField finds private fields only on the runtime type itself, not on its base classes;
        // for a name it can't find it returns null and SetValue then throws
        // NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    /// <summary>
    /// Runs at least one frame, then goes on while any coroutine or tween is left; a 0.5 second
    /// tween at 0.02 seconds a frame takes about 25 frames.
    /// </summary>
    public void RunFrames()
    {
        do
        {
            EngineLoop.RunFrame();
        }
        while (EngineLoop.Waiting);
    }

    public string Press(string text)
    {
        // Only the active state counts: a panel's CanvasGroup alpha is not checked, so a panel
        // still fading in or out is pressable.
        var button = clicks.Keys.FirstOrDefault(b => b.gameObject.name == text && b.gameObject.activeInHierarchy);
        if (button == null)
        {
            return $"There is no \"{text}\" button on the screen.";
        }
        if (!button.interactable)
        {
            return $"\"{text}\" can't be clicked now.";
        }
        // The action runs at once; its coroutines and tweens advance only when the host next calls
        // RunFrames.
        clicks[button]();
        return $"Pressed \"{text}\".";
    }

    /// <summary>
    /// Sends a pointer event ("hover", "leave" or "click") to the number-th card of the person's
    /// hand, 1 being the leftmost.
    /// </summary>
    public string Point(string action, int number)
    {
        // 1-based; Program passes 0 for an argument that isn't a number, which lands here.
        if (number < 1 || number > hands[0].childCount)
        {
            return $"There is no card {number} in your hand.";
        }
        var card = hands[0].GetChild(number - 1).GetComponent<Card>();
        // Read before the event, so the reply names the card as it was even if a click takes it
        // out of the hand.
        var text = Show(card);
        if (action == "hover")
        {
            card.OnPointerEnter(new PointerEventData());
        }
        else if (action == "leave")
        {
            card.OnPointerExit(new PointerEventData());
        }
        else
        {
            card.OnPointerClick(new PointerEventData());
        }
        return $"{action} card {number}: {text}";
    }

    public string Screen()
    {
        var screen = new StringBuilder();
        foreach (var panel in panels.Where(p => p.gameObject.activeInHierarchy))
        {
            screen.AppendLine($"== {panel.gameObject.name} ==");
            foreach (var text in panel.GetComponentsInChildren<TextMeshProUGUI>())
            {
                // A null text prints as the indent alone; a multi-line text keeps each line under
                // the indent, so "a\nb\n" prints as "  a" and "  b".
                screen.AppendLine("  " + text.text?.Replace("\r", "").TrimEnd().Replace("\n", "\n  "));
            }
            var buttons = panel.GetComponentsInChildren<Button>().Select(b => $"[{b.gameObject.name}{(b.interactable ? "" : " (not clickable)")}]");
            if (buttons.Any())
            {
                screen.AppendLine("  " + string.Join(" ", buttons));
            }
        }
        screen.AppendLine($"Main deck: {mainDeck.childCount} cards");
        for (int i = 0; i < gameManager.GetNumberOfPlayers(); i++)
        {
            screen.AppendLine($"{(i == 0 ? "You" : $"Computer {i}")}: {hands[i].childCount} in hand, won {decks[i].childCount}: {ShowPile(decks[i])}");
        }
        screen.AppendLine($"Pot: {ShowPile(potDeck)}");
        screen.AppendLine("Your hand:");
        var hand = hands[0];
        for (int i = 0; i < hand.childCount; i++)
        {
            var card = hand.GetChild(i);
            // Each card's renderer has a material of its own, so this tells whether a _BaseMap
            // texture was set on that card.
            var picture = card.GetComponent<MeshRenderer>().material.GetTexture("_BaseMap") != null ? "picture" : "no picture";
            // Signed distance along the hand's right axis: for a hand at the origin, unturned, a
            // card at (1.5, 0, 0) prints offset 1.5 and one at (-1.5, 0, 0) prints -1.5.
            var offset = Vector3.Dot(card.position - hand.position, hand.right);
            // eulerAngles runs from 0 to 360, so a tilt of -10 degrees prints as 350.
            screen.AppendLine($"  {i + 1}. {Show(card)}, {picture}, offset {offset:0.0}, tilt {card.localRotation.eulerAngles.x:0}");
        }
        return screen.ToString();
    }

    /// <summary>
    /// A card by its texts: name, then year, episodes and rating.
    /// </summary>
    static string Show(Component card)
    {
        // Needs at least four TextMeshPro texts in the card, read depth first; fewer throws
        // IndexOutOfRangeException.
        var texts = card.GetComponentsInChildren<TextMeshPro>().Select(t => t.text).ToArray();
        return $"{texts[0]} ({texts[1]}, {texts[2]} episodes, rated {texts[3]})";
    }

    static string ShowPile(Transform pile)
    {
        // Cards in child order; an empty pile gives an empty string.
        return string.Join("; ", pile.GetComponentsInChildren<Card>().Select(Show));
    }
}
