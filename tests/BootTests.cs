/*
 * Checks start-up from saved prefs and the unlock rules that follow from stars. The first test
 * starts from old two-part star keys, checks how they are stored after boot, which level the game
 * enters, and that a level finished before quitting is counted on the next start from the same
 * prefs. The second test checks which preview levels, sketchbooks and seasons open from star
 * counts and from manual unlocks.
 */
using System.Linq;
using DWTD4;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BootTests
    {
        [Fact]
        public void BootMovesOldKeysEntersTheLowestRatedLevelAndKeepsProgressAcrossRuns()
        {
            // The old keys hold 3 + 1 + 2 = 6 stars, so boot is expected to move the 1 from
            // StarRating_0_1 to StarRating_0_0_1, drop the old key and report 6/27.
            string prefs = World.Prefs(("StarRating_0_0", 3), ("StarRating_0_1", 1), ("StarRating_0_2", 2), ("SketchbookUnlocked_1", 1));
            var game = World.Start(prefs);
            Assert.Equal(1, PlayerPrefs.GetInt("StarRating_0_0_1"));
            Assert.False(PlayerPrefs.HasKey("StarRating_0_1"));
            Assert.True(Game.Inst.GetSketchbookManuallyUnlocked(0, 1));
            Assert.Contains("StarCount=6/27", game.Report());
            // Levels 0 to 2 have ratings and level 3 has none, so level 3 is the lowest rated and
            // the one entered.
            Assert.Equal(3, Game.Inst.CurrentLevelIndex);
            Assert.Contains("screens: MainMenu Nav Currency", game.Report());
            Assert.StartsWith("Grey_Pencil", DrawingManager.Inst.PencilInstance.name);

            // Finishing level 3 with three stars raises the total from 6 to 9, and the later start
            // from the same prefs still reports 9 after Quit.
            game.Do("click TapToPlay", "wait 1", "draw -2 -3.5 2 -3.5", "frames 4", "enter Goal Player");
            game.Quit();
            Assert.Contains("StarCount=9/27", World.Start(prefs).Report());
            Assert.Equal(200, Game.TotalCoins);
        }

        [Fact]
        public void PreviewLevelsStarsRequiredAndManualUnlocksOpenTheWay()
        {
            World.Start();
            var first = Game.Inst.seasonDefinitions[0].sketchbookDefinitions[0].levelSegments;
            // With no ratings, only the first three levels of the first sketchbook are open, and
            // the next sketchbook and season stay shut.
            Assert.Equal(new[] { true, true, true, false }, first.Take(4).Select(l => l.Unlocked));
            Assert.False(Game.Inst.seasonDefinitions[0].sketchbookDefinitions[1].Unlocked);
            Assert.False(Game.Inst.seasonDefinitions[1].Unlocked);

            // After World.Rated(4, 1), level 4 opens but level 5 stays shut, while the manual
            // unlocks open the next sketchbook and season regardless of stars.
            World.Start(World.Prefs(World.Rated(4, 1)));
            first = Game.Inst.seasonDefinitions[0].sketchbookDefinitions[0].levelSegments;
            Assert.True(first[4].Unlocked);
            Assert.False(first[5].Unlocked);
            Game.Inst.ManuallyUnlockSketchbook(0, 1);
            Assert.True(Game.Inst.seasonDefinitions[0].sketchbookDefinitions[1].levelSegments[1].Unlocked);
            Game.Inst.ManuallyUnlockSeason(1);
            Assert.True(Game.Inst.seasonDefinitions[1].Unlocked);

            // With more stars plus two ratings in sketchbook 1, both the sketchbook and season 1
            // open on their own, and boot places the player in sketchbook 1 of season 0.
            World.Start(World.Prefs(World.Rated(7, 3, ("StarRating_0_1_0", 1), ("StarRating_0_1_1", 1))));
            Assert.True(Game.Inst.seasonDefinitions[0].sketchbookDefinitions[1].Unlocked);
            Assert.True(Game.Inst.seasonDefinitions[1].Unlocked);
            Assert.Equal(0, Game.CurrentSeasonIndex);
            Assert.Equal(1, Game.Inst.CurrentSketchbookIndex);
        }
    }
}
