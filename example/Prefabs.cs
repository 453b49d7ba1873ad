/*
 * Builds, in the constructor, the shared prefabs that the levels and scene refer to, with Blank or
 * plain colors as art. Each helper makes one prefab through Host.Prefab, attaches components, and
 * returns the main script for a public field to keep. The order of construction matters. Pfx comes
 * first because PlayerPrefab and Levels use it, and FancyLine comes before Pencils because the red
 * pencil draws with it.
 */
using System.Collections.Generic;
using DWTD4;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    /// <summary>The prefab assets the scene refers to, with blank placeholder art.</summary>
    public class Prefabs
    {
        /// <summary>
        /// Line is the plain drawn line; FancyLine adds a gradient, sparks and decals.
        /// </summary>
        public DrawnLine Line, FancyLine;
        public DrawnBall Ball;
        public Pencil[] Pencils;
        public Player Player;
        public CharacterArt[] Arts;
        public TimedDestroy Pfx;
        public GameObject FlyoutPrefab;
        public ScratchieDefinition Card;
        public UI_LevelButton LevelButton;
        public DeathCutscene Cutscene;
        public GameObject Boulder;

        public Prefabs()
        {
            Pfx = Effect<TimedDestroy>("Pfx");
            FlyoutPrefab = Host.Prefab("ScratchieFlyout");
            FlyoutPrefab.Add<PooledObject>();

            Line = LinePrefab("Line", false);
            FancyLine = LinePrefab("FancyLine", true);

            // The ball is tagged Drawn on the Drawing layer, and its renderer, dynamic body and
            // circle collider are handed to DrawnBall.
            var ball = Host.Prefab("Ball").Tagged("Drawn", "Drawing");
            Ball = ball.Add<DrawnBall>();
            Ball.renderer = ball.Sprite();
            Ball.rigidbody = ball.Body(RigidbodyType2D.Dynamic);
            Ball.collider = ball.Add<CircleCollider2D>();

            // Five pencils, two of them common. setup sets how each is obtained: Grey starts
            // unlocked, Blue is free, Red costs 100 coins and draws FancyLine, Gold costs 2 ads,
            // and Rainbow costs 1000 coins and allows purchase.
            Pencils = new[]
            {
                PencilPrefab(LocIDs.Grey_Pencil, Rarity.Common, null, p => p.initiallyUnlocked = true),
                PencilPrefab(LocIDs.Blue_Pencil, Rarity.Common, null, p => p.free = true),
                PencilPrefab(LocIDs.Red_Pencil, Rarity.Rare, FancyLine, p => p.coinCost = 100),
                PencilPrefab(LocIDs.Gold_Pencil, Rarity.Epic, null, p => p.adCost = 2),
                PencilPrefab(LocIDs.Rainbow_Pencil, Rarity.Legendary, null, p => { p.coinCost = 1000; p.canIap = true; }),
            };

            // Three character arts, with end-of-round backgrounds of green, blue and black.
            Arts = new[] { ArtPrefab("ParkArt", Color.green), ArtPrefab("TrainArt", Color.blue), ArtPrefab("SpaceArt", Color.black) };
            Player = PlayerPrefab();

            var cutscene = Host.Prefab("DeathCutscene");
            Cutscene = cutscene.Add<DeathCutscene>();
            Cutscene.animName = "SawDeath";
            Cutscene.animator = cutscene.Add<Animator>();
            // A 1.5-second clip length is recorded under the same name as animName.
            Cutscene.animator.clipLengths["SawDeath"] = 1.5f;

            // The boulder is tagged FallingKill, pooled and dynamic with mass 5; Machines spawns
            // it.
            Boulder = Host.Prefab("Boulder").Tagged("FallingKill");
            Boulder.Add<PooledObject>();
            Boulder.Body(RigidbodyType2D.Dynamic, 5);
            Boulder.Add<CircleCollider2D>();

            Card = CardPrefab();

            // The level button's number, three star labels and lock label are UI children, and its
            // click calls BtnPlay on the UI_LevelButton.
            var button = Host.Prefab("LevelButton", typeof(RectTransform));
            LevelButton = button.Add<UI_LevelButton>();
            LevelButton.numberText = Label(button.transform, "Number");
            LevelButton.stars = new[] { Label(button.transform, "Star1", "*").gameObject, Label(button.transform, "Star2", "*").gameObject, Label(button.transform, "Star3", "*").gameObject };
            LevelButton.lockIcon = Label(button.transform, "Lock", "locked").gameObject;
            button.Add<Button>().onClick.AddPersistentListener(LevelButton, "BtnPlay");
        }

        /// <summary>
        /// A plain line returns early with one LineRenderer, a polygon collider, a kinematic body
        /// and no particle systems. A fancy one also gets width 0.15, a red-to-yellow gradient,
        /// sparks emitting 50 per second, start, end and ping-pong decals, and a decal at interval
        /// 8.
        /// </summary>
        DrawnLine LinePrefab(string name, bool fancy)
        {
            var g = Host.Prefab(name).Tagged("Drawn");
            var line = g.Add<DrawnLine>();
            line.lineRenderers = new[] { g.Add<LineRenderer>() };
            line.polygonCollider = g.Add<PolygonCollider2D>();
            line.rigidbody = g.Body(RigidbodyType2D.Kinematic);
            line.particleSystems = new ParticleSystem[0];
            if (!fancy) return line;

            line.lineRenderers[0].startWidth = line.lineRenderers[0].endWidth = 0.15f;
            line.lineRenderers[0].colorGradient = Gradient(Color.red, Color.yellow);
            // Two positions, the second at (5,0), give the prefab a 5-unit default segment.
            line.lineRenderers[0].positionCount = 2;
            line.lineRenderers[0].SetPosition(1, new Vector3(5, 0));
            var particles = Go("Sparks", g.transform).Add<ParticleSystem>();
            var emission = particles.emission;
            emission.rateOverTime = new ParticleSystem.MinMaxCurve(50);
            line.particleSystems = new[] { particles };
            line.startDecalPrefab = EffectPrefab<LineEffect>("StartDecal");
            line.endDecalPrefab = EffectPrefab<LineEffect>("EndDecal");
            line.pingPongDecalPrefab = EffectPrefab<LineEffect>("PingPongDecal");
            line.pingPongDecalSpeed = 1;
            var decal = EffectPrefab<LineDecal>("Decal");
            decal.spriteRenderer = decal.GetComponent<SpriteRenderer>();
            decal.randomColorGradient = Gradient(Color.red, Color.magenta);
            decal.randomRotationTransforms = new[] { decal.transform };
            line.decalPrefab = decal;
            line.decalInterval = 8;
            return line;
        }

        /// <summary>
        /// The SpriteRenderer is added before the effect, which lets callers such as the Decal
        /// setup fetch it with GetComponent; Validate runs once the effect exists.
        /// </summary>
        static T EffectPrefab<T>(string name) where T : LineEffect
        {
            var g = Host.Prefab(name);
            g.Sprite();
            var effect = g.Add<T>();
            g.Validate();
            return effect;
        }

        /// <summary>
        /// The prefab is named after the id, for example "Grey_Pencil". setup runs after the shared
        /// defaults, so it can override any of them, and Validate runs after setup.
        /// </summary>
        Pencil PencilPrefab(LocIDs id, Rarity rarity, DrawnLine line, System.Action<Pencil> setup)
        {
            var g = Host.Prefab(id.ToString());
            Go("Art", g.transform).Sprite();
            var pencil = g.Add<Pencil>();
            pencil.nameId = id;
            pencil.rarity = rarity;
            pencil.linePrefab = line;
            pencil.menuSprite = Blank;
            pencil.animationAngleMin = -10;
            pencil.animationAngleMax = 10;
            pencil.animationLength = 1;
            pencil.rotationCurve = Linear;
            pencil.fadeTime = 0.2f;
            pencil.gradient = Gradient(new Color(0.5f, 0.5f, 0.5f), Color.black);
            setup(pencil);
            g.Validate();
            return pencil;
        }

        /// <summary>
        /// All three sprite slots share Blank, and winAnim is a separate pooled particle prefab
        /// named after the art, for example "ParkArtWin".
        /// </summary>
        CharacterArt ArtPrefab(string name, Color color)
        {
            var g = Host.Prefab(name);
            var art = g.Add<CharacterArt>();
            g.Add<Animator>();
            g.Add<MeshRenderer>();
            g.Add<Spine.Unity.SkeletonRenderer>();
            art.sprite = art.eorSprite = art.eorScratchieSprite = Blank;
            art.eorBgColor = color;
            art.eorTitleColor = Color.white;
            art.eorJackpotColor = Color.yellow;
            art.winAnim = Effect<PooledObject>(name + "Win");
            return art;
        }

        Player PlayerPrefab()
        {
            // The prefab uses "Player" as both tag and layer, with a dynamic body, a 0.5 by 1 box,
            // and Pfx's object as its death effect.
            var g = Host.Prefab("Player").Tagged("Player", "Player");
            var player = g.Add<Player>();
            player.rb = g.Body(RigidbodyType2D.Dynamic);
            player.collider = g.Box(0.5f, 1);
            player.artContainer = Go("ArtContainer", g.transform).transform;
            player.speed = 2;
            player.maxIncline = 50;
            player.blockedDeathDelay = 3;
            player.deathImpactSpeed = 6;
            player.deathImpactImpulse = 2;
            player.minMovementSpeed = 0.1f;
            player.maxBlockageTime = 1;
            player.deathPfx = Pfx.gameObject;
            player.splatDecals = new[] { SplatPrefab("Splat1"), SplatPrefab("Splat2") };
            player.splatCastDistance = 3;
            player.splatDecalDistance = 0.2f;
            player.numSplatCasts = 8;
            player.maxSplatSets = 2;
            // Splat casts hit the Default and Wall layers.
            player.splatCastLayers = LayerMask.GetMask("Default", "Wall");
            player.hintPromptDeaths = 3;
            return player;
        }

        static GameObject SplatPrefab(string name)
        {
            var g = Host.Prefab(name);
            var splat = g.Add<BloodSplat>();
            splat.spriteRenderer = g.Sprite(Color.red);
            splat.minScale = 0.2f;
            splat.maxScale = 0.5f;
            splat.minSplatTime = 0.1f;
            splat.maxSplatTime = 0.3f;
            return g;
        }

        /// <summary>
        /// ScratchItem is the template that every spot spawner shares, and its button calls
        /// BtnScratch. The card has two layouts: Layout0 with 3 spots and Layout1 with 4 (3 + l).
        /// Every spot draws from the same four symbol sprites.
        /// </summary>
        ScratchieDefinition CardPrefab()
        {
            var item = Host.Prefab("ScratchItem", typeof(RectTransform));
            var scratchObject = item.Add<ScratchieObject>();
            scratchObject.image = item.Add<Image>();
            item.Add<Button>().onClick.AddPersistentListener(scratchObject, "BtnScratch");

            var g = Host.Prefab("ScratchCard", typeof(RectTransform));
            var card = g.Add<ScratchieDefinition>();
            card.scratchImage = Ui("Cover", g.transform).Add<Image>();
            var symbols = new[] { new Sprite { name = "Cherry" }, new Sprite { name = "Bell" }, new Sprite { name = "Star" }, new Sprite { name = "Seven" } };
            card.layouts = new GameObject[2];
            for (int l = 0; l < 2; l++)
            {
                card.layouts[l] = Ui("Layout" + l, g.transform);
                for (int s = 0; s < 3 + l; s++)
                {
                    var spawner = Ui("Spot" + s, card.layouts[l].transform).Add<ScratchieObjectSpawner>();
                    spawner.sprites = symbols;
                    spawner.objectPrefab = scratchObject;
                }
            }
            return card;
        }
    }

}
