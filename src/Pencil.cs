/*
 * A pencil sprite that sways by rotating along a curve, shows and hides while a line is drawn, and
 * fades out afterwards. It also stores each pencil's unlock state and ad-watch count in
 * PlayerPrefs. Enable, Disable and FadeOut share one fade coroutine handle, which runs on
 * Game.Inst, and a running fade stops the swaying in Update. A hint pencil hides its own sprite
 * whenever DrawingManager's drawing pencil is visible. CoinPurchase and AdWatched unlock the
 * pencil and set the global AtLeastOneBought flag.
 */
using DWTD4;
using Spine.Unity;
using System;
using System.Collections;
using UnityEngine;

public class Pencil : PooledObject
{
    public LocIDs nameId;

    public Rarity rarity;

    public DrawnLine linePrefab;

    public Sprite        menuSprite;
    public float         animationAngleMin;
    public float         animationAngleMax;
    public float         animationLength;
    public AnimationCurve rotationCurve;
    public float         fadeTime;

    public bool initiallyUnlocked;
    public bool free;
    public int  coinCost;
    public int  adCost;
    public bool canIap;
    public bool darkPreviewBg;

    [Header("FX")]
    public Gradient gradient;

    [Header("Auto-Filled Serializations")]
    public SpriteRenderer spriteRenderer;
    public Renderer[]     renderers;

    /// <summary>
    /// Captured in Awake from the sprite's starting alpha. Enable restores it, and FadeOut fades
    /// from it down to zero.
    /// </summary>
    float initAlpha;
    /// <summary>
    /// Handle of the running fade, started on Game.Inst rather than on this object. While it is
    /// non-null, Update leaves the rotation alone.
    /// </summary>
    IEnumerator fadeIe;

    public bool IsInactivePreviewPencil { get; set; }

    bool isHintPencil;

    void OnValidate()
    {
        // Filled in the editor. Awake reads spriteRenderer, so the reference must be set before
        // the object is spawned.
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        renderers      = GetComponentsInChildren<Renderer>();
    }

    public int AdsWatched
    {
        // The key joins a prefix with nameId's string form, so each pencil keeps its own counter,
        // starting at 0.
        get => PlayerPrefs.GetInt("AdsWatched" + nameId, 0);
        set => PlayerPrefs.SetInt("AdsWatched" + nameId, value);
    }

    public bool Unlocked
    {
        // initiallyUnlocked takes priority, so setting Unlocked to false cannot lock such a
        // pencil.
        get => initiallyUnlocked || PlayerPrefs.GetInt("Unlocked" + nameId, 0) == 1;
        set => PlayerPrefs.SetInt("Unlocked" + nameId, value ? 1 : 0);
    }

    public static bool AtLeastOneBought
    {
        get => PlayerPrefs.GetInt("AtLeastOneBought", 0) == 1;
        set => PlayerPrefs.SetInt("AtLeastOneBought", value ? 1 : 0);
    }

    void Awake()
    {
        initAlpha = spriteRenderer.color.a;
    }

    void Update()
    {
        if (fadeIe == null && !isHintPencil && !IsInactivePreviewPencil)
        {
            // The curve input is the phase within one cycle. With animationLength 2 and Time.time
            // 5, 5 % 2 = 1 and 1 / 2 = 0.5, so the angle is the curve's value at 0.5 mapped
            // between the min and max angles.
            transform.rotation = Quaternion.Euler(0, 0,
                Mathf.Lerp(animationAngleMin, animationAngleMax, rotationCurve.Evaluate(Time.time % animationLength / animationLength)));
        }

        bool drawingPencilShown = DrawingManager.Inst.PencilInstance && DrawingManager.Inst.PencilInstance.gameObject.activeSelf &&
                                  DrawingManager.Inst.PencilInstance.spriteRenderer.color.a > 0;

        // Toggles the sprite only when its state matches drawingPencilShown, so the hint sprite is
        // visible exactly while the drawing pencil is hidden.
        if (isHintPencil && DrawingManager.Inst.PencilInstance 
                         && drawingPencilShown == spriteRenderer.enabled)
        {
            spriteRenderer.enabled = !drawingPencilShown;
        }
    }

    public void Enable(bool _isHintPencil = false)
    {
        // Stops any running fade first, otherwise its finish callback would deactivate the pencil
        // that was just enabled.
        if (fadeIe != null)
        {
            Game.Inst.StopCoroutine(fadeIe);
            fadeIe = null;
        }

        isHintPencil = _isHintPencil;

        if (isHintPencil)
        {
            // Update never rotates a hint pencil, so it is fixed at the midpoint between the two
            // angles.
            transform.rotation = Quaternion.Euler(0, 0, Mathf.Lerp(animationAngleMin, animationAngleMax, 0.5f));
        }

        gameObject.SetActive(true);
        spriteRenderer.enabled = true;
        spriteRenderer.color   = spriteRenderer.color.SetAlpha(initAlpha);

        AudioController.Play("Line_Draw_Start");
        AudioController.Play("Line_Draw_Lp");
    }

    public void Disable()
    {
        if (fadeIe != null)
        {
            Game.Inst.StopCoroutine(fadeIe);
            fadeIe = null;
        }

        // Zero alpha makes this pencil count as not shown to the check that hint pencils make in
        // Update.
        spriteRenderer.color = spriteRenderer.color.SetAlpha(0);
        gameObject.SetActive(false);
    }

    public void FadeOut(Action onFinish = null, bool hidePencilImmediately = false)
    {
        AudioController.Stop("Line_Draw_Lp");
        AudioController.Play("Line_Draw_End");

        if (Game.Inst && fadeIe != null)
        {
            Game.Inst.StopCoroutine(fadeIe);
        }

        if (hidePencilImmediately)
        {
            gameObject.SetActive(false);
            onFinish?.Invoke();
        }
        else
        {
            // fadeIe is assigned in the argument before the coroutine starts, so Update stops
            // rotating at once. Alpha goes from initAlpha at t = 0 to 0 at t = 1.
            Game.Inst.StartCoroutine(
                fadeIe = EdUtils.TimerLoop(fadeTime, t =>
                    {
                        spriteRenderer.color = spriteRenderer.color.SetAlpha(Mathf.Lerp(initAlpha, 0, t));
                    },
                    () =>
                    {
                        // The handle is cleared before onFinish runs, so a callback that calls
                        // Enable finds no fade to stop.
                        fadeIe = null;
                        gameObject.SetActive(false);
                        onFinish?.Invoke();
                    }));
        }
    }

    internal bool CoinPurchase()
    {
        // Free pencils skip both the coin check and the deduction. With 100 coins and a cost of
        // 150 on a non-free pencil, nothing changes and the method returns false.
        if (Game.TotalCoins >= coinCost || free)
        {
            if (!free)
            {
                Game.TotalCoins -= coinCost;
            }

            AudioController.Play("UI_Buy_Pencil");
            Unlocked = true;

            AtLeastOneBought = true;

            return true;
        }

        return false;
    }

    internal bool AdWatched()
    {
        // The pre-increment saves the new count before comparing it. With adCost 3, the third call
        // unlocks the pencil and returns true.
        if (++AdsWatched == adCost)
        {
            AudioController.Play("UI_Buy_Pencil");
            Unlocked = true;

            AtLeastOneBought = true;

            return true;
        }

        return false;
    }

    internal void IapPurchase()
    {
        if (canIap)
        {
        }
    }

    public void SetUi(bool ui)
    {
        // The layer and the sorting layer switch together. sortingOrder stays 20 in both modes.
        gameObject.SetLayerRecursive(LayerMask.NameToLayer(ui ? "UI" : "Default"));
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].sortingLayerName = ui ? "UI" : "Default";
            renderers[i].sortingOrder     = 20;
        }
    }
}
