/*
 * Inspector-button entry point that hides the current level segment, then spawns and starts the
 * death cutscene and records it on Game. It also silences looped and boulder sound effects,
 * keeping the boulder category near-silent until the cutscene is disabled.
 */
using DWTD4;
using UnityEngine;

public class DeathSceneObject : MonoBehaviour
{
    public DeathCutscene deathCutscenePrefab;

    [NaughtyAttributes.Button]
    public void TriggerDeathScene()
    {
        Game.Inst.CurrentLevelSegment.gameObject.SetActive(false);

        // Takes the live player's colour; the cutscene trigger clears the player afterward.
        if (Game.PlayerInstance)
            MainCam.Inst.cam.backgroundColor = Game.PlayerInstance.CurrentArt.eorBgColor;
        
        var deathScene = Pooling.Spawn(deathCutscenePrefab.gameObject) as DeathCutscene;
        Game.CurrentDeathScene = deathScene;
        deathScene.Trigger();

        AudioController.StopCategory("Looped_SFX", 0f);
        AudioController.StopCategory("SFX_BoulderAudio", 0f);
        AudioController.SetCategoryVolume("SFX_BoulderAudio", .01f);
    }
}
