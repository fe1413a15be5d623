/*
 * Switches between four UI panels and tracks the one being shown in ActivePanel, fading each in or
 * out over half a second with DOTween. Showing a panel first hides the current one, and its
 * buttons become interactable only after the fade-in completes. Hiding a panel disables its
 * buttons at once. GameManager moves the screens between player select, category select, the
 * chosen category and results through the public Show and Hide methods.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CanvasHandler : MonoBehaviour
{
    [SerializeReference]
    CanvasGroup PlayersSelectPanel;
    [SerializeReference]
    CanvasGroup CategorySelectPanel;
    [SerializeReference]
    CanvasGroup SelectedCategoryPanel;
    [SerializeReference]
    CanvasGroup ResultsPanel;

    [Space]
    [SerializeField]
    TextMeshProUGUI SelectedCategoryDisplay;
    [Space]
    [SerializeField]
    GameManager gameManager;

    CanvasGroup ActivePanel;

    /// <summary>
    /// Every panel starts hidden and inactive while ActivePanel is still null, so showing the
    /// player select panel has nothing to hide first.
    /// </summary>
    private void Start()
    {
        InstantKill(PlayersSelectPanel);
        InstantKill(CategorySelectPanel);
        InstantKill(SelectedCategoryPanel);
        InstantKill(ResultsPanel);
        ShowPanel(PlayersSelectPanel);
    }

    void InstantKill(CanvasGroup panel)
    {
        panel.alpha = 0;
        // Buttons under an inactive panel are not found, so they are killed first.
        KillButtons(panel);
        panel.gameObject.SetActive(false);
    }

    void KillButtons(CanvasGroup panel)
    {
        foreach (Button button in panel.transform.GetComponentsInChildren<Button>())
        {
            button.interactable = false;
        }
    }

    void ActivateButtons(CanvasGroup panel)
    {
        foreach (Button button in panel.transform.GetComponentsInChildren<Button>())
        {
            button.interactable = true;
        }
    }

    public void ShowPanel(CanvasGroup panel)
    {
        if (ActivePanel != null)
        {
            HidePanel(ActivePanel);
        }
        // The object has to be reactivated before fading, because hiding a panel deactivates it
        // when its fade-out ends.
        panel.gameObject.SetActive(true);
        panel.DOFade(1, 0.5f).OnComplete(() => ActivateButtons(panel));
        ActivePanel = panel;
    }

    public void HidePanel(CanvasGroup panel)
    {
        KillButtons(panel);
        panel.DOFade(0, 0.5f).OnComplete(() => panel.gameObject.SetActive(false));
        // ActivePanel is cleared even when the panel being hidden was not the active one;
        // ShowPanel sets it again after calling this.
        ActivePanel = null;
    }

    public void ShowSelectedCategory()
    {
        // The label is filled before the fade starts, so the new category text fades in together
        // with the panel.
        SelectedCategoryDisplay.text = gameManager.GetCurrentCategory();
        ShowPanel(SelectedCategoryPanel);
    }

    public void HideSelectedCategory()
    {
        HidePanel(SelectedCategoryPanel);
    }

    public void ShowCategorySelect()
    {
        ShowPanel(CategorySelectPanel);
    }

    public void HideCategorySelect()
    {
        HidePanel(CategorySelectPanel);
    }

    public void ShowResults()
    {
        ShowPanel(ResultsPanel);
    }

    public void HideResults()
    {
        HidePanel(ResultsPanel);
    }

    public void ShowSelectPlayers()
    {
        ShowPanel(PlayersSelectPanel);
    }
}
