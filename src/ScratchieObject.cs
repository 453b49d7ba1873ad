using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One symbol on a scratch card, with the reward it stands for; scratching reveals it.
/// </summary>
public class ScratchieObject : PooledObject
{
    public Image image;

    public PNL_Scratchie.RewardDefinition Reward { get; private set; }
    public bool IsRevealed { get; private set; }

    public void Init(PNL_Scratchie.RewardDefinition reward, Sprite sprite)
    {
        Reward = reward;
        image.sprite = sprite;
        IsRevealed = false;
    }

    public void BtnScratch()
    {
        IsRevealed = true;
        AudioController.Play("UI_Scratch");
        PNL_Scratchie.Inst.CheckAllRevealed();
    }
}
