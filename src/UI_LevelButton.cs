/*
 * Shows one level of the current sketchbook with its overall number, earned stars and lock. A
 * click on an unlocked level switches to the HUD and starts that round.
 */
using DWTD4;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One level on the level list: its number, stars and lock; a click plays it.
/// </summary>
public class UI_LevelButton : MonoBehaviour
{
    public Text numberText;
    public GameObject[] stars;
    public GameObject lockIcon;

    int levelIndex;

    public void Init(int _levelIndex)
    {
        levelIndex = _levelIndex;
        // Levels are numbered across sketchbooks from 1: start level 10 with index 2 shows 13.
        numberText.text = (Game.Inst.CurrentSketchbookStartLevel + levelIndex + 1).ToString();

        int rating = Game.Inst.GetStarRating(Game.CurrentSeasonIndex, Game.Inst.CurrentSketchbookIndex, levelIndex);
        for (int i = 0; i < stars.Length; i++)
            stars[i].SetActive(i < rating);

        // A locked level keeps its lock icon, and BtnPlay ignores clicks on it.
        lockIcon.SetActive(!Game.Inst.CurrentSketchbook.levelSegments[levelIndex].Unlocked);
    }

    public void BtnPlay()
    {
        if (!Game.Inst.CurrentSketchbook.levelSegments[levelIndex].Unlocked)
            return;

        PanelManager.Instance.SwitchToScreen(PanelID.LevelSelect, PanelID.HUD);
        Game.Inst.StartRound(levelIndex);
        AudioController.Play("UI_LevelStart");
    }
}
