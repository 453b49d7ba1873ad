/*
 * Plays levels end to end through the text-command driver and checks coin payouts, star ratings
 * and where Continue leads after a level. Each test builds a game from chosen saved values, runs
 * commands such as draw, frames and enter, and asserts on the report text the driver returns or on
 * static game state.
 */
using DWTD4;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ProgressTests
    {
        /// <summary>
        /// Finishing takes a drawn stroke, four simulated frames and the player entering the goal.
        /// The stroke's length and position set the rating the tests expect.
        /// </summary>
        static string Finish(Example.Driver game, string stroke = "draw -2 -3.5 2 -3.5") =>
            game.Do(stroke, "frames 4", "enter Goal Player");

        [Fact]
        public void CoinsPayOnlyABetterRatingAndRatingsNeverDrop()
        {
            var game = World.InLevel();
            // The stroke from -4 to 3 earns two stars, and this first rating for the level pays
            // 100 coins.
            var report = Finish(game, "draw -4 -3.5 3 -3.5");
            Assert.Contains("Coins=100", report);
            Assert.Contains("Star2=*", report);
            Assert.DoesNotContain("Star3=*", report);
            Assert.Equal(100, Game.TotalCoins);

            game.Do("key Escape", "click LevelButton 1", "wait 1");
            // The default stroke beats two stars, so it pays another 100 and the total reaches
            // 200.
            Assert.Contains("Coins=100", Finish(game));
            Assert.Equal(200, Game.TotalCoins);

            game.Do("key Escape", "click LevelButton 1", "wait 1");
            // This replay does not beat the stored rating, so it pays nothing, and the stored
            // rating is still 3 afterwards.
            Assert.Contains("Coins=0", Finish(game, "draw -6 -3.5 3.5 -3.5"));
            Assert.Equal(3, Game.Inst.GetStarRating(0, 0, 0));
            // 3 of 27 counts only this level's stars toward the season total.
            Assert.Contains("StarCount=3/27", game.Do("key Escape"));
        }

        [Fact]
        public void ContinueGoesToTheNextLevelOrToSelectionWhenLocked()
        {
            // With the next level locked, Continue goes back to sketchbook selection instead of
            // loading that level.
            var game = World.InLevel(World.Rated(6, 1));
            Assert.Contains("LevelLabel=Level 7", game.Report());
            Finish(game, "draw -6 -3.5 3.5 -3.5");
            Assert.Contains("screens: SketchbookSelect", game.Do("click Continue"));

            // Here Continue loads Level 8, which lies in the second sketchbook (index 1).
            game = World.InLevel(World.Rated(6, 2));
            Finish(game);
            Assert.Contains("LevelLabel=Level 8", game.Do("click Continue", "wait 1"));
            Assert.Equal(1, Game.Inst.CurrentSketchbookIndex);
        }

        [Fact]
        public void AfterTheLastLevelSeasonSelectShows()
        {
            // Ratings placed in later sketchbooks and season 2 leave this as the last level.
            // Finishing it marks the game complete, and Continue opens season selection with no
            // level loaded.
            var game = World.InLevel(World.Rated(7, 3, ("StarRating_0_1_0", 3), ("StarRating_0_1_1", 3), ("StarRating_1_0_0", 3)));
            Assert.Contains("Level 2", game.Report());
            Finish(game);
            Assert.True(Game.GameComplete);
            Assert.Contains("screens: SeasonSelect", game.Do("click Continue", "wait 1"));
            Assert.False(Game.Inst.CurrentLevelSegment);
        }

        [Fact]
        public void TapToPlayGoesToSeasonSelectWhenTheGameIsFinished()
        {
            // A finished game sends TapToPlay straight to season selection instead of a level.
            var game = World.Start(World.Prefs(World.Rated(7, 3, ("StarRating_0_1_0", 3), ("StarRating_0_1_1", 3), ("StarRating_1_0_0", 3), ("StarRating_1_0_1", 3))));
            Assert.Contains("screens: SeasonSelect", game.Do("click TapToPlay"));
        }
    }
}
