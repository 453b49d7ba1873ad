using DWTD4;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The end of run: the stars and coins of the level just finished, the jackpot offer and continue.
/// </summary>
public class PNL_EOR : MonoBehaviour
{
    public static PNL_EOR Inst { get; private set; }
    public static int CoinsEarned { get; private set; }
    public static bool Active { get; private set; }

    public Image background;
    public Text titleText;
    public Image characterImage;
    public GameObject[] stars;
    public Text coinsText;
    public GameObject jackpotButton;
    public Image jackpotButtonImage;
    public Transform winAnimParent;
    public Animator[] anims;
    public float jackpotCharReenableDelay = 0.5f;

    void Awake()
    {
        Inst = this;
    }

    void OnEnable()
    {
        Active = true;
    }

    void OnDisable()
    {
        Active = false;
        PanelManager.Instance.DisableScreen(PanelID.Scratchie);
    }

    /// <summary>
    /// Shows the run in the level's character art and pays the coins; won plays the art's win sound
    /// and animation.
    /// </summary>
    public void PrepareEor(int starsAwarded, int coins, bool won)
    {
        CharacterArt art = Game.Inst.CurrentLevelSegment.CharacterArt;
        background.color = art.eorBgColor;
        titleText.color = art.eorTitleColor;
        jackpotButtonImage.color = art.eorJackpotColor;
        characterImage.sprite = art.eorSprite;

        for (int i = 0; i < stars.Length; i++)
            stars[i].SetActive(i < starsAwarded);

        CoinsEarned = coins;
        coinsText.text = coins.ToString();
        Game.TotalCoins += coins;

        jackpotButton.SetActive(coins > 0 && Game.TotalStars >= RemoteSync.JackpotStarsRequired);
        ToggleAnims(true);

        if (won)
        {
            AudioController.Play(art.winAudioId);
            Pooling.Spawn(art.winAnim.gameObject, winAnimParent).Destroy(3);
        }

        if (Game.ScratchieTicketCollected)
            PanelManager.Instance.EnableScreen(PanelID.Scratchie);
    }

    public void AddExtraCoins(int coins)
    {
        CoinsEarned += coins;
        coinsText.text = CoinsEarned.ToString();
        Game.TotalCoins += coins;
    }

    public void ResetJackpot()
    {
        jackpotButton.SetActive(false);
    }

    public void ToggleAnims(bool on)
    {
        for (int i = 0; i < anims.Length; i++)
            anims[i].enabled = on;
    }

    public void BtnJackpot()
    {
        ToggleAnims(false);
        PanelManager.Instance.EnableScreen(PanelID.Jackpot);
    }

    public void BtnContinue()
    {
        PanelManager.Instance.DisableScreen(PanelID.EOR);
        Game.Inst.SegmentTransition(true, false, true);
    }

    /// <summary>
    /// Leaves the level for the level list, which shows the current level's page when showCurrentPage.
    /// </summary>
    public void RemoveCurrentLevel(bool showCurrentPage)
    {
        Game.Inst.RemoveCurrentLevel();
        if (showCurrentPage)
            PNL_LevelSelect.Inst.GoToCurrent();
    }
}
