/*
 * Runs the in-level heads-up display: the draw, erase and lock buttons, the hint button, the lead
 * slider with its two- and three-star markers, the eraser tutorial, and flyouts that travel to the
 * scratchie display. InitForLevel sets the level label and places both star markers once per
 * level. After that, UpdateLeadDisplay is fed the lead fraction and switches markers off as the
 * awarded stars drop, using prevStars so it acts only on a change. The eraser tutorial runs as a
 * coroutine stored in eraserFtueIe, so that ClearEraserFtue (also called from Restart) can stop it
 * and restore time scale, button scale, fader and the hint eraser object.
 */
using DWTD4;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PNL_HUD : MonoBehaviour
{

    // Static Instance
    public static PNL_HUD Inst { get; private set; }

    /// <summary>
    /// Set true when the tutorial coroutine starts; its second phase loops until something sets it
    /// false, such as ClearEraserFtue.
    /// </summary>
    public static bool EraserFtueActive { get; set; }

    // Components
    public Text countdownText;
    public UILocLabelText levelText;
    public Slider leadSlider;
    public RectTransform leadSliderRt;
    public Animator starMarkerAnim2;
    public RectTransform starMarkerRt2;
    public Animator starMarkerAnim3;
    public RectTransform starMarkerRt3;
    public Animator drawingBtnAnim;
    public Animator erasingBtnAnim;
    public Animator hintButtonAnim;
    public GameObject hintPfx;

    [Header("Eraser FTUE")]
    public float eraserPulseScale;
    public float eraserPulseSpeed;
    public float eraserSpeed;

    [Header("Scratchie")]
    public GameObject scratchieDisplay;
    public GameObject scratchieFlyoutPrefab;
    public float flyoutFlyDuration = 0.333f;
    public float flyoutInterval = 0.1f;
    public float flyoutMinStrayX = 2f;
    public float flyoutMaxStrayX = 5f;

    // Other
    int prevStars = 3;
    /// <summary>
    /// Eraser button scale captured in Awake; the tutorial pulse multiplies it, and both tutorial
    /// exits restore it.
    /// </summary>
    Vector3 initEraserBtnScale;

    // Cached
    IEnumerator eraserFtueIe;
    /// <summary>
    /// Kept so that OnEnable can reapply the hint animation and particle state after the panel was
    /// disabled.
    /// </summary>
    bool hintNotification;


    private void Awake()
    {
        Inst = this;

        initEraserBtnScale = erasingBtnAnim.transform.localScale;
        AudioController.SetCategoryVolume("SFX_BoulderAudio", 1f);
    }

    public void OnEnable()
    {
        AudioController.SetCategoryVolume("SFX_BoulderAudio", 1f);
        SetHintNotification(hintNotification);
    }


    public void SetHintNotification(bool notify)
    {
        hintNotification = notify;

        // The button plays "Notification" when notify is true and "OnIdle" otherwise; the hint
        // particles are shown only with the notification.
        EdUtils.PlayWhenEnabled(hintButtonAnim, notify ? "Notification" : "OnIdle", Game.Inst, 0, 0);
        hintPfx.SetActive(notify);
    }

    public void InitForLevel()
    {
        drawingBtnAnim.Play("PressedState", 0, 0);
        levelText.SetCSVLineNo((int)LocIDs.Level_Number);
        // The shown number is the sketchbook's start level plus the index within it plus one, so
        // start 20 and index 4 show 25.
        levelText.SetSubstituteStrings(new string[1] { (Game.Inst.CurrentSketchbookStartLevel + Game.Inst.CurrentLevelIndex + 1).ToString() }, true);

        starMarkerAnim2.Play("On", 0, 0);
        // Marker X is slider width × (1 − m2/m3) minus a quarter of the marker width: width 400,
        // m2 = 2, m3 = 4 and a 40-wide marker give 400 × 0.5 − 10 = 190.
        starMarkerRt2.anchoredPosition = EdUtils.SetX(starMarkerRt2.anchoredPosition, leadSliderRt.rect.width * (1 - Game.Inst.leadMultiplierFor2Stars / Game.Inst.leadMultiplierFor3Stars) - starMarkerRt2.rect.width / 4);
        starMarkerAnim3.Play("On", 0, 0);
        // Same formula with 1 in place of the two-star multiplier: width 400 and m3 = 4 give 400 ×
        // 0.75 = 300, minus a quarter of the marker width.
        starMarkerRt3.anchoredPosition = EdUtils.SetX(starMarkerRt3.anchoredPosition, leadSliderRt.rect.width * (1 - (1 / Game.Inst.leadMultiplierFor3Stars)) - starMarkerRt3.rect.width / 4);

        prevStars = 3;
    }


    public void BtnSetLocked(bool locked)
    {
        // Whatever the locked flag, this leaves erase mode, re-enables drawing and idles the
        // eraser button; the drawing button's animation is left unchanged.
        DrawingManager.Inst.LockedPosition = locked;
        DrawingManager.Inst.Erasing = false;

        DrawingManager.CanDraw = true;

        erasingBtnAnim.Play("OnIdle", 0, 0);
    }


    public void BtnSetErasing()
    {
        // Setting Erasing also ends the first waiting loop of EraserFtueCr.
        DrawingManager.Inst.Erasing = true;
        drawingBtnAnim.Play("OnIdle", 0, 0);
    }

    public void BtnHint()
    {
        // With hints left, one is spent only if the segment's hint is off and the fader object is
        // inactive; otherwise the press does nothing. With none left, the FreeHints popup is shown
        // or queued.
        if (Game.HintsAvailable > 0)
        {
            if (!Game.Inst.CurrentLevelSegment.HintEnabled && !Fader.Inst.gameObject.activeSelf)
            {
                Game.HintsAvailable--;

                SetHintNotification(false);

                Game.Inst.CurrentLevelSegment.SetHintsEnabled(true);
            }
        } else
        {
            PanelManager.Instance.popupController.PopupOrQueue(PopupWindowContainer.PopupIDs.FreeHints);
        }
    }

    public void HintPrompt()
    {
        PanelManager.Instance.popupController.PopupOrQueue(PopupWindowContainer.PopupIDs.FreeHints);
    }

    public void Restart()
    {
        // The tutorial is cleared first so time scale is back to 1. Then coroutines stop, the
        // level is marked not started, the player is hidden, and drawing is finished and disabled.
        // Only after that is the level removed and the level-select page holding the current level
        // shown.
        ClearEraserFtue();

        Fader.Inst.StopAllCoroutines();
        Game.Inst.CurrentLevelSegment?.StopAllCoroutines();
        Game.LevelStarted = false;

        if (Game.PlayerInstance)
        {
            Game.PlayerInstance.gameObject.SetActive(false);
        }

        DrawingManager.Inst.FinishDrawing(true, false, true);
        DrawingManager.Inst.enabled = false;

        BtnSetLocked(false);

        Game.Inst.RemoveCurrentLevel();

        PanelManager.Instance.SwitchToScreen(PanelID.HUD, PanelID.LevelSelect);
        PNL_LevelSelect.Inst.GoToCurrent();
    }

    public void ResetLevel()
    {
        if (Game.PlayerInstance)
        {
            // Resetting goes through the player's Kill path; with no player instance nothing
            // happens.
            Game.PlayerInstance.Kill(null);
        }
    }

    public void ResetLeadDisplay()
    {
        int starsEarned = Game.Inst.CurrentLevelSegment.CurrentStarsAwarded;
        // Sets both markers straight from the current stars, so it can turn them back on;
        // prevStars is not touched here.
        starMarkerAnim3.Play(starsEarned == 3 ? "On" : "Off", 0, 0);
        starMarkerAnim2.Play(starsEarned >= 2 ? "On" : "Off", 0, 0);
    }

    internal void UpdateLeadDisplay(float _leadPct)
    {
        leadSlider.value = _leadPct;

        int starsEarned = Game.Inst.CurrentLevelSegment.CurrentStarsAwarded;
        // Only transitions switch a marker off; a drop from 3 straight to 1 turns off both.
        if (starsEarned != prevStars)
        {
            // Only counts 1 and 2 switch markers; any other new value leaves them as they are, but
            // prevStars still records it.
            switch (starsEarned)
            {
                case 1:
                    starMarkerAnim2.Play("Off", 0, 0);
                    if (prevStars == 3)
                        starMarkerAnim3.Play("Off", 0, 0);
                    break;
                case 2:
                    starMarkerAnim3.Play("Off", 0, 0);
                    break;
            }
        }
        prevStars = starsEarned;
    }

    internal void StartEraserFtue(EraserFtue eraserFtue)
    {
        StartCoroutine(eraserFtueIe = EraserFtueCr(eraserFtue));
    }

    IEnumerator EraserFtueCr(EraserFtue eraserFtue)
    {
        EraserFtueActive = true;

        // Game time is frozen while waiting for the erase press; the pulse uses unscaled time so
        // it keeps animating.
        Time.timeScale = 0;
        Fader.Inst.Darken(true);

        while (!DrawingManager.Inst.Erasing)
        {
            // The sine is mapped from −1..1 to 0..1, so the scale runs from the initial scale up
            // to initial × (1 + eraserPulseScale), for example 1.2× with 0.2.
            float pulse = (Mathf.Sin(Time.unscaledTime * eraserPulseSpeed) + 1f) / 2;
            erasingBtnAnim.transform.localScale = initEraserBtnScale * (1 + pulse * eraserPulseScale);
            yield return null;
        }
        Time.timeScale = 1;
        erasingBtnAnim.transform.localScale = initEraserBtnScale;

        Fader.Inst.Darken(false);

        // Second phase: the eraser object swings between hintOrigin and hintTarget with t in 0..1
        // until EraserFtueActive goes false.
        DrawingManager.Inst.ftueEraserInstance.gameObject.SetActive(true);
        while (EraserFtueActive)
        {
            float t = (Mathf.Sin(Time.unscaledTime * eraserSpeed) + 1f) / 2;
            DrawingManager.Inst.ftueEraserInstance.transform.position = Vector3.Lerp(eraserFtue.hintOrigin, eraserFtue.hintTarget, t);
            yield return null;
        }
        DrawingManager.Inst.ftueEraserInstance.gameObject.SetActive(false);
    }

    public void ClearEraserFtue()
    {
        // The restoring steps below run either way, so calling this with no tutorial running still
        // resets time scale, button scale, fader and the eraser object.
        if (eraserFtueIe != null)
        {
            StopCoroutine(eraserFtueIe);
        }

        Time.timeScale = 1;
        erasingBtnAnim.transform.localScale = initEraserBtnScale;

        Fader.Inst.Darken(false);
        DrawingManager.Inst.ftueEraserInstance.gameObject.SetActive(false);
        EraserFtueActive = false;
    }

    public void ScratchieFlyout(Vector3 origin)
    {
        // The bend point is shifted along X by a random amount between flyoutMinStrayX and
        // flyoutMaxStrayX.
        Vector3 strayedOrigin = origin.AddX(UnityEngine.Random.Range(flyoutMinStrayX, flyoutMaxStrayX));

        var scratchieFlyoutInstance = Pooling.Spawn(scratchieFlyoutPrefab.gameObject, null, origin);
        scratchieFlyoutInstance.StartCoroutine(EdUtils.TimerLoop(flyoutFlyDuration, t =>
        {
            // Quadratic Bézier with strayedOrigin as control point. At t = 0.5 the flyout sits at
            // 0.25 origin + 0.5 stray + 0.25 target. The target position is read every step, so a
            // moving display is followed.
            scratchieFlyoutInstance.transform.position = Vector3.Lerp(Vector3.Lerp(origin, strayedOrigin, t), Vector3.Lerp(strayedOrigin, scratchieDisplay.transform.position, t), t);
        }, () =>
        {
            // On arrival: sound, the instance goes back to the pool, and the display is shown.
            AudioController.Play("UI_Coin_CountUp");
            Pooling.Recycle(scratchieFlyoutInstance);
            scratchieDisplay.SetActive(true);
        }));
    }

    public void OnDisable()
    {
        // Footsteps are stopped when the HUD is disabled.
        if(AudioController.IsPlaying("Player_Footstep"))
        {
            AudioController.Stop("Player_Footstep");
        }
    }
}
