/*
 * Shows the stars earned in each season and a lock icon for each locked season. A season button
 * makes that season current and refreshes the star counter, then opens its sketchbooks or asks for
 * the unlock popup. FocusedSeason is set from the current season when the screen opens and by
 * NextSeason.
 */
using DWTD4;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The seasons with the stars earned in each and their locks.
/// </summary>
public class PNL_SeasonSelect : MonoBehaviour
{
    public static PNL_SeasonSelect Inst { get; private set; }

    public UI_Scroll scroll;
    public Text[] seasonStarTexts;
    public GameObject[] seasonLocks;
    public Animator[] anims;

    public int FocusedSeason { get; private set; }

    void Awake()
    {
        Inst = this;
    }

    void OnEnable()
    {
        FocusedSeason = Game.CurrentSeasonIndex;
        UpdateSeasons();
        ToggleAnims(true);
    }

    public void UpdateSeasons()
    {
        // The loop runs over seasonStarTexts, so seasonLocks, TotalStarsPerSeason,
        // TotalPossibleStars and seasonDefinitions each need at least that many entries.
        for (int i = 0; i < seasonStarTexts.Length; i++)
        {
            seasonStarTexts[i].text = $"{Game.TotalStarsPerSeason[i]}/{Game.TotalPossibleStars[i]}";
            seasonLocks[i].SetActive(!Game.Inst.seasonDefinitions[i].Unlocked);
        }
    }

    /// <summary>
    /// Moves the list on to the season after the current one.
    /// </summary>
    public void NextSeason()
    {
        // Clamped to the last season: with 4 seasons and current index 3, FocusedSeason stays 3.
        FocusedSeason = Mathf.Min(Game.CurrentSeasonIndex + 1, Game.Inst.seasonDefinitions.Length - 1);
    }

    public void ToggleAnims(bool on)
    {
        for (int i = 0; i < anims.Length; i++)
            anims[i].enabled = on;
    }

    public void BtnSeason(int seasonIndex)
    {
        // The season becomes current even when locked, so the unlock popup's payment acts on it
        // through Game.Inst.CurrentSeason.
        Game.CurrentSeasonIndex = seasonIndex;
        Game.Inst.FindSeasonEntryPoint();
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.TotalStars, $"{Game.CurrentTotalStars}/{Game.CurrentTotalPossibleStars}");

        if (Game.Inst.CurrentSeason.Unlocked)
            PanelManager.Instance.SwitchToScreen(PanelID.SeasonSelect, PanelID.SketchbookSelect);
        else
            PanelManager.Instance.popupController.PopupOrQueue(PopupWindowContainer.PopupIDs.SeasonUnlock);
    }
}
