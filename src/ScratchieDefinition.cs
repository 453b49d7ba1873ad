/*
 * Sets up a scratch card. It picks one random layout, activates only that layout, shuffles its
 * spawners and fills up to numElements of them, each with a sprite not yet used on the card. The
 * i-th filled spawner gets reward i. CurrentSpawners keeps the filled spawners in order.
 * NumRevealed and AllRevealed count how many of their spawned instances are revealed, and
 * OnRecycle recycles those objects.
 */
using System.Collections.Generic;
using DWTD4;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "Scratchie_", menuName = "Scratchie Definition", order = 1)]
public class ScratchieDefinition : PooledObject
{
    public List<ScratchieObjectSpawner> CurrentSpawners { get; private set; } = new List<ScratchieObjectSpawner>();
    public Image scratchImage;

    public GameObject[] layouts;

    public int CurrentLayoutIndex { get; private set; }

    /// <summary>
    /// Also true when no spawner was filled, since 0 == 0.
    /// </summary>
    public bool AllRevealed => NumRevealed == CurrentSpawners.Count;

    public int NumRevealed
    {
        get
        {
            int numRevealed = 0;

            for (int i = 0; i < CurrentSpawners.Count; i++)
            {
                if (CurrentSpawners[i].SpawnInstance.IsRevealed)
                {
                    numRevealed++;
                }
            }

            return numRevealed;
        }
    }

    /// <summary>
    /// rewardDefinitions needs at least as many entries as spawners get filled.
    /// </summary>
    public int Init(int numElements, List<PNL_Scratchie.RewardDefinition> rewardDefinitions)
    {
        CurrentLayoutIndex = layouts.GetRandomIndex();


        for (int layoutIndex = 0; layoutIndex < layouts.Length; layoutIndex++)
        {
            GameObject layout = layouts[layoutIndex];
            layout.SetActive(layoutIndex == CurrentLayoutIndex);
        }

        var spawners = layouts[CurrentLayoutIndex].GetComponentsInChildren<ScratchieObjectSpawner>().Shuffled();

        var alreadyUsedSprites = new HashSet<Sprite>();

        // Drops the previous card's spawners. Their objects are released in OnRecycle, not here.
        CurrentSpawners.Clear();

        // Stops when numElements reaches 0 or the spawners run out. With numElements 3 and a
        // second spawner that offers no sprite, spawners 1, 3 and 4 are filled.
        for (int spawnerIndex = 0; spawnerIndex < spawners.Length && numElements > 0; spawnerIndex++)
        {
            Sprite spawnableObject = spawners[spawnerIndex].CanSpawn(alreadyUsedSprites);

            if (spawnableObject)
            {
                alreadyUsedSprites.Add(spawnableObject);
                CurrentSpawners.Add(spawners[spawnerIndex]);
                // Count - 1 is the index of the spawner just added, which ties reward i to the
                // i-th filled spawner.
                spawners[spawnerIndex].SpawnObject(this, rewardDefinitions[CurrentSpawners.Count - 1], spawnableObject);
                numElements--;
            }
        }

        return CurrentLayoutIndex;
    }

    public override void OnRecycle()
    {
        base.OnRecycle();

        for (int i = 0; i < CurrentSpawners.Count; i++)
        {
            CurrentSpawners[i].RecycleObject();
        }
    }
}
