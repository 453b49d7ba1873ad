/*
 * Pages through the current sketchbook's levels with a reused set of level buttons. Page size
 * depends on aspect ratio. currentPage is set by GoToCurrent, GoToNextIncomplete, PageUp and
 * PageDown, and each of them ends in UpdateLevels. UpdateLevels creates buttons as needed,
 * initialises them with absolute level indices, hides unused ones and updates the paging arrows,
 * star total and unlock button.
 */
using DWTD4;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PNL_LevelSelect : MonoBehaviour
{
    private const int NumButtonsDefault = 6;
    private const int NumButtonsIpad = 4;

    // Static Instance
    public static PNL_LevelSelect Inst { get; private set; }

    public List<UI_LevelButton> LevelButtonInstances { get; private set; } = new List<UI_LevelButton>();

    // Public Variables
    public UI_LevelButton levelButtonPrefab;
    public Transform levelButtonHolder;
    public GameObject leftButton, rightButton;
    public GameObject unlockButton;
    public Text totalStarsText;

    // Private / Cached
    int currentPage;
    /// <summary>
    /// For example, 2048×1536 gives 1.33, so 4 buttons; 1920×1080 gives 1.78, so 6.
    /// </summary>
    int NumButtons => (float)Screen.width / Screen.height < 1.5f ? NumButtonsIpad : NumButtonsDefault;

    private void Awake()
    {
        Inst = this;

        AudioController.StopCategory("Looped_SFX", 0);
        AudioController.StopCategory("SFX_BoulderAudio", 0);
    }

    private void OnEnable()
    {
        if(!AudioController.IsPlaying("Music_Menu_Lp"))
        {
            AudioController.Play("Music_Menu_Lp");
        }

        AudioController.StopCategory("Looped_SFX", 0);
        AudioController.StopCategory("SFX_BoulderAudio", 0);
        UpdateLevels();
    }

    public void GoToNextIncomplete()
    {
        // The first level with a zero star rating picks the page, so index 7 with 6 per page gives
        // page 1; if all levels have stars, page 0 is shown.
        for (int i = 0; i < Game.Inst.CurrentSketchbook.levelSegments.Count; i++)
        {
            if (Game.Inst.GetStarRating(Game.CurrentSeasonIndex, Game.Inst.CurrentSketchbookIndex, i) == 0)
            {
                currentPage = i / NumButtons;
                UpdateLevels();
                return;
            }
        }
        currentPage = 0;
        UpdateLevels();
    }

    public void GoToCurrent()
    {
        currentPage = Game.Inst.CurrentLevelIndex / NumButtons;
        UpdateLevels();
    }

    public void PageUp()
    {
        int sketchbookLevels = Game.Inst.CurrentSketchbook.levelSegments.Count;
        // The last page is (count − 1) / NumButtons: 13 levels at 6 per page give 12 / 6 = 2, so
        // pages 0 to 2.
        currentPage = Mathf.Min(currentPage + 1, (sketchbookLevels - 1) / NumButtons);
        UpdateLevels();
    }

    public void PageDown()
    {
        currentPage = Mathf.Max(currentPage - 1, 0);
        UpdateLevels();
    }

    public void BtnManuallyUnlock()
    {
        // Unlocking happens only in the success callback; both callbacks unpause audio.
        ValvalioHub.ShowRewardVideo(() => {
            Game.Inst.ManuallyUnlockCurrentSketchbook();
            UpdateLevels();
            AudioController.UnpauseAll();
        }, () => {
            AudioController.UnpauseAll();
        });
    }

    public void UpdateLevels()
    {
        int firstPageIndex = currentPage * NumButtons;
        int numLevelsInSketchbook = Game.Inst.CurrentSketchbook.levelSegments.Count;

        int? firstLockedIndex = null;

        for (int i = firstPageIndex; i < firstPageIndex + NumButtons; i++)
        {
            if (i < numLevelsInSketchbook)
            {
                // A new button is appended when the slot index equals the list count, so the list
                // grows one slot at a time in order; existing slots are reactivated and reused.
                if (i - firstPageIndex == LevelButtonInstances.Count)
                {
                    LevelButtonInstances.Add(Instantiate(levelButtonPrefab, levelButtonHolder));
                }
                else
                {
                    LevelButtonInstances[i - firstPageIndex].gameObject.SetActive(true);
                }
                LevelButtonInstances[i - firstPageIndex].Init(i);

                if (!Game.Inst.CurrentSketchbook.levelSegments[i].Unlocked)
                {
                    // Holds the slot of the last locked level on this page; it only decides
                    // whether the unlock button shows.
                    firstLockedIndex = i - firstPageIndex;
                }
            }
            else if (i - firstPageIndex < LevelButtonInstances.Count)
            {
                // Slots past the sketchbook's last level keep their button but hide it.
                LevelButtonInstances[i - firstPageIndex].gameObject.SetActive(false);
            }
        }

        // Buttons past the page size, left from a screen that showed more per page, are hidden.
        for (int i = NumButtons; i < LevelButtonInstances.Count; i++)
            LevelButtonInstances[i].gameObject.SetActive(false);

        leftButton.SetActive(currentPage > 0);
        rightButton.SetActive(currentPage < (numLevelsInSketchbook - 1) / NumButtons);

        if (totalStarsText)
        {
            totalStarsText.text = string.Format("{0}/{1}", Game.CurrentTotalStars, Game.CurrentTotalPossibleStars);
        }

        // Unlock is offered only when the season is unlocked and this page holds at least one
        // locked level.
        unlockButton.SetActive(Game.Inst.CurrentSeason.Unlocked && firstLockedIndex.HasValue);
    }
}
