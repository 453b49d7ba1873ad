/*
 * On opening, fills a fixed set of slots from the current season's sketchbooks, hiding slots past
 * the list and showing locks and star counts. It announces each unlocked sketchbook not yet marked
 * as shown. A button opens only an unlocked sketchbook, resets the level index when the sketchbook
 * changes and sends the level list to the next incomplete level.
 */
using DWTD4;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The current season's sketchbooks with stars earned and required; a newly unlocked one is announced once.
/// </summary>
public class PNL_SketchbookSelect : MonoBehaviour
{
    public static PNL_SketchbookSelect Inst { get; private set; }

    public UI_Scroll scroll;
    public Text[] sketchbookStarTexts;
    public GameObject[] sketchbookLocks;
    public GameObject unlockAnnouncement;

    void Awake()
    {
        Inst = this;
    }

    void OnEnable()
    {
        // Hidden first so it appears only if some slot below is newly announced.
        unlockAnnouncement.SetActive(false);

        for (int i = 0; i < sketchbookStarTexts.Length; i++)
        {
            bool exists = i < Game.Inst.CurrentSketchbookDefinitions.Count;
            sketchbookStarTexts[i].gameObject.SetActive(exists);
            sketchbookLocks[i].SetActive(exists && !Game.Inst.CurrentSketchbookDefinitions[i].Unlocked);
            if (!exists)
                continue;

            // A locked sketchbook counts the season's stars toward its unlock, an open one its own.
            SketchbookDefinition sketchbook = Game.Inst.CurrentSketchbookDefinitions[i];
            // Each level segment is worth three stars, so 5 segments give a maximum of 15.
            sketchbookStarTexts[i].text = sketchbook.Unlocked ? $"{sketchbook.StarsEarned}/{sketchbook.levelSegments.Count * 3}"
                : $"{Game.CurrentTotalStars}/{sketchbook.starsRequired}";

            if (sketchbook.Unlocked && !Game.Inst.GetSketchbookUnlockShown(Game.CurrentSeasonIndex, i))
            {
                // Marked before announcing so that reopening the screen does not repeat the
                // announcement.
                Game.Inst.SetSketchbookUnlockShown(Game.CurrentSeasonIndex, i);
                unlockAnnouncement.SetActive(true);
                AudioController.Play("UI_Sketchbook_Unlock");
            }
        }
    }

    public void BtnSketchbook(int sketchbookIndex)
    {
        if (!Game.Inst.CurrentSketchbookDefinitions[sketchbookIndex].Unlocked)
            return;

        // The level index is reset only when switching sketchbooks, so returning to the same one
        // keeps its level position.
        if (sketchbookIndex != Game.Inst.CurrentSketchbookIndex)
            Game.Inst.CurrentLevelIndex = 0;
        Game.Inst.CurrentSketchbookIndex = sketchbookIndex;
        PanelManager.Instance.SwitchToScreen(PanelID.SketchbookSelect, PanelID.LevelSelect);
        PNL_LevelSelect.Inst.GoToNextIncomplete();
    }
}
