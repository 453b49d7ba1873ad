/*
 * Pooled character artwork carrying the sprites, colours, win animation and audio id for the
 * end-of-run screen. Cached Animator and SkeletonRenderer lookups call GetComponent only until a
 * component is found. Each spawn puts the object back on the default layer and the default sorting
 * slot.
 */
using UnityEngine;
using UnityEngine.UI;
using DWTD4;
using Spine.Unity;

public class CharacterArt : PooledObject
{
    public Sprite sprite;

    [Header("End of Run Screen")]
    public Color eorBgColor;
    public Color eorTitleColor;
    public Color eorJackpotColor;
    public PooledObject winAnim;
    public string winAudioId = "JackpotOutcome";
    public Sprite eorSprite;
    public Sprite eorScratchieSprite;

    MeshRenderer meshRenderer;

    Animator anim;
    public Animator Anim
    {
        get
        {
            if (!anim)
            {
                anim = GetComponent<Animator>();
                return anim;
            }
            return anim;
        }
    }

    SkeletonRenderer skeleRenderer;
    public SkeletonRenderer SkeleRenderer
    {
        get
        {
            if (skeleRenderer == null)
            {
                skeleRenderer = GetComponent<SkeletonRenderer>();
                return skeleRenderer;
            }
            return skeleRenderer;
        }
    }
    void Awake()
    {
        meshRenderer = GetComponent<MeshRenderer>();
    }

    public override void OnSpawn(GameObject prefab)
    {
        base.OnSpawn(prefab);
        // Resetting here undoes any layer or sorting changes left from a previous use of the
        // pooled instance; meshRenderer must already be set by Awake.
        gameObject.layer = LayerMask.NameToLayer("Default");
        meshRenderer.sortingLayerName = "Default";
        meshRenderer.sortingOrder = 0;
    }

}
