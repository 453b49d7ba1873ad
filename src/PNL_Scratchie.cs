using System.Collections.Generic;
using DWTD4;
using UnityEngine;

/// <summary>
/// The scratch card won with a ticket: revealing every symbol pays its rewards and spends the ticket.
/// </summary>
public class PNL_Scratchie : MonoBehaviour
{
    public enum RewardType
    {
        Coins,
        Hints
    }

    [System.Serializable]
    public class RewardDefinition
    {
        public RewardType type;
        public int amount;
    }

    public static PNL_Scratchie Inst { get; private set; }

    public ScratchieDefinition cardPrefab;
    public Transform cardParent;
    public int numElements = 3;
    public List<RewardDefinition> rewards;

    ScratchieDefinition card;

    void Awake()
    {
        Inst = this;
    }

    void OnEnable()
    {
        card = Pooling.Spawn(cardPrefab.gameObject, cardParent) as ScratchieDefinition;
        card.scratchImage.sprite = Game.Inst.CurrentLevelSegment.CharacterArt.eorScratchieSprite;
        card.Init(numElements, rewards);
    }

    // The card goes with the screen, whether it was revealed or left with the end of run.
    void OnDisable()
    {
        Pooling.Recycle(card);
    }

    public void CheckAllRevealed()
    {
        if (!card.AllRevealed)
            return;

        foreach (ScratchieObjectSpawner spawner in card.CurrentSpawners)
        {
            RewardDefinition reward = spawner.SpawnInstance.Reward;
            if (reward.type == RewardType.Coins)
                Game.TotalCoins += reward.amount;
            else
                Game.HintsAvailable += reward.amount;
        }

        Game.ScratchieTicketCollected = false;
        PNL_HUD.Inst.scratchieDisplay.SetActive(false);
        PanelManager.Instance.DisableScreen(PanelID.Scratchie);
    }
}
