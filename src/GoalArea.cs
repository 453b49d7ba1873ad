/*
 * Completes the level when a collider tagged Player enters this trigger while the level is
 * running, then plays the goal sounds, starts the segment transition and plays the player's win
 * animation.
 */
using UnityEngine;

using DWTD4;

public class GoalArea : MonoBehaviour
{
    public TimedDestroy pfxPrefab;
    public Transform pfxTarget;
    public float pfxSize;
    
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player" && Game.LevelStarted)
        {
            LevelComplete();
        }
    }

    public void LevelComplete ()
    {
        // Cleared first, so any later entry into this trigger fails the LevelStarted check and
        // does nothing.
        Game.LevelStarted = false;

        AudioController.SetCategoryVolume("SFX_BoulderAudio", 0.01f);
        AudioController.StopCategory("Looped_SFX", 0);
        AudioController.StopCategory("SFX_BoulderAudio", 0);
        AudioController.Play("Player_Goal_Get");
        AudioController.Play("UI_Goal_Get");
        AudioController.Play("UI_EOR_Cheering");

        // Transition to the next level
        Game.Inst.SegmentTransition(true, false, false);

        // Play the goal animation
        if (Game.PlayerInstance && Game.PlayerInstance.CurrentArt)
        {
            Game.PlayerInstance.CurrentArt.Anim.Play("Win", 0, 0);
            // Freezing X position and rotation holds the player in place horizontally during the
            // win animation, while vertical motion stays free.
            Game.PlayerInstance.rb.constraints = RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezeRotation;
        }

        enabled = false;
    }
}
