/*
 * Drives the player into killers and checks what a death does. Spikes restart the segment with
 * blood splats, an interstitial ad and the hint notification. Anchored lines kill only on a hard
 * landing, and blood sets are recycled past a limit. A blocked player counts down, and a killer
 * with a death scene plays it before the HUD returns.
 */
using System.Linq;
using DWTD4;
using ElvoTro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DeathTests
    {
        [Fact]
        public void KillTagRestartsTheSegmentWithBloodAnAdAndTheHintNotification()
        {
            var game = World.InLevel();
            game.Do("draw -2 -3.5 2 -3.5", "frames 4");
            int ads = 0;
            // Counts interstitial ads through the SDK event, so the test can expect exactly one
            // after the restart.
            APSDK.interstitialADPresent += _ => ads++;
            var report = game.Do("hit Player Spikes");
            Assert.Null(Game.PlayerInstance);
            Assert.Contains("Hint:Notification", report);
            Assert.NotEmpty(Object.FindObjectsOfType<BloodSplat>());
            report = game.Do("wait 1.5");
            // After 1.5 s the segment has restarted and the player stands at the start point (-6,
            // -3).
            Assert.Contains("player=(-6.00, -3.00", report);
            Assert.Equal(1, ads);
            // The 4-unit stroke from -2 to 2 spent lead; the restart brings it back to the full
            // 12.
            Assert.Equal(12, Game.LeadLeft, 2);
            World.NoErrors();
        }

        [Fact]
        public void NewArtSpawnsUnderTheHiddenPlayerAfterALevelWasLeft()
        {
            var game = World.InLevel();
            game.Do("draw -2 -3.5 2 -3.5", "frames 4");
            // Leaving for level 3 and drawing there gives the train art, and only the new stroke
            // is kept as a line.
            game.Do("click Restart", "click LevelButton 3", "wait 1", "draw -2 -3.5 2 -3.5");
            Assert.StartsWith("TrainArt", Game.PlayerInstance.CurrentArt.name);
            Assert.Single(DrawingManager.Inst.LineInstances);
        }

        [Fact]
        public void HardLandingOnAPinnedLineKillsAndASoftOneDoesNot()
        {
            var game = World.InLevel();
            // Anchoring the line turns its body Static; a hit of 3 on it leaves the level running,
            // while the later hit of 8 ends it.
            game.Do("draw -3 1 -1 1", "enter Line Anchor", "frames 4", "hit Player Line 3 3");
            Assert.Equal(RigidbodyType2D.Static, DrawingManager.Inst.LineInstances[0].rigidbody.bodyType);
            Assert.True(Game.LevelStarted);
            game.Do("hit Player Line 8 3");
            Assert.False(Game.LevelStarted);
        }

        [Fact]
        public void BloodSetsPastMaxAreClearedAndPromptComesAtHintPromptDeaths()
        {
            var game = World.InLevel();
            game.Do("draw -2 -3.5 2 -3.5", "frames 4", "hit Player Spikes");
            var firstSet = Object.FindObjectsOfType<BloodSplat>();
            Assert.NotEmpty(firstSet);
            // Together with the first death, this makes three. After the last restart, the first
            // set of splats is out of use, newer splats remain, and the free-hints popup appears.
            for (int i = 0; i < 2; i++)
                game.Do("wait 1.5", "draw -2 -3.5 2 -3.5", "frames 4", "hit Player Spikes");
            game.Do("wait 1.5");
            Assert.All(firstSet, s => Assert.False(s.InUse));
            Assert.NotEmpty(Object.FindObjectsOfType<BloodSplat>());
            Assert.Contains("popup: FreeHintsPopup", game.Report());
        }

        [Fact]
        public void BlockedPlayerCountsDownThenDiesOrCarriesOn()
        {
            var game = World.InLevel();
            game.Do("draw -2 -3.5 2 -3.5", "frames 4");
            // With speed 0 the player is blocked. After 1.6 s the countdown shows 3, moving again
            // clears it, and a second block reaches 1 after 3.2 s and a death one second later.
            Game.PlayerInstance.speed = 0;
            Assert.Contains("Countdown=3", game.Do("wait 1.6"));
            Game.PlayerInstance.speed = 2;
            Assert.DoesNotContain("Countdown", game.Do("wait 0.2"));
            Game.PlayerInstance.speed = 0;
            Assert.Contains("Countdown=1", game.Do("wait 3.2"));
            game.Do("wait 1");
            Assert.Equal(1, Game.levelDeaths);
        }

        [Fact]
        public void KillerWithADeathScenePlaysItThenRestarts()
        {
            var game = World.PlayLevel(3);
            game.Do("draw -2 -3.5 2 -3.5", "frames 4", "hit Player Saw");
            Assert.NotNull(Game.CurrentDeathScene);
            Assert.Equal("SawDeath", Game.CurrentDeathScene.animator.CurrentState);
            Assert.DoesNotContain("HUD", game.Report());
            var saw = Host.Find("Saw", false);
            // The saw's stencil value is expected to be 2 or more, and at least one blood splat
            // under it shares that value.
            int stencil = saw.GetComponent<SpriteRenderer>().material.GetInt("_StencilVal");
            Assert.True(stencil >= 2);
            Assert.Contains(saw.GetComponentsInChildren<BloodSplat>(true), s => s.spriteRenderer.material.GetInt("_StencilVal") == stencil);
            // The death scene is still playing after 1.5 s; by 3 s the HUD is back and the player
            // has respawned.
            game.Do("wait 1.5");
            Assert.NotNull(Game.CurrentDeathScene);
            Assert.Contains("screens: HUD", game.Do("wait 1.5"));
            Assert.True(Game.PlayerInstance);
            World.NoErrors();
        }
    }
}
