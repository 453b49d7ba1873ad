/*
 * Flashes a sprite in the game's flash colour, then leaves it at that colour with SetAlpha(0.2f)
 * applied.
 */
using UnityEngine;
using static DWTD4.Game;

public class Undrawable : MonoBehaviour
{
    public SpriteRenderer sprite;

    internal void Flash()
    {
        StartCoroutine(EdUtils.TimerLoop(Inst.undrawableFlashTime, t =>
        {
            // The blend repeats undrawableFlashes times over t; with 3 flashes, t 0.5 gives 0.5 %
            // (1/3) * 3 = 0.5.
            sprite.color = Color.Lerp(Inst.undrawableFlashColor, Inst.undrawableFlashColor.SetAlpha( 0.2f ),
                                      t % (1f / Inst.undrawableFlashes) * Inst.undrawableFlashes);
        }, () =>
        {
            sprite.color = Inst.undrawableFlashColor.SetAlpha( 0.2f );
        }));
    }
}
