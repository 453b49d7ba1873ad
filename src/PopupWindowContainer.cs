/*
 * Keeps at most one popup visible. PopupOrQueue shows a popup directly when none is current and
 * queues it otherwise. PopupCancelled hides the current popup and then shows the next queued one
 * or hides the container. The reward-video and payment buttons close their popup through
 * PopupCancelled on success.
 */
using System.Collections.Generic;
using DWTD4;
using UnityEngine;

/// <summary>
/// Shows one popup at a time; a popup asked for while another shows waits in a queue.
/// </summary>
public class PopupWindowContainer : MonoBehaviour
{
    public enum PopupIDs
    {
        Quit,
        FreeHints,
        SeasonUnlock
    }

    /// <summary>
    /// Indexed by PopupIDs.
    /// </summary>
    public GameObject[] popups;

    readonly Queue<PopupIDs> queue = new Queue<PopupIDs>();
    /// <summary>
    /// Null while no popup shows; PopupCancelled reads current.Value, so it expects a popup to be
    /// showing.
    /// </summary>
    PopupIDs? current;

    public void PopupOrQueue(PopupIDs id)
    {
        if (current.HasValue)
        {
            queue.Enqueue(id);
            return;
        }

        current = id;
        gameObject.SetActive(true);
        // Turns on the popup at the id's index and turns every other one off, so the popups array
        // must follow the PopupIDs order.
        for (int i = 0; i < popups.Length; i++)
            popups[i].SetActive(i == (int)id);
    }

    public void PopupCancelled()
    {
        popups[(int)current.Value].SetActive(false);
        current = null;

        if (queue.Count > 0)
            PopupOrQueue(queue.Dequeue());
        else
            gameObject.SetActive(false);
    }

    public void BtnQuit()
    {
        Application.Quit();
    }

    public void BtnFreeHints()
    {
        ValvalioHub.ShowRewardVideo(() => {
            Game.HintsAvailable += RemoteSync.FreeAdHints;
            AudioController.UnpauseAll();
            PopupCancelled();
        }, () => {
            AudioController.UnpauseAll();
        });
    }

    public void BtnUnlockSeason()
    {
        ValvalioHub.Pay(Game.Inst.CurrentSeason.iapId, () => {
            Game.Inst.ManuallyUnlockCurrentSeason();
            PopupCancelled();
            // Season select is refreshed only while it exists and is active; otherwise its
            // OnEnable refreshes it when it next opens.
            if (PNL_SeasonSelect.Inst && PNL_SeasonSelect.Inst.isActiveAndEnabled)
                PNL_SeasonSelect.Inst.UpdateSeasons();
        });
    }
}
