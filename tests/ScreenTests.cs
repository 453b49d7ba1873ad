/*
 * Drives the menu screens through the text driver and checks which screens, popups and buttons the
 * report lists after each click, key or screen resize. The tests cover leaving a level, paging the
 * level list, choosing a sketchbook or season with star totals and locks, unlocks through reward
 * videos and purchases, the nav buttons, and Escape. Each test starts from World.Start or
 * World.InLevel with chosen saved values.
 */
using DWTD4;
using ElvoTro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ScreenTests
    {
        [Fact]
        public void LeavingALevelShowsTheCurrentPageOfTheLevelList()
        {
            var game = World.InLevel(World.Rated(6));
            // A partial line is drawn first, so the test can confirm that leaving the level clears
            // drawn lines and disables drawing.
            game.Do("draw -2 -3.5 0 -3.5");
            var report = game.Do("click Restart");
            Assert.Contains("screens: LevelSelect", report);
            // Level 7 shows because the list opens on the page that holds the level being played.
            Assert.Contains("Number=7", report);
            Assert.Null(Game.Inst.CurrentLevelSegment);
            Assert.Empty(DrawingManager.Inst.LineInstances);
            Assert.False(DrawingManager.Inst.enabled);
        }

        [Fact]
        public void LevelListPagesShowStarsAndLocksAndPlayALevel()
        {
            var game = World.InLevel(("StarRating_0_0_0", 2));
            var report = game.Do("click Restart");
            // A rating of 2 on the first level puts two star marks on its button, and level 4 is
            // still locked.
            Assert.Contains("Number=1, Star1=*, Star2=*, Number=2", report);
            Assert.Contains("Number=4, Lock=locked", report);
            // Paging right reaches level 7. That page is the last one, so the PageRight button
            // disappears.
            Assert.Contains("Number=7", game.Do("click PageRight"));
            Assert.DoesNotContain("PageRight", game.Report());
            game.Do("click PageLeft");
            // The page split follows the screen size: at 1024 by 768 the second page shows level 5
            // but not level 4.
            game.Do("screen 1024 768");
            var tablet = game.Do("click PageRight");
            Assert.Contains("Number=5", tablet);
            Assert.DoesNotContain("Number=4", tablet);
            game.Do("screen 1920 1080", "click PageLeft");
            // Clicking a level button loads that level, as its label shows.
            Assert.Contains("LevelLabel=Level 2", game.Do("click LevelButton 2"));
        }

        [Fact]
        public void RewardVideoUnlocksTheSketchbook()
        {
            var game = World.InLevel();
            game.Do("click Restart");
            // The reward video removes every lock from the list and hides the unlock button. The
            // unlock is saved as manual for season 0, sketchbook 0.
            var report = game.Do("click UnlockSketchbook");
            Assert.DoesNotContain("Lock=locked", report);
            Assert.DoesNotContain("UnlockSketchbook", report);
            Assert.True(Game.Inst.GetSketchbookManuallyUnlocked(0, 0));
        }

        [Fact]
        public void SeasonAndSketchbookChoiceFollowsStarsAndAnnouncesUnlocksOnce()
        {
            // With seven levels rated, sketchbook selection shows a sketchbook-unlocked notice,
            // and the first sketchbook is full at 21 of 21 stars.
            var game = World.InLevel(World.Rated(7));
            game.Do("click Restart", "click Back");
            Assert.Contains("SketchbookUnlocked=", game.Report());
            Assert.Contains("Sketchbook1Stars=21/21, Sketchbook2Stars=0/6", game.Report());
            game.Do("click Back");
            // Season 1 shows 21 of 27 stars across its sketchbooks, and season 2 stays locked.
            Assert.Contains("Season1Stars=21/27, Season2Stars=0/6, Season2Lock=locked", game.Report());
            game.Do("click Season 1");
            // Coming back to this screen shows no notice, so each unlock is announced only once.
            Assert.DoesNotContain("SketchbookUnlocked=", game.Report());
            Assert.Contains("LevelLabel=Level 8", game.Do("click Sketchbook 2", "click LevelButton 1"));

            game = World.InLevel(("StarRating_0_0_0", 3));
            Assert.Contains("Sketchbook1Stars=3/21, Sketchbook2Stars=3/15", game.Do("click Restart", "click Back"));

            // After sketchbook 2 is opened and the player backs out to the main menu, TapToPlay
            // resumes at Level 8. The game remembers the sketchbook chosen last.
            game = World.InLevel(("SeasonUnlocked_1", 1), ("SketchbookUnlocked_0_1", 1), ("StarRating_0_0_0", 3), ("StarRating_0_0_1", 3));
            game.Do("click Restart", "click Back", "click Sketchbook 2", "click Back", "click Back", "click Back");
            Assert.Contains("LevelLabel=Level 8", game.Do("click TapToPlay"));
            game.Do("wait 1", "click Restart", "click Back", "click Back", "click Season 2");
            // Season 2 shows 0 of 6 stars, and its screen lists a single Sketchbook button beside
            // Pencils and Back.
            Assert.Contains("StarCount=0/6", game.Report());
            Assert.Contains("buttons: Sketchbook Pencils Back", game.Report());
        }

        [Fact]
        public void LockedSeasonOffersAPurchaseThatBillingRefuses()
        {
            var game = World.InLevel();
            game.Do("click Restart", "click Back", "click Back");
            // A locked season opens a purchase popup. The first BuySeason is refused, so the popup
            // stays and season index 1 remains locked.
            Assert.Contains("popup: SeasonUnlockPopup", game.Do("click Season 2"));
            Assert.Contains("popup: SeasonUnlockPopup", game.Do("click BuySeason"));
            Assert.False(Game.Inst.seasonDefinitions[1].Unlocked);
            // Once the next payment is approved, the second purchase removes the lock and records
            // season 1 as manually unlocked.
            APSDK.ApproveNextPaymentForTest();
            Assert.DoesNotContain("Season2Lock", game.Do("click BuySeason"));
            Assert.True(Game.Inst.GetSeasonManuallyUnlocked(1));
        }

        [Fact]
        public void NavButtonsAndBackFollowTheScreens()
        {
            var game = World.Start();
            // The trailing newline rules out any button after TapToPlay and Pencils on the main
            // menu.
            Assert.Contains("buttons: TapToPlay Pencils\n", game.Report());
            Assert.Contains("screens: PencilSelect Nav", game.Do("click Pencils"));
            Assert.Contains("buttons: Next Previous Back", game.Report());
            Assert.Contains("screens: MainMenu", game.Do("click Back"));
            // Settings opens over season selection and stops the season animation. Back restores
            // the animation and brings back the Nav bar.
            game.Do("click TapToPlay", "wait 1", "click Restart", "click Back", "click Back", "click SettingsButton");
            Assert.Contains("screens: Settings SeasonSelect", game.Report());
            Assert.Contains("SeasonAnim:stopped", game.Report());
            Assert.Contains("screens: SeasonSelect Nav", game.Do("click Back"));
            Assert.DoesNotContain("SeasonAnim:stopped", game.Report());
            Assert.Contains("screens: MainMenu", game.Do("click Back"));
        }

        [Fact]
        public void EscapeActsOnTheTopmostContext()
        {
            var game = World.Start();
            // On the main menu, Escape opens the quit popup and a second Escape closes it.
            Assert.Contains("popup: QuitPopup", game.Do("key Escape"));
            Assert.DoesNotContain("popup", game.Do("key Escape"));
            game.Do("click TapToPlay", "wait 1");
            // Inside a level, each Escape steps back one screen: level list, then sketchbook
            // selection, then season selection.
            Assert.Contains("screens: LevelSelect", game.Do("key Escape"));
            Assert.Contains("screens: SketchbookSelect", game.Do("key Escape"));
            Assert.Contains("screens: SeasonSelect", game.Do("key Escape"));
            // With Settings open, Escape closes Settings without a popup. Only the next Escape
            // asks to quit, and Yes requests the application quit.
            Assert.DoesNotContain("popup", game.Do("click SettingsButton", "key Escape"));
            Assert.Contains("popup: QuitPopup", game.Do("key Escape"));
            game.Do("click Yes");
            Assert.True(Application.QuitRequested);

            game = World.InLevel();
            game.Do("draw -2 -3.5 2 -3.5", "frames 4", "enter Goal Player");
            // After a level is finished, Escape leaves it for the level list and unloads the level
            // segment.
            Assert.Contains("screens: LevelSelect", game.Do("key Escape"));
            Assert.Null(Game.Inst.CurrentLevelSegment);

            game = World.InLevel(World.Rated(5));
            game.Do("draw -2 -3.5 2 -3.5", "frames 4", "enter Goal Player", "click Jackpot");
            // With the jackpot screen open, Escape closes it and leaves only the end-of-round
            // screen.
            Assert.Contains("screens: EOR\n", game.Do("key Escape"));
        }
    }
}
