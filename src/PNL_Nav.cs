/*
 * Shared navigation bar whose buttons are configured per screen by the NavMenuPanel passed to
 * Show. Show remembers the previous panel for back handling, hides pencils, settings and coin
 * boost while PNL_EOR is active, and refreshes the pencil notification. Pencils, settings and back
 * return early while the sketchbook select scroll is disabled. Back goes to season select from
 * level select of a locked season. Otherwise it runs the panel's override event, closes the top
 * screen over EOR, or falls back to PanelManager navigation.
 */
using DWTD4;
using UnityEngine;
using UnityEngine.UI;

public class PNL_Nav : MonoBehaviour
    {
    // Static Instance
    public static PNL_Nav Inst { get; private set; }

    public GameObject pencilsButton;
    public GameObject[] pencilsNotificationObjects;
    public GameObject settingsButton, coinBoostButton, backButton;

    NavMenuPanel currentNavMenuPanel, prevNavMenuPanel;
    Animator pencilsButtonAnim;

    bool SliderDisabled => (PNL_SketchbookSelect.Inst && !PNL_SketchbookSelect.Inst.scroll.buttonScroll.enabled) 
        || (PNL_SeasonSelect.Inst && !PNL_SeasonSelect.Inst.scroll.buttonScroll.enabled);

    private void Awake()
    {
        Inst = this;
        pencilsButtonAnim = pencilsButton.GetComponent<Animator>();
    }

    public void Show(NavMenuPanel navMenuPanel)
    {
        // Only one step of history is kept; a second Show call replaces the older panel.
        prevNavMenuPanel = currentNavMenuPanel;
        currentNavMenuPanel = navMenuPanel;

        pencilsButton?.SetActive(navMenuPanel.showPencilsButton && !PNL_EOR.Active);
        settingsButton?.SetActive(navMenuPanel.showSettingsButton && !PNL_EOR.Active);
        coinBoostButton?.SetActive(navMenuPanel.showCoinBoostButton && !PNL_EOR.Active);
        backButton?.SetActive(navMenuPanel.showBackButton);

        // The badge shows once that sketchbook unlock has been shown and while no pencil has been
        // bought.
        ShowPencilNotification(Game.Inst.GetSketchbookUnlockShown(0, 1) && !Pencil.AtLeastOneBought);
    }

    public void BtnPencils()
    {
        if ((PNL_SketchbookSelect.Inst && !PNL_SketchbookSelect.Inst.scroll.buttonScroll.enabled)) { return; }
        // The pencils screen replaces whichever screen PeekLastScreen returns.
        PanelManager.Instance.SwitchToScreen(PanelManager.Instance.PeekLastScreen(), PanelID.PencilSelect);
    }

    public void BtnStore()
    {
    }

    public void BtnSettings()
    {
        if ((PNL_SketchbookSelect.Inst && !PNL_SketchbookSelect.Inst.scroll.buttonScroll.enabled)) { return; }

        PanelManager.Instance.EnableScreen(PanelID.Settings);
        // Season select animations are switched off while settings open over it.
        if(PanelManager.Instance.IsScreenEnabled(PanelID.SeasonSelect))
        {
            PNL_SeasonSelect.Inst.ToggleAnims(false);
        }
    }

    public void BtnBack()
    {
        if ((PNL_SketchbookSelect.Inst && !PNL_SketchbookSelect.Inst.scroll.buttonScroll.enabled)) { return; }

        if(PanelManager.Instance.IsScreenEnabled(PanelID.LevelSelect) && !Game.Inst.CurrentSeason.Unlocked)
        {
            PanelManager.Instance.SwitchToScreen(PanelID.LevelSelect, PanelID.SeasonSelect);
        }
        else if (currentNavMenuPanel.overrideBackButton)
        {
            currentNavMenuPanel.backButtonEvent?.Invoke();

            // After the override event, the bar can be reconfigured with the previous panel.
            if (currentNavMenuPanel.usePrevNavPanelOnBack)
            {
                Show(prevNavMenuPanel);
            }
        }
        else
        {
            if (PanelManager.Instance.IsScreenEnabled(PanelID.EOR))
            {
                // Over EOR, back closes the top screen and the bar and resumes EOR animations
                // instead of navigating.
                PanelManager.Instance.DisableScreen(PanelManager.Instance.PeekLastScreen());
                PanelManager.Instance.DisableScreen(PanelID.Nav);
                PNL_EOR.Inst.ToggleAnims(true);
            }
            else
            {
            PanelManager.Instance.NavigateBack();
            }
        }
    }

    public void ShowPencilNotification(bool notify)
    {
        EdUtils.PlayWhenEnabled(pencilsButtonAnim, notify ? "Notification" : "OnIdle", this, 0, 0);

        for (int i = 0; i < pencilsNotificationObjects.Length; i++)
        {
            pencilsNotificationObjects[i].SetActive(notify);
        }
    }
}
