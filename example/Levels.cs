/*
 * Builds the game's level content in code and arranges it into seasons. Seasons groups level
 * segments into sketchbooks, and each level method makes its prefab through Level. Level gives
 * every segment the same base: a spawn point, audio names, two floor pieces, a goal trigger, a
 * hint line and a scratch-ticket pickup. It then passes the segment and its transform to a content
 * callback for level-specific objects, and validates the finished hierarchy. Shared effects and
 * spawned prefabs come from the Prefabs instance given to the constructor, so that must be built
 * first.
 */
using System;
using Environment = DWTD4.Environment;
using System.Collections.Generic;
using DWTD4;
using UnityEngine;
using UnityEngine.Events;
using static Example.Build;

namespace Example
{
    /// <summary>The level prefabs: between them they hold every level object the game has.</summary>
    public class Levels
    {
        /// <summary>
        /// Source of the particle effect, boulder and death cutscene prefabs that level objects
        /// refer to.
        /// </summary>
        readonly Prefabs p;

        public Levels(Prefabs prefabs)
        {
            p = prefabs;
        }

        /// <summary>
        /// Season 1 has two sketchbooks: the first needs no stars and holds seven levels, and the
        /// second needs 15 stars. Season 2 has one sketchbook of two space levels and carries an
        /// iapId. Each call builds fresh prefabs, since every level method calls Host.Prefab.
        /// </summary>
        public List<SeasonDefinition> Seasons()
        {
            // The same three background colors are assigned to both seasons.
            var parkColors = new[] { new Color(0.9f, 0.95f, 1f), new Color(1f, 0.9f, 0.8f), new Color(0.1f, 0.1f, 0.2f) };
            var first = new SketchbookDefinition { starsRequired = 0 };
            first.levelSegments.AddRange(new[] {
                Basic("Level_Basic", Environment.Park),
                Obstacles(), Machines(), EraserTutorial(), Timed(),
                Basic("Level_Hill", Environment.Park), Basic("Level_Pond", Environment.Park) });
            var second = new SketchbookDefinition { starsRequired = 15 };
            second.levelSegments.AddRange(new[] { Basic("Level_Station", Environment.Train), Basic("Level_Bridge", Environment.Train) });
            var space = new SketchbookDefinition { starsRequired = 0 };
            space.levelSegments.AddRange(new[] { Basic("Level_Moon", Environment.Space), Basic("Level_Mars", Environment.Space) });

            var season1 = new SeasonDefinition { backgroundColorAssignments = parkColors };
            season1.sketchbookDefinitions.AddRange(new[] { first, second });
            var season2 = new SeasonDefinition { iapId = "season_2", backgroundColorAssignments = parkColors };
            season2.sketchbookDefinitions.Add(space);
            return new List<SeasonDefinition> { season1, season2 };
        }

        /// <summary>
        /// The content callback receives the segment and its root transform after the common
        /// objects exist. It may replace events, objectSpawns or onReset, as Obstacles, Machines
        /// and Timed do.
        /// </summary>
        LevelSegment Level(string name, Environment environment, float leadFor3Stars, Action<LevelSegment, Transform> content)
        {
            var g = Host.Prefab(name);
            var t = g.transform;
            var level = g.Add<LevelSegment>();
            level.environment = environment;
            level.leadFor3Stars = leadFor3Stars;
            // Every level spawns the player at (-6,-3), left of the goal at x 6.5.
            level.playerSpawnPos = new Vector3(-6, -3);
            // These start as empty arrays rather than null, so levels with no spawns or events
            // still hold valid arrays; content callbacks replace them whole.
            level.objectSpawns = new LevelSegment.SpawnSpec[0];
            level.events = new LevelSegment.EventSpec[0];
            level.audioMusic = "Music_Level_Lp";
            // The ambience name comes from the enum name: Environment.Park gives
            // "Park_Ambience_Lp".
            level.audioAmbience = environment + "_Ambience_Lp";

            // Both floors are 7 wide at y -4, so they span x -8 to -1 and 1 to 8, which leaves a
            // 2-unit gap around x 0 that the hint line and Obstacles' fragile floor cover.
            Go("FloorLeft", t, -4.5f, -4).Tagged("Untagged", "Wall").Box(7, 1);
            Go("FloorRight", t, 4.5f, -4).Tagged("Untagged", "Wall").Box(7, 1);
            // The goal is a 1 by 2 trigger spanning x 6 to 7 and y -4 to -2, over the right floor.
            var goal = Go("Goal", t, 6.5f, -3);
            goal.Box(1, 2, true);
            var goalArea = goal.Add<GoalArea>();
            goalArea.pfxPrefab = p.Pfx;
            goalArea.pfxTarget = goal.transform;

            // The hint line runs from x -1.5 to 1.5 at y -3.5, across the floor gap.
            level.hintParent = Go("--Hints--", t).transform;
            var hint = Go("HintLine", level.hintParent).Add<LineRenderer>();
            hint.positionCount = 2;
            hint.SetPosition(0, new Vector3(-1.5f, -3.5f));
            hint.SetPosition(1, new Vector3(1.5f, -3.5f));

            // Every level gets a 0.5 by 0.5 pickup trigger at (0,-2), above the gap.
            Go("ScratchTicket", t, 0, -2).Box(0.5f, 0.5f, true).gameObject.Add<ScratchiePickup>();
            content(level, t);
            // Validation runs after content, so level-specific scripts get OnValidate too.
            g.Validate();
            return level;
        }

        /// <summary>
        /// The layout used by seven levels across all three environments, with a lead of 4 for
        /// three stars. It adds a red 2 by 2 no-draw box at (0,2), an Anchor-tagged trigger at
        /// (-3,1), and Kill-tagged spikes at (3,-5), below the floor.
        /// </summary>
        LevelSegment Basic(string name, Environment environment) => Level(name, environment, 4, (level, t) => {
            var noDraw = Go("NoDraw", t, 0, 2);
            noDraw.Box(2, 2);
            // The one SpriteRenderer that Sprite adds is both the box's display and Undrawable's
            // sprite reference.
            noDraw.Add<Undrawable>().sprite = noDraw.Sprite(Color.red);
            Go("Anchor", t, -3, 1).Tagged("Anchor").Box(0.3f, 0.3f, true);
            Go("Spikes", t, 3, -5).Tagged("Kill").Box(2, 0.5f);
        });

        /// <summary>
        /// Gathers the physics obstacles in one park level, with a lead of 5 for three stars.
        /// </summary>
        LevelSegment Obstacles() => Level("Level_Obstacles", Environment.Park, 5, (level, t) => {
            var crate = Go("Crate", t, -2, -3);
            crate.Box(1, 1);
            var breakable = crate.Add<Breakable>();
            breakable.destructionPfx = p.Pfx;

            var bumper = Go("Bumper", t, 5, -3.4f);
            bumper.transform.rotation = Quaternion.Euler(0, 0, 30);
            bumper.Box(1, 0.2f);
            bumper.Add<Bumper>();

            // The fragile floor at (0,-4) is 2 wide, filling exactly the gap between the base
            // floors.
            var fragile = Go("FragileFloor", t, 0, -4);
            fragile.Box(2, 0.5f);
            var floor = fragile.Add<FragileFloor>();
            floor.spriteRenderer = fragile.Sprite();
            floor.triggerSprite = new Sprite { name = "Cracked" };
            floor.triggerPfx = floor.destructionPfx = p.Pfx;

            // The wind volume sits on Ignore Raycast while pushing only Default-layer objects,
            // with force 100.
            var wind = Go("Wind", t, 0, 1).Tagged("Untagged", "Ignore Raycast");
            wind.Box(4, 2, true);
            var windArea = wind.Add<WindArea>();
            windArea.affectedLayers = LayerMask.GetMask("Default");
            windArea.windForce = 100;

            // The rope's two ends are dynamic weights that RopeEnd builds, anchored at (-1,4) and
            // (1,4).
            var rope = Go("Rope", t).Add<Rope>();
            rope.startJoint = RopeEnd("RopeWeightA", t, -1, rope, new Vector2(-1, 4));
            rope.endJoint = RopeEnd("RopeWeightB", t, 1, rope, new Vector2(1, 4));
            rope.ropeWeight = 0.1f;

            // Body returns the Rigidbody2D, so chainStart is ChainStart's static body, while
            // chainEnd stays a GameObject and later gets the HingeJoint2D used as the end anchor.
            var chainStart = Go("ChainStart", t, -6, 3).Body();
            var chainEnd = Go("ChainEnd", t, -3, 3);
            chainEnd.Body();
            // The link prefab is half scale, with a dynamic body and a hinge that ChainLink keeps.
            var link = Host.Prefab("ChainLink");
            var chainLink = link.Add<ChainLink>();
            chainLink.sprite = link.Sprite();
            link.transform.localScale = new Vector3(0.5f, 0.5f, 1);
            link.Body(RigidbodyType2D.Dynamic);
            chainLink.hingeJoint = link.Add<HingeJoint2D>();
            var chain = Go("Chain", t).Add<ChainSpawner>();
            chain.linkPrefab = chainLink;
            chain.startAnchoredObject = chainStart;
            chain.endAnchoredObject = chainEnd.Add<HingeJoint2D>();
            // The path starts at the start body (-6,3), dips to (-4.5,2.5) and ends at the end
            // body (-3,3).
            chain.verts = new[] { new Vector2(-6, 3), new Vector2(-4.5f, 2.5f), new Vector2(-3, 3) };
            // A level event at delay 0 switches the chain on and onReset switches it off. This
            // replaces the empty events array set by Level.
            var chainOn = new UnityEvent();
            chainOn.AddPersistentListener(chain, "SetActive", true);
            level.events = new[] { new LevelSegment.EventSpec { delay = 0, unityEvent = chainOn } };
            level.onReset = new UnityEvent();
            level.onReset.AddPersistentListener(chain, "SetActive", false);

            var grabber = Go("Grabber", t, 3, 2);
            grabber.Box(1, 1, true);
            var grab = grabber.Add<Grabber>();
            grab.raycastLayers = LayerMask.GetMask("Player");
            // Both directions take 0.5 seconds and share one Linear curve instance.
            grab.downMovementTime = grab.upMovementTime = 0.5f;
            grab.downMovementCurve = grab.upMovementCurve = Linear;
        });

        /// <summary>
        /// Each weight starts at y 1 with the given x, with a dynamic body and a 0.5 box; its joint
        /// has distance 3.5 from connectedAnchor.
        /// </summary>
        DistanceJoint2D RopeEnd(string name, Transform parent, float x, Rope rope, Vector2 connectedAnchor)
        {
            var weight = Go(name, parent, x, 1);
            weight.Body(RigidbodyType2D.Dynamic);
            weight.Box(0.5f, 0.5f);
            var joint = weight.Add<DistanceJoint2D>();
            joint.connectedAnchor = connectedAnchor;
            joint.distance = 3.5f;
            return joint;
        }

        /// <summary>
        /// Gathers the timed and triggered machines in one train level, with a lead of 5 for three
        /// stars.
        /// </summary>
        LevelSegment Machines() => Level("Level_Machines", Environment.Train, 5, (level, t) => {
            // One Rocket prefab serves both cannons that CannonAt builds.
            var projectileGo = Host.Prefab("Rocket");
            var projectile = projectileGo.Add<Projectile>();
            projectileGo.Tagged("Untagged", "Ignore Raycast");
            projectile.rb = projectileGo.Body(RigidbodyType2D.Dynamic);
            projectile.collider = projectileGo.Add<CircleCollider2D>();
            projectile.detonatePfx = new[] { p.Pfx };
            projectile.explosionRadius = 3;
            projectile.explosionForce = 10;
            projectile.detonationCasts = 8;
            projectile.detonationForceLayers = LayerMask.GetMask("Default");
            projectile.autoDetonationLayers = LayerMask.GetMask("Wall");
            projectile.triggerRadius = 2;
            projectile.rotationSpeedMin = 0.5f;
            projectile.rotationSpeedMax = 5;
            projectile.bounceMode = Projectile.BounceMode.Forward;
            projectile.bounceMultiplier = 0.8f;

            // Both cannons share the rocket, force 10, a muzzle 0.5 above the base and a 1-second
            // detonation delay. Their animator sits on a plain child, since Anim's rect is false.
            Cannon CannonAt(string name, float x)
            {
                var g = Go(name, t, x, -3);
                var cannon = g.Add<Cannon>();
                cannon.projectilePrefab = projectile;
                cannon.projectileForce = 10;
                cannon.projectileSpawnLocator = Go("Muzzle", g.transform, 0, 0.5f).transform;
                cannon.anim = Anim(g.transform, "CannonAnim", false);
                cannon.detonationDelay = 1;
                return cannon;
            }
            var cannon1 = CannonAt("Cannon", -4);
            cannon1.initialFireDelay = 1;
            cannon1.loopInterval = 2;
            var cannon2 = CannonAt("EventCannon", 4);
            // The event cannon's Fire is called by a level event at 1.5 seconds, and a Boulder
            // spawns at (0,4) at 2 seconds.
            cannon2.fireUsingEventsInstead = true;
            var fireEvent = new UnityEvent();
            fireEvent.AddPersistentListener(cannon2, "Fire");
            level.events = new[] { new LevelSegment.EventSpec { delay = 1.5f, unityEvent = fireEvent } };
            level.objectSpawns = new[] { new LevelSegment.SpawnSpec { delay = 2, prefab = p.Boulder, position = new Vector3(0, 4) } };

            // When the explosive triggers, the barrel is hidden; onReset shows it again.
            var explosive = Go("Explosive", t, -4, -1).Add<ExplosiveTrigger>();
            var barrel = Go("Barrel", t, -4, -1.5f);
            explosive.onTrigger = new UnityEvent();
            explosive.onTrigger.AddPersistentListener(barrel, "SetActive", false);
            explosive.onReset = new UnityEvent();
            explosive.onReset.AddPersistentListener(barrel, "SetActive", true);

            var platform = Go("Platform", t, -1, -3);
            platform.Box(1.5f, 0.3f);
            var moving = platform.Add<MovingObject>();
            moving.interactionWithLine = MovingObject.InteractionWithLine.DontCross;
            moving.target = new Vector3(2, 0);
            moving.travelTime = 2;
            moving.travelCurve = Linear;

            // The gate neither loops nor starts on Awake; the PhysicsButton below holds it as
            // buttonMovement and needs an impact force of at least 1.
            var gate = Go("Gate", t, 2, -2);
            gate.Box(0.3f, 2);
            var gateMove = gate.Add<MovingObject>();
            gateMove.target = new Vector3(0, 3);
            gateMove.travelTime = 1;
            gateMove.travelCurve = Linear;
            gateMove.loop = false;
            gateMove.startOnAwake = false;
            var button = Go("Button", t, 1, -3.4f);
            button.Box(0.8f, 0.2f);
            var physicsButton = button.Add<PhysicsButton>();
            physicsButton.buttonMovement = gateMove;
            physicsButton.minImpactForce = 1;

            // The trap door has a static body on its own TrapDoor layer. The trigger to its left
            // calls Open, and reset reactivates the door and sets isKinematic through its setter
            // name, set_isKinematic.
            var trapDoor = Go("TrapDoor", t, 5, -3.6f).Tagged("Untagged", "TrapDoor");
            trapDoor.Box(1, 0.2f);
            trapDoor.Body();
            var door = trapDoor.Add<TrapDoor>();
            var trigger = Go("TrapTrigger", t, 4, -3);
            trigger.Box(0.5f, 2, true);
            var area = trigger.Add<TriggerArea>();
            area.onTrigger = new UnityEvent();
            area.onTrigger.AddPersistentListener(door, "Open");
            area.onReset = new UnityEvent();
            area.onReset.AddPersistentListener(trapDoor, "SetActive", true);
            area.onReset.AddPersistentListener(trapDoor.GetComponent<Rigidbody2D>(), "set_isKinematic", true);

            // The Kill-tagged saw at (0,0) carries the death cutscene prefab and two fixed splat
            // offsets.
            var saw = Go("Saw", t, 0, 0).Tagged("Kill");
            saw.Add<CircleCollider2D>();
            saw.Sprite();
            saw.Add<StencilReferenceOverride>();
            saw.Add<DeathSceneObject>().deathCutscenePrefab = p.Cutscene;
            saw.Add<PredefinedSplat>().splatPosns = new[] { new Vector3(0.3f, 0), new Vector3(-0.3f, 0.2f) };
        });

        /// <summary>
        /// Shows the tutorial hint and places eraser start and end triggers at x -3 and 3, with the
        /// hint running from (-2,-2) to (2,-2).
        /// </summary>
        LevelSegment EraserTutorial() => Level("Level_Eraser", Environment.Park, 4, (level, t) => {
            level.showTutorialHint = true;
            var ftue = Go("EraserFtue", t, -3, -3);
            ftue.Box(0.5f, 2, true);
            var eraser = ftue.Add<EraserFtue>();
            eraser.hintOrigin = new Vector2(-2, -2);
            eraser.hintTarget = new Vector2(2, -2);
            Go("EraserFtueEnd", t, 3, -3).Box(0.5f, 2, true).gameObject.Add<EraserFtueEnd>();
        });

        /// <summary>
        /// Sets a 3-second completion time with noDeathCountdown, and reset hides a Sign created at
        /// (0,3).
        /// </summary>
        LevelSegment Timed() => Level("Level_Timed", Environment.Space, 4, (level, t) => {
            level.completionTime = 3;
            level.onReset = new UnityEvent();
            level.onReset.AddPersistentListener(Go("Sign", t, 0, 3), "SetActive", false);
            level.noDeathCountdown = true;
        });
    }
}
