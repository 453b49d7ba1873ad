using DWTD4;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The bars beside the level, coloured as the level's background.
/// </summary>
public class ViewportBars : MonoBehaviour
{
    public static ViewportBars Inst { get; private set; }

    public Image[] bars;

    void Awake()
    {
        Inst = this;
    }

    public void UpdateBarColors(Environment environment)
    {
        for (int i = 0; i < bars.Length; i++)
            bars[i].color = Game.Inst.CurrentSeason.backgroundColorAssignments[(int)environment];
    }
}
