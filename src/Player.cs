/*
 * A player character that pushes itself toward a target horizontal speed and stops pushing after
 * lingering on too-steep slopes. It dies from Kill-tagged objects, hard landings, or staying
 * blocked through a countdown. Kill ends the level, scatters blood decals and either hands off to
 * a DeathSceneObject or recycles the player and schedules Game's segment transition. Blood decals
 * are kept in a static list of per-death sets, so they outlive recycled player instances, and
 * Restart trims them to maxSplatSets.
 */
using System;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using DWTD4;

public class Player : PooledObject
{
    public float deathDelay        = 0.5f;
    public float tooSteepCooldown  = 0.2f;

    /// <summary>
    /// Size of the reusable contact buffer. Contacts beyond 30 in one physics step are not
    /// examined.
    /// </summary>
    const int MaxContacts = 30;

    public Transform artContainer;

    public Rigidbody2D rb;
    public Collider2D  collider;

    public float       speed;
    private float      directionMultiplier = 1;
    private float      acceleration;
    public float       maxIncline;
    public float       minSpeed;

    public float blockedDeathDelay;

    public float deathImpactSpeed;
    public float deathImpactImpulse;

    [Header("Blockage")]
    public float minMovementSpeed;
    public float maxBlockageTime;

    [Header("Death")]
    public GameObject deathPfx;

    public LayerMask killCastLayers;

    public GameObject[] splatDecals;
    public float        splatCastDistance;
    public float        splatDecalDistance;
    public int          numSplatCasts;
    public int          maxSplatSets;
    public LayerMask    splatCastLayers;

    public int          hintPromptDeaths;

    ContactPoint2D[] contacts = new ContactPoint2D[MaxContacts];
    /// <summary>
    /// Each inner list holds the decals from one death. Sets are added at the end, so index 0 is
    /// always the oldest.
    /// </summary>
    static List<List<BloodSplat>> splatSets = new List<List<BloodSplat> >();

    public CharacterArt CurrentArt { get; private set; }

    float initScaleX;

    void Start()
    {
        // On a static level the player never gets an initial velocity, and acceleration stays 0.
        if (Game.Inst.CurrentLevelSegment.staticLevel)
        {
            return;
        }

        rb.velocity = Vector3.right * speed;
        // In FixedUpdate, Time.deltaTime equals fixedDeltaTime, so one step can change velocity.x
        // by up to speed. For example, with speed 5 and a step of 0.02, acceleration is 250 and
        // 250 × 0.02 = 5.
        acceleration = speed / Time.fixedDeltaTime;
        initScaleX = transform.localScale.x;
    }

    internal void SetCharacterArt(LevelSegment currentLevel)
    {
        if (CurrentArt)
        {
            // Same art name, so the current instance is kept and nothing is respawned.
            if (CurrentArt.name == currentLevel.CharacterArt.name)
            {
                return;
            }
            Pooling.Recycle(CurrentArt);
        }
        CurrentArt = Pooling.Spawn(currentLevel.CharacterArt.gameObject,
            artContainer, null, null, Vector3.one, Pooling.OverflowAction.GrowPool) as CharacterArt;
    }

    internal void Restart(LevelSegment currentLevelSegmentPrefab)
    {
        // Simulation is switched off and left off by this method, so the body stays inert after a
        // reset.
        rb.simulated = false;
        SetCharacterArt(currentLevelSegmentPrefab);
        gameObject.SetActive(true);
        CurrentArt.Anim.Play("Idle", 0, 0);
        rb.velocity = Vector2.zero;
        directionMultiplier = 1;

        // Undoes a backward flip made by SetDirection.
        if (transform.localScale.x < 0)
        {
            transform.localScale = transform.localScale.SetX(initScaleX);
        }

        ClearExcessBlood();
    }

    internal void SetDirection(bool _movingForward)
    {
        directionMultiplier = _movingForward ? 1f : -1f;

        // Flips velocity only when its sign disagrees with the requested direction. A velocity.x
        // of 0 counts as not moving forward.
        if ((rb.velocity.x > 0) != _movingForward)
        {
            rb.velocity = rb.velocity.InvertX();
        }

        transform.localScale = transform.localScale.SetX(initScaleX * directionMultiplier);
    }

    void FixedUpdate()
    {
        // && binds tighter than ||, so the method skips when the level hasn't started, or when a
        // current segment exists and is static.
        if (!Game.LevelStarted || Game.Inst.CurrentLevelSegment && Game.Inst.CurrentLevelSegment.staticLevel)
        {
            return;
        }

        int numContacts = collider.GetContacts(contacts);

        bool onTooSteepSurface = false;

        for (int i = 0; i < numContacts; i++)
        {
            // Set when an upward-facing contact is steeper than maxIncline.
            if (contacts[i].normal.y > 0 &&
                Vector3.Angle(contacts[i].normal, Vector3.up) > maxIncline)
            {
                // Only upward-facing contacts count. With maxIncline 45, a normal tilted 60° from
                // up marks the surface as too steep.
                onTooSteepSurface = true;
            }
        }

        if (!onTooSteepSurface)
        {
            // After tooSteepCooldown seconds of continuous steep contact, the drive stops and
            // gravity and friction act alone. With a cooldown of 0.2 and a last flat step at 9.95,
            // driving continues until just past 10.15.
            lastNonSteepStep = Time.time;
        }
        else if (lastNonSteepStep + tooSteepCooldown < Time.time)
        {
            return;
        }

        var velocity  = rb.velocity;
        // For example, speed 5, direction -1 and velocity.x 3 give vDiff -8. This is clamped to
        // -5, so velocity.x becomes -2.
        var vDiff     = speed * directionMultiplier - velocity.x;
        var maxChange = acceleration * Time.deltaTime;
        velocity.x += Mathf.Clamp(vDiff, -maxChange, maxChange);
        rb.velocity = velocity;

    }

    public void StartBlockedCheck()
    {
        // Passes a stuck test (slow and not overridden), the maxBlockageTime duration, a cancel
        // test on level end, and a callback that starts the visible countdown.
        StartCoroutine(EdUtils.WaitForConditionForDurationCancellable(
            () =>
            {
                return rb.velocity.magnitude < minMovementSpeed && !Game.Inst.CurrentLevelSegment.BlockedCountdownOverrideRigidbodiesMoving;
            }, 
            maxBlockageTime, () => !Game.LevelStarted, () =>
            {
                StartBlockedCountdown();
            }));
    }

    private void StartBlockedCountdown()
    {
        PNL_HUD.Inst.countdownText.enabled = true;
        // A 3-second countdown that is cancelled by movement or by the segment's override.
        // Finishing kills the player with no killer. Cancelling re-arms StartBlockedCheck, so the
        // two methods alternate until death or the end of the level.
        StartCoroutine(EdUtils.TimerLoopCancellable(3, () => rb.velocity.magnitude > minMovementSpeed || Game.Inst.CurrentLevelSegment.BlockedCountdownOverrideRigidbodiesMoving,
            progress =>
            {
                // Progress 0 shows "1", 0.5 shows "2" and 0.9 shows "3".
                PNL_HUD.Inst.countdownText.text = ((int)(3 * progress) + 1).ToString();
            },
            () =>
            {
                Kill(null);
                PNL_HUD.Inst.countdownText.enabled = false;
            },
            () =>
            {
                StartBlockedCheck();
                PNL_HUD.Inst.countdownText.enabled = false;

            }, true));
    }


    void OnCollisionEnter2D(Collision2D collision)
    {
        // Both checks can run for one collision. A second Kill does nothing because the first one
        // clears LevelStarted.
        if (collision.collider.tag == "Kill")
        {
            Kill(collision.gameObject);
        }

        if (collision.collider.tag == "Drawn" || collision.collider.tag == "FallingKill")
        {
            // A drawn line whose body isn't static is ignored. FallingKill objects always go on to
            // the impact test.
            if(collision.collider.tag != "FallingKill")
            {
                DrawnLine _line = collision.collider.GetComponent<DrawnLine>();

                if (_line)
                {
                    if (_line.rigidbody.bodyType != RigidbodyType2D.Static)
                    {
                        return;
                    }
                }
            }            

            for (int i = 0; i < collision.contacts.Length; i++)
            {
                // The y value is negated so that downward impacts are positive. Both the speed and
                // the impulse thresholds must be exceeded on the same contact.
                if (-collision.contacts[i].relativeVelocity.y > deathImpactSpeed && collision.contacts[i].normalImpulse > deathImpactImpulse)
                {
                    Kill(collision.gameObject);
                    return;
                }
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Kill")
        {
            Kill(collision.gameObject);
        }
    }

    /// <summary>
    /// Time of the last physics step with no steep contact, read by FixedUpdate for the cooldown.
    /// </summary>
    float lastNonSteepStep;

    public void Kill(GameObject _killer)
    {
        // Clearing LevelStarted below makes this guard allow only one death per level.
        if(!Game.LevelStarted)
        {
            return;
        }

        DrawingManager.Inst.FinishDrawing(false, true, true);
        PNL_HUD.Inst.ClearEraserFtue();
        Game.LevelStarted = false;
        Game.levelDeaths++;

        // The hint notification is shown only when the segment doesn't already show a tutorial
        // hint.
        if (Game.Inst.CurrentLevelSegment && Game.Inst.CurrentLevelSegment.showTutorialHint == false)
        {
            PNL_HUD.Inst.SetHintNotification(true);
        }
        
        // Blood is spawned before the recycle, while the player's position is still the death
        // spot.
        SpawnBloodDecals(_killer);

        DeathSceneObject ds = _killer?.GetComponent<DeathSceneObject>();

        // A DeathSceneObject on the killer takes over. Otherwise the default particle lasts 3
        // seconds, the player is recycled and cleared from Game, and the transition runs after
        // deathDelay.
        if (ds)
        {
            ds.TriggerDeathScene();
        }
        else
        {
            (Pooling.Spawn(deathPfx, null, transform.position, transform.rotation, null, Pooling.OverflowAction.GrowPool) as TimedDestroy).Destroy(3);

            AudioController.Play("UI_Goal_Fail");
            AudioController.Play("Player_Death");

            Pooling.Recycle(this);
            Game.PlayerInstance = null;

            Game.Inst.StartCoroutine(EdUtils.Delay(deathDelay,
                () => Game.Inst.SegmentTransition()));
        }
    }

    void SpawnBloodDecals(GameObject _killer)
    {
        // Opens this death's set. SpawnBlood always appends to the last set.
        splatSets.Add(new List<BloodSplat>());

        Vector2 pos = transform.position;

        //spawn splat predefined on killer
        if (_killer)
        {
            var predef = _killer.GetComponent<PredefinedSplat>();

            if (predef)
            {
                // The predefined offset is scaled by the killer's lossyScale, rotated and added to
                // its position, and the decal is parented to the killer.
                SpawnBlood(_killer.transform,
                    _killer.transform.position +
                    _killer.transform.rotation * Vector3.Scale(predef.splatPosns.GetRandom(),
                        _killer.transform.lossyScale));
            }
        }

        for (int i = 0; i < numSplatCasts; i++)
        {
            // Each ray points at a random angle within its own slice of the circle. With
            // numSplatCasts 8 and i = 2, the angle lies between 90° and 135° from up.
            RaycastHit2D hit = Physics2D.Raycast(pos, Quaternion.Euler(0, 0, 360 * (UnityEngine.Random.Range(i, i + 1f) / numSplatCasts)) * Vector2.up,
                splatCastDistance, splatCastLayers);

            if (hit.collider != null)
            {
                float length = (hit.point - (Vector2)transform.position).magnitude;

                // The decal lies on the ray at a random distance between splatDecalDistance and
                // the hit distance.
                Vector2 splatPos = (Vector2)transform.position +
                                    (hit.point - (Vector2)transform.position).normalized *
                                    UnityEngine.Random.Range(splatDecalDistance, length);

                SpawnBlood(hit.collider.transform, splatPos);
            }
        }
    }

    private void SpawnBlood(Transform _target, Vector2 position)
    {
        // Parents the decal to the hit object so that it moves with it, and gives it a random
        // spin.
        splatSets.Last().Add(Pooling.Spawn(splatDecals.GetRandom(),
             _target, position, Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 360f)), null, Pooling.OverflowAction.GrowPool) as BloodSplat);

        splatSets.Last().Last().Init(_target);
    }

    public void ClearExcessBlood()
    {
        // Removes the oldest sets first. With maxSplatSets 3 and 5 sets stored, the two oldest are
        // recycled.
        while(splatSets.Count > maxSplatSets)
        {
            for (int i = 0; i < splatSets[0].Count; i++)
            {
                Pooling.Recycle(splatSets[0][i]);
            }
            splatSets.RemoveAt(0);
        }
    }

    public static void ClearAllBlood()
    {
        // Same loop as ClearExcessBlood, but it empties every set. It is static, so it needs no
        // player instance.
        while (splatSets.Count > 0)
        {
            for (int i = 0; i < splatSets[0].Count; i++)
            {
                Pooling.Recycle(splatSets[0][i]);
            }
            splatSets.RemoveAt(0);
        }
    }
}
