/*
 * Main menu panel: plays the splash sound on enable and sends tap-to-play either into the current
 * level or to season selection.
 */
using DWTD4;
using UnityEngine;
    using UnityEngine.UI;

    public class PNL_MainMenu : MonoBehaviour
    {
    // Static Instance
    public static PNL_MainMenu Inst { get; private set; }

    // Public Parameters
    public static int SeasonPopupShown { get => PlayerPrefs.GetInt("SeasonPopupShown", 1); set => PlayerPrefs.SetInt("SeasonPopupShown", value); }

    private void Awake()
    {
        Inst = this;
    }

    // When the object is enabled
    public void OnEnable()
    {
        AudioController.Play("Anim_Splash");
    }
    public void BtnTapToPlay()
    {
        // The current level starts directly only if the game is not complete and the current level
        // prefab is unlocked; otherwise season select opens.
        if (!Game.GameComplete && Game.Inst.CurrentLevelSegmentPrefab.Unlocked)
        {
            PanelManager.Instance.SwitchToScreen(PanelID.MainMenu, PanelID.HUD);
            Game.Inst.StartRound(Game.Inst.CurrentLevelIndex);
            AudioController.Play("UI_LevelStart");
        }
        else
        {
            PanelManager.Instance.SwitchToScreen(PanelID.MainMenu, PanelID.SeasonSelect);
        }
    }

    }
