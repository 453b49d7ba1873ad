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
        card.scratchImage.sprite = Game.Inst.CurrentLevelSegment ? Game.Inst.CurrentLevelSegment.CharacterArt.eorScratchieSprite : null;
        card.Init(numElements, rewards);
    }

    public void CheckAllRevealed()
    {
        if (!card || !card.AllRevealed)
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
        Pooling.Recycle(card);
        card = null;
        PanelManager.Instance.DisableScreen(PanelID.Scratchie);
    }
}
