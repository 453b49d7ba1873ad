/*
 * Lets the player page through Game.Inst.Pencils with wrapping next and previous buttons, showing
 * each pencil's name, image and state and showing only the buy, ad and choose buttons that fit it.
 * Opening the screen starts at the current pencil and puts DrawingManager into preview mode.
 * Closing it finishes and clears the preview lines, leaves preview mode and respawns the current
 * pencil prefab. Every change of selection or ownership goes through UpdatePencil, which respawns
 * the shown pencil and clears old lines.
 */
using DWTD4;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Browses the pencils in their sorted order: buy with coins, unlock with reward videos, choose one,
/// and draw previews with the selected pencil while the screen is open.
/// </summary>
public class PNL_PencilSelect : MonoBehaviour
{
    public static PNL_PencilSelect Inst { get; private set; }

    public UILocLabelText nameText;
    public Text stateText;
    public Image pencilImage;
    public GameObject buyButton;
    public GameObject adButton;
    public GameObject chooseButton;

    /// <summary>
    /// Index into Game.Inst.Pencils, kept in 0..Count-1 by the wrapping buttons; SelectedPencil
    /// reads through it.
    /// </summary>
    int selectedIndex;

    public Pencil SelectedPencil => Game.Inst.Pencils[selectedIndex];
    public DrawnLine SelectedPencilLine => DrawingManager.Inst.LinePrefab(SelectedPencil);

    void Awake()
    {
        Inst = this;
    }

    void OnEnable()
    {
        selectedIndex = Game.Inst.CurrentPencilIndex;
        DrawingManager.InPreviewMode = true;
        DrawingManager.Inst.enabled = true;
        UpdatePencil();
    }

    void OnDisable()
    {
        DrawingManager.Inst.FinishDrawing(true, false, true);
        DrawingManager.Inst.DestroyLines();
        DrawingManager.InPreviewMode = false;
        DrawingManager.Inst.enabled = false;
        DrawingManager.Inst.SpawnPencil(Game.Inst.CurrentPencilPrefab);
    }

    void UpdatePencil()
    {
        // The previewing pencil renders in the menu.
        Pencil pencil = SelectedPencil;
        DrawingManager.Inst.SpawnPencil(pencil);
        DrawingManager.Inst.PencilInstance.SetUi(true);
        DrawingManager.Inst.DestroyLines();

        nameText.SetCSVLineNo((int)pencil.nameId);
        pencilImage.sprite = pencil.menuSprite;

        bool current = pencil.nameId == Game.Inst.CurrentPencilId;
        // Precedence: an unlocked pencil shows Selected or Owned; otherwise a free one shows Free;
        // otherwise an ad cost shows progress such as 2/5; otherwise the coin price.
        stateText.text = pencil.Unlocked ? (current ? "Selected" : "Owned")
            : pencil.free ? "Free"
            : pencil.adCost > 0 ? $"{pencil.AdsWatched}/{pencil.adCost}"
            : pencil.coinCost.ToString();

        // A locked pencil with both a coin price and an ad cost shows both buttons, while its
        // state text shows only the ad progress.
        buyButton.SetActive(!pencil.Unlocked && (pencil.free || pencil.coinCost > 0));
        adButton.SetActive(!pencil.Unlocked && pencil.adCost > 0);
        chooseButton.SetActive(pencil.Unlocked && !current);
    }

    public void BtnNext()
    {
        selectedIndex = (selectedIndex + 1) % Game.Inst.Pencils.Count;
        UpdatePencil();
    }

    public void BtnPrevious()
    {
        // Count is added before subtracting because C# % keeps the sign of a negative operand:
        // from index 0 with 4 pencils, (0 + 4 - 1) % 4 = 3.
        selectedIndex = (selectedIndex + Game.Inst.Pencils.Count - 1) % Game.Inst.Pencils.Count;
        UpdatePencil();
    }

    public void BtnBuy()
    {
        // The screen refreshes only when CoinPurchase reports success.
        if (SelectedPencil.CoinPurchase())
            UpdatePencil();
    }

    public void BtnWatchAd()
    {
        // The first callback counts the watched ad and refreshes the screen; the second only
        // unpauses audio.
        ValvalioHub.ShowRewardVideo(() => {
            SelectedPencil.AdWatched();
            AudioController.UnpauseAll();
            UpdatePencil();
        }, () => {
            AudioController.UnpauseAll();
        });
    }

    public void BtnChoose()
    {
        Game.Inst.CurrentPencilId = SelectedPencil.nameId;
        UpdatePencil();
    }
}
