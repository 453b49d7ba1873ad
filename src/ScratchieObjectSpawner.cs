using System.Collections.Generic;
using DWTD4;
using UnityEngine;

/// <summary>
/// A place on a scratch card layout that shows one of its sprites.
/// </summary>
public class ScratchieObjectSpawner : MonoBehaviour
{
    public Sprite[] sprites;
    public ScratchieObject objectPrefab;

    public ScratchieObject SpawnInstance { get; private set; }

    /// <summary>
    /// A sprite of this spawner's not used yet on the card, or null.
    /// </summary>
    public Sprite CanSpawn(HashSet<Sprite> alreadyUsed)
    {
        foreach (Sprite sprite in sprites.Shuffled())
            if (!alreadyUsed.Contains(sprite))
                return sprite;
        return null;
    }

    public void SpawnObject(ScratchieDefinition card, PNL_Scratchie.RewardDefinition reward, Sprite sprite)
    {
        SpawnInstance = Pooling.Spawn(objectPrefab.gameObject, transform) as ScratchieObject;
        SpawnInstance.Init(reward, sprite);
    }

    public void RecycleObject()
    {
        Pooling.Recycle(SpawnInstance);
        SpawnInstance = null;
    }
}
