/*
 * Runs the end-of-round jackpot wheel that multiplies the coins earned. OnEnable resets the wheel
 * and copies the multiplier specs into currentMultis. After a reward video succeeds, BtnSpin picks
 * a spec weighted by its probability, picks one of its wheel angles, shows the winnings and
 * triggers the spin animation. ShowSpin then sets spun, so Update holds the wheel at that angle
 * every frame, and OnDisable pays out the difference between multiplied and base coins.
 */
using DWTD4;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PNL_Jackpot : MonoBehaviour
{
    [Serializable]
    public class MultiplierSpec : IProbabilityItem
    {
        public float multiplier;
        public float probability;
        /// <summary>
        /// Angles at which the wheel shows this multiplier; one is picked at random per spin.
        /// </summary>
        public float[] wheelRotations;
        public float Probability => probability;
    }

    public MultiplierSpec[] multipliers;
    public float spinLerp = 0.1f;

    [Header("Components")]
    public Animator anim;
    public Transform spinTransform;
    public Text coinsCollectedText;
    public Text coinsWonText;

    [Header("Animation")]
    public Animator characterAnim;

    // Static Instance
    public static PNL_Jackpot Inst { get; private set; }

    // Private
    bool spun = false;
    MultiplierSpec currentMulti;
    float currentRot;
    List<MultiplierSpec> currentMultis;

    private void Awake()
    {
        Inst = this;
    }

    private void OnEnable()
    {
        spun = false;
        spinTransform.rotation = Quaternion.identity;
        characterAnim.Play("Idle", 0, 0);
        coinsCollectedText.text = PNL_EOR.CoinsEarned.ToString();

        currentMultis = new List<MultiplierSpec>(multipliers);
    }

    public void BtnSpin()
    {
        BtnSpin(false);
    }

    public void BtnSpin(bool respin)
    {
        // A respin removes the first spec only while the pool is still full, so at most one spec
        // is removed per enable: with 5 specs, respins draw from the last 4.
        if (respin && currentMultis.Count == multipliers.Length)
        {
            currentMultis.RemoveAt(0);
        }

        ValvalioHub.ShowRewardVideo(() => {
            currentMulti = EdUtils.GetWeightedRandomItem(currentMultis);
            currentRot = EdUtils.GetRandom(currentMulti.wheelRotations);
            // Shows the total after multiplying, for example 40 × 2.5 = 100.
            coinsWonText.text = (PNL_EOR.CoinsEarned * currentMulti.multiplier).ToString();

            PNL_EOR.Inst.ResetJackpot();

            anim.SetTrigger("Spin");
            characterAnim.Play("Anticipation", 0, 0);

            AudioController.UnpauseAll();
        }, () => {
            // Closing here pays out only if a multiplier was chosen by an earlier spin.
            AudioController.UnpauseAll();
            BtnClose();
        });
    }

    public void ShowSpin()
    {
        characterAnim.Play("Excited", 0, 0);
        spun = true;
    }

    void Update()
    {
        if (spun)
        {
            spinTransform.rotation = Quaternion.Euler(0, 0, currentRot);
        }
    }

    public void BtnClose()
    {
        PanelManager.Instance.DisableScreen(PanelID.Jackpot);

        Game.Inst.StartCoroutine(EdUtils.Delay(PNL_EOR.Inst.jackpotCharReenableDelay, () => {
            PNL_EOR.Inst.ToggleAnims(true);
        }));
    }

    private void OnDisable()
    {
        if (currentMulti != null)
        {
            // Only the extra is added: (int)(40 × 2.5) − 40 = 60. The cast truncates any fraction.
            PNL_EOR.Inst.AddExtraCoins((int)(PNL_EOR.CoinsEarned * currentMulti.multiplier) - PNL_EOR.CoinsEarned);
        }

        // Cleared so that a later disable does not pay out again.
        currentMulti = null;
    }
}
