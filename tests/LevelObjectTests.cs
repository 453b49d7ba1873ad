/*
 * Checks the level objects of levels 2 to 5, each test driving one object through World and the
 * Example.Driver commands. These include breakables, bumpers, cannons and their projectiles, the
 * chain, the fragile floor, the grabber, a moving platform, a button and gate, the trap door,
 * wind, the rope and the undrawable flash. LevelEventTests, further on, covers objects fired by
 * triggers and timers, the eraser tutorial, the growth of blood splats, and how the player's art
 * follows the level. Many tests draw a short stroke first, since the level only starts after
 * drawing.
 */
using System.Linq;
using DWTD4;
using UnityEngine;
using Xunit;
using static Example.Driver;

namespace Tests
{
    public class LevelObjectTests
    {
        /// <summary>
        /// Finds a scene object by name with Example.Driver.Find and returns one component of it;
        /// the null checks use Host.Find instead.
        /// </summary>
        static T Get<T>(string name) where T : Component => Find(name).GetComponent<T>();

        [Fact]
        public void BreakableBreaksOnATaggedHardImpactAndComesBack()
        {
            var game = World.PlayLevel(2);
            // Neither the player's hit of 5 nor the grabber's hit of 0.05 breaks the crate. Once
            // the level has started, a grabber hit of 0.5 does, and leaves an effect at the
            // crate's place (-2, -3). The player's death and 1.5 s restart bring the crate back.
            game.Do("hit Crate Player 1 5", "hit Crate Grabber 1 0.05");
            Assert.True(Find("Crate"));
            game.Do("draw -7 -3 -6.5 -3", "frames 4", "hit Crate Grabber 1 0.5");
            Assert.Null(Host.Find("Crate"));
            Assert.Contains(Object.FindObjectsOfType<TimedDestroy>(), effect => effect.transform.position == new Vector3(-2, -3));
            game.Do("hit Player Grabber", "wait 1.5");
            Assert.True(Find("Crate"));
        }

        [Fact]
        public void BumperBouncesScaledAndTurnsThePlayer()
        {
            var game = World.PlayLevel(2);
            var player = Game.PlayerInstance;
            // A bumper hit of 2 sets the player's upward speed to 1.5 and turns it to move and
            // face left.
            game.Do("draw -7 -3 -6.5 -3", "frames 4", "hit Bumper Player 2");
            Assert.Equal(1.5f, player.rb.velocity.y, 2);
            Assert.True(player.rb.velocity.x < 0);
            Assert.Contains("Player (-6.00, -3.00, 0.00) facing=left", game.Do("look"));
        }

        [Fact]
        public void CannonFiresOnDelayAndLoopsDetonationsKillAndTrigger()
        {
            var game = World.PlayLevel(3);
            // The player is moved to (-8, 3), out of the rocket's path. The cannon plays Fire by
            // 0.8 s, the rocket flies up at 10 by 1.2 s, and the barrel is gone by 2.2 s while the
            // level runs on. The boulder placed beside the player then kills it and rolls right.
            game.Do("move Player -8 3", "draw -2 -3.5 2 -3.5", "wait 0.8");
            Assert.Equal("Fire", Find("CannonAnim").GetComponent<Animator>().CurrentState);
            game.Do("wait 0.4");
            Assert.Equal(10, Get<Projectile>("Rocket").rb.velocity.y, 1);
            Assert.True(Find("Barrel"));
            game.Do("wait 1");
            Assert.Null(Host.Find("Barrel"));
            Assert.True(Game.LevelStarted);
            game.Do("move Boulder -3.5 -2", "move Player -5 -3", "wait 2");
            Assert.False(Game.LevelStarted);
            Assert.True(Get<Rigidbody2D>("Boulder").velocity.x > 0);

            // Retried with a rocket in flight, the cannon detonates its next one though another cannon took the old one.
            game = World.PlayLevel(3);
            // Retry is clicked at 1.2 s, when a rocket is in flight. After the restart, the event
            // cannon's shot still detonates and removes the barrel within 2.2 s.
            game.Do("move Player -8 3", "draw -2 -3.5 2 -3.5", "wait 1.2", "click Retry", "wait 1.5", "move Player -8 3", "draw -2 -3.5 2 -3.5", "frames 4");
            Get<Cannon>("EventCannon").Fire();
            game.Do("wait 2.2");
            Assert.Null(Host.Find("Barrel"));
        }

        [Fact]
        public void ProjectileBouncesByItsModeAndDetonatesOnWalls()
        {
            var game = World.PlayLevel(3);
            game.Do("move Player -8 3", "draw -2 -3.5 2 -3.5", "wait 1.2");
            var rocket = Get<Projectile>("Rocket");
            // In the default mode, a hit of 4 from the platform sends the rocket straight up at
            // 3.2. In UpNormal mode the same hit gives -3.2.
            game.Do("hit Platform Rocket 4");
            Assert.Equal(new Vector2(0, 3.2f), rocket.rb.velocity);
            rocket.bounceMode = Projectile.BounceMode.UpNormal;
            game.Do("hit Platform Rocket 4");
            Assert.Equal(-3.2f, rocket.rb.velocity.y, 2);
            // Hitting a wall detonates the rocket and releases it.
            game.Do("hit Rocket FloorLeft");
            Assert.False(rocket.InUse);
        }

        [Fact]
        public void ChainLinksLieAlongTheVerticesHingedInAChain()
        {
            var game = World.PlayLevel(2);
            var links = Object.FindObjectsOfType<ChainLink>();
            // The chain is built of six links: the first is hinged to ChainStart, each later one
            // to the link before it, and ChainEnd to the last.
            Assert.Equal(6, links.Length);
            Assert.Equal(Get<Rigidbody2D>("ChainStart"), links[0].hingeJoint.connectedBody);
            for (int i = 1; i < links.Length; i++)
            {
                Assert.Equal(links[i - 1].GetComponent<Rigidbody2D>(), links[i].hingeJoint.connectedBody);
                // Links are half a unit long, the one bent round the corner too, so each ends where the next begins.
                var end = links[i - 1].transform.position + links[i - 1].transform.right * 0.25f;
                Assert.Equal(0, (end - (links[i].transform.position - links[i].transform.right * 0.25f)).magnitude, 2);
            }
            Assert.Equal(links.Last().GetComponent<Rigidbody2D>(), Get<HingeJoint2D>("ChainEnd").connectedBody);
            // The links stay unsimulated until the stroke starts the level.
            Assert.All(links, l => Assert.False(l.GetComponent<Rigidbody2D>().simulated));
            game.Do("draw -7 -3 -6.5 -3", "frames 4");
            Assert.All(links, l => Assert.True(l.GetComponent<Rigidbody2D>().simulated));
        }

        [Fact]
        public void FragileFloorCracksThenBreaks()
        {
            var game = World.PlayLevel(2);
            // The first hit cracks the floor, a second at once leaves it standing, and a hit after
            // 0.2 s breaks it.
            game.Do("hit FragileFloor Player");
            Assert.Equal("Cracked", Get<SpriteRenderer>("FragileFloor").sprite.name);
            game.Do("hit FragileFloor Player");
            Assert.True(Find("FragileFloor"));
            game.Do("wait 0.2", "hit FragileFloor Player");
            Assert.Null(Host.Find("FragileFloor"));
        }

        [Fact]
        public void GrabberDescendsOnATargetGrabsItAndRises()
        {
            var game = World.PlayLevel(2);
            // With the player at (3, -3), the grabber has come down between y -3 and 1.9 within
            // 0.3 s.
            game.Do("move Player 3 -3", "wait 0.3");
            Assert.InRange(Find("Grabber").transform.position.y, -3f, 1.9f);
            game.Do("enter Grabber Player", "wait 0.4");
            // The grabbed player is parented to the grabber and made kinematic, and the grabber
            // loses its tag. After 0.6 s it is back at y 2.
            Assert.Equal(Find("Grabber").transform, Game.PlayerInstance.transform.parent);
            Assert.True(Game.PlayerInstance.rb.isKinematic);
            Assert.Equal("Untagged", Find("Grabber").tag);
            game.Do("wait 0.6");
            Assert.Equal(2, Find("Grabber").transform.position.y, 2);
        }

        [Fact]
        public void MovingObjectWaitsForALineInItsWayAndLoops()
        {
            var game = World.PlayLevel(3);
            var platform = Find("Platform").transform;
            // The vertical line is drawn half a unit ahead of the platform's x, so it stands in
            // the platform's way.
            string lineX = (platform.position.x + 0.5f).ToString(System.Globalization.CultureInfo.InvariantCulture);
            game.Do("move Player -8 3", $"draw {lineX} -2.5 {lineX} -3.5", "frames 2");
            float held = platform.position.x;
            game.Do("wait 0.5");
            Assert.Equal(held, platform.position.x, 3);
            // Once the line is erased, the platform moves on. After 1.2 s more it has come back
            // past where it waited.
            game.Do("click Erase", $"press {lineX} -3", $"release {lineX} -3", "wait 0.3");
            Assert.True(platform.position.x > held);
            game.Do("wait 1.2");
            Assert.True(platform.position.x < held);
        }

        [Fact]
        public void ButtonMovesTheGateAndReleasesWhenNothingPresses()
        {
            var game = World.PlayLevel(3);
            var gate = Find("Gate").transform;
            // A button hit of 0.5 leaves the gate at -2. A hit of 2 raises it to 1 within 1.1 s,
            // and leaving lowers it again within 1.7 s.
            game.Do("hit Button Player 1 0.5");
            Assert.Equal(-2, gate.position.y, 2);
            game.Do("hit Button Player 1 2", "wait 1.1");
            Assert.Equal(1, gate.position.y, 2);
            game.Do("leave Button Player", "wait 1.7");
            Assert.Equal(-2, gate.position.y, 2);
            // A line can also press the button. Erasing the line releases it, and the gate is back
            // at -2 after 1.1 s.
            game.Do("move Player -8 3", "draw 0.6 -3.3 1.4 -3.3", "hit Button Line 1 2", "wait 1.6", "click Erase", "press 1 -3.3", "release 1 -3.3", "wait 1.1");
            Assert.Equal(-2, gate.position.y, 1);
            // Pressed again on its way back down, the gate goes up and stays there.
            game.Do("click Draw", "hit Button Player 1 2", "wait 1.1", "leave Button Player", "wait 0.8", "hit Button Player 1 2", "wait 1.5");
            Assert.Equal(1, gate.position.y, 2);
        }

        [Fact]
        public void TrapDoorOpensOnThePlayerAndTriggersResetWithTheLevel()
        {
            var game = World.PlayLevel(3);
            // The saw entering the trigger leaves the door shut; the player makes it Dynamic, and
            // a retry makes it Kinematic again.
            game.Do("enter TrapTrigger Saw");
            Assert.NotEqual(RigidbodyType2D.Dynamic, Get<Rigidbody2D>("TrapDoor").bodyType);
            game.Do("enter TrapTrigger Player");
            Assert.Equal(RigidbodyType2D.Dynamic, Get<Rigidbody2D>("TrapDoor").bodyType);
            game.Do("draw -2 -3.5 2 -3.5", "frames 4", "click Retry", "wait 1.5");
            Assert.Equal(RigidbodyType2D.Kinematic, Get<Rigidbody2D>("TrapDoor").bodyType);
        }

        [Fact]
        public void WindPushesBodiesInside()
        {
            var game = World.PlayLevel(2);
            // Wind pushes RopeWeightA right, while the crate is not moved, or is counted as 0 if
            // it is gone.
            game.Do("draw -7 -3 -6.5 -3", "frames 4", "enter Wind RopeWeightA", "frames 3");
            Assert.True(Get<Rigidbody2D>("RopeWeightA").velocity.x > 0);
            Assert.Equal(0, Get<Rigidbody2D>("Crate")?.velocity.x ?? 0);
        }

        [Fact]
        public void RopeDrawsItsCatenaryAndBalancesLengthsWhileSimulating()
        {
            var game = World.PlayLevel(2);
            var rope = Get<Rope>("Rope");
            var start = Get<DistanceJoint2D>("RopeWeightA");
            var end = Get<DistanceJoint2D>("RopeWeightB");
            var curve = Find("RopeWeightA").GetComponent<LineRenderer>();
            // The rope's curve has 10 points, and the middle one sags below the straight line
            // between the ends.
            Assert.Equal(10, curve.positionCount);
            Assert.Contains("RopeWeightA (-1.00, 1.00, 0.00) body=Static velocity=(0.00, 0.00) line=(-1.00, 1.00, -1.00)..(-1.00, 4.00, -1.00)", game.Do("look"));
            Assert.True(curve.GetPosition(5).y < Vector3.Lerp(curve.GetPosition(0), curve.GetPosition(9), 5 / 9f).y);
            // Before the level starts, a pull on the start joint leaves its length at 3.5.
            start.reactionForce = new Vector2(0, 5);
            game.Do("frames 2");
            Assert.Equal(3.5f, start.distance, 3);
            // Once the level is running, the same pull lengthens the start side, and the end side
            // shortens so the two still sum to 7.
            game.Do("draw -7 -3 -6.5 -3", "frames 4");
            start.reactionForce = new Vector2(0, 5);
            game.Do("frames 2");
            Assert.True(start.distance > 3.5f);
            Assert.Equal(7, start.distance + end.distance, 3);
            // With a minimum of 3 and a strong pull on the end side, the start length stops at 3.
            rope.startMinDist = 3;
            start.reactionForce = Vector2.zero;
            end.reactionForce = new Vector2(0, 1000);
            game.Do("move RopeWeightA -1 2", "frames 1");
            Assert.Equal(3, start.distance, 3);
            // Moved up one unit, the rope's anchors are four units above the weight, past its minimum.
            game.Do("move Rope 0 1", "move RopeWeightA -1 1", "frames 1");
            Assert.Equal(4, start.distance, 3);
        }

        [Fact]
        public void UndrawableFlashesWhenTheLevelOpens()
        {
            var game = World.Start();
            // The NoDraw sprite flashes above 0.2 alpha about 0.6 s after the level opens and
            // settles at 0.2 by 1.6 s.
            game.Do("click TapToPlay", "wait 0.3");
            var sprite = Get<SpriteRenderer>("NoDraw");
            game.Do("wait 0.3");
            Assert.True(sprite.color.a > 0.2f);
            game.Do("wait 1");
            Assert.Equal(0.2f, sprite.color.a, 3);
        }
    }
}

namespace Tests
{
    /// <summary>
    /// Checks level events: triggers and timers that fire objects, the eraser tutorial, splat
    /// growth, and art changes by level.
    /// </summary>
    public class LevelEventTests
    {
        [Fact]
        public void ExplosiveTriggerFiresAndResetsWithTheLevel()
        {
            var game = World.PlayLevel(3);
            // The rocket hitting the wall sets off the explosive trigger, which removes the
            // barrel; a retry brings it back.
            game.Do("move Player -8 3", "draw -7 -3 -6.5 -3", "wait 1.1", "hit Rocket FloorLeft");
            Assert.Null(Host.Find("Barrel"));
            game.Do("draw -2 -3.5 2 -3.5", "frames 4", "click Retry", "wait 1.5");
            Assert.True(Find("Barrel"));
        }

        [Fact]
        public void EraserTutorialStopsTimeUntilTheEraserThenShowsTheStrokeUntilItsEnd()
        {
            var game = World.PlayLevel(4);
            // Level 4 has its hint on.
            Assert.True(Game.Inst.CurrentLevelSegment.HintEnabled);
            // Reaching the tutorial trigger stops time at scale 0 and shows the fader, with the
            // tutorial eraser hidden. Clicking Erase restores the scale to 1, hides the fader, and
            // shows the eraser moving along the stroke between x -2 and 2 until the end trigger
            // hides it.
            game.Do("draw -2 -3.5 2 -3.5", "frames 4", "enter EraserFtue Player");
            Assert.Equal(0, Time.timeScale);
            Assert.True(Fader.Inst.gameObject.activeSelf);
            var eraser = DrawingManager.Inst.ftueEraserInstance;
            Assert.False(eraser.activeSelf);
            game.Do("click Erase", "frames 2");
            Assert.Equal(1, Time.timeScale);
            Assert.False(Fader.Inst.gameObject.activeSelf);
            Assert.True(eraser.activeSelf);
            float x = eraser.transform.position.x;
            game.Do("wait 0.3");
            Assert.NotEqual(x, eraser.transform.position.x);
            Assert.InRange(eraser.transform.position.x, -2, 2);
            game.Do("enter EraserFtueEnd Player");
            Assert.False(eraser.activeSelf);
        }

        [Fact]
        public void TimersSpawnFireAnimateAheadAndResetAfterAPhysicsStep()
        {
            var game = World.PlayLevel(3);
            // By this point the event cannon is in Fire with one projectile out. A second
            // projectile comes 0.4 s later, and the boulder, absent at first, appears at (0, 4)
            // after 0.5 s more.
            game.Do("move Player -8 3", "draw -2 -3.5 2 -3.5", "frames 3", "wait 1.2");
            Assert.Equal("Fire", Find("EventCannon").GetComponentInChildren<Animator>().CurrentState);
            Assert.Single(Object.FindObjectsOfType<Projectile>());
            game.Do("wait 0.4");
            Assert.Equal(2, Object.FindObjectsOfType<Projectile>().Length);
            Assert.Null(Host.Find("Boulder"));
            game.Do("wait 0.5");
            Assert.Equal(new Vector3(0, 4), Find("Boulder").transform.position);

            // Level 5 has no Sign at first, and its end-of-round screen comes between 2.8 and 3.1
            // s after the stroke starts it.
            game = World.PlayLevel(5);
            Assert.Null(Host.Find("Sign"));
            game.Do("draw -2 -3.5 2 -3.5", "frames 4", "wait 2.8");
            Assert.DoesNotContain("screens: EOR", game.Report());
            Assert.Contains("screens: EOR", game.Do("wait 0.3"));
        }

        [Fact]
        public void SplatsGrowOnTheirTargetAndArtFollowsTheEnvironment()
        {
            var game = World.PlayLevel(3);
            Assert.StartsWith("TrainArt", Game.PlayerInstance.CurrentArt.name);
            // The art's layer is set to 5 before the retry. By 1.6 s after the retry it is back to
            // 0.
            Game.PlayerInstance.CurrentArt.gameObject.layer = 5;
            game.Do("draw -2 -3.5 2 -3.5", "frames 4", "click Retry");
            // The splat grows after the retry and is between 0.2 and 0.5 in world scale by 0.4 s.
            var splat = Object.FindObjectsOfType<BloodSplat>()[0];
            float start = splat.transform.lossyScale.x;
            game.Do("wait 0.4");
            Assert.True(start < splat.transform.lossyScale.x);
            Assert.InRange(splat.transform.lossyScale.x, 0.2f, 0.5f);
            game.Do("wait 1.2");
            Assert.Equal(0, Game.PlayerInstance.CurrentArt.gameObject.layer);
            // Level 5 gives the player the space art.
            game.Do("click Restart", "click LevelButton 5", "wait 1");
            Assert.StartsWith("SpaceArt", Game.PlayerInstance.CurrentArt.name);
        }
    }
}
