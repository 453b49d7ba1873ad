/*
 * Plays the first level end to end: a stroke starts it, reaching the goal shows the end-of-round
 * screen with three stars, and Continue leads to level 2.
 */
using DWTD4;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FlowTests
    {
        [Fact]
        public void FirstLevelPlaysThroughToTheNext()
        {
            var game = World.InLevel();
            game.Do("draw -2 -3.5 0 -3.5 2 -3.5", "wait 1");
            Assert.True(Game.LevelStarted);
            var report = game.Do("enter Goal Player");
            Assert.Contains("screens: EOR", report);
            Assert.Contains("Star3=*", report);
            Assert.Contains("Level 2", game.Do("click Continue", "wait 1"));
            World.NoErrors();
        }
    }
}
