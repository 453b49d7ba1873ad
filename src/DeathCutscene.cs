/*
 * Plays a death animation and sound, hides the HUD and viewport bars, recycles the player and
 * clears drawn lines. It then asks the game to restart once the animation's length has passed.
 */
using DWTD4;
using UnityEngine;

public class DeathCutscene : PooledObject
{
    public string audioId = "DeathAnim_SwordFall";

    public string animName;
    public Animator animator;

    public void Trigger()
    {
        ViewportBars.Inst.gameObject.SetActive(false);

        animator.Play(animName, 0,0);

        AudioController.Play(audioId);

        PanelManager.Instance.DisableScreenInstant(PanelID.HUD);

        if (Game.PlayerInstance)
            Pooling.Recycle(Game.PlayerInstance);
        Game.PlayerInstance = null;
        DrawingManager.Inst.DestroyLines();

        // Waiting one frame lets the Animator enter the new state, so the length is read from the
        // death animation.
        StartCoroutine(EdUtils.NextFrame(()=>
        {
            Game.Inst.DelayedRestart( animator.GetCurrentAnimatorStateInfo(0).length);
        }));
    }

    void OnDisable()
    {
        // Restores the boulder SFX volume that DeathSceneObject lowered.
        AudioController.SetCategoryVolume("SFX_BoulderAudio", 1);
    }
}
