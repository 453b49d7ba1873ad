/*
 * Covers spending in the game: hints, pencils bought with coins or ads, and end-of-round rewards
 * from the jackpot video and scratch tickets. Saved values such as HintsAvailable, TotalCoins and
 * ScratchieProgress set up each case. The tests then check the report text, scene objects and
 * static counters.
 */
using System.Linq;
using DWTD4;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ShopTests
    {
        [Fact]
        public void HintSpendsOneAndAPencilTracesTheHintLinesAgainAndAgain()
        {
            var game = World.InLevel(("HintsAvailable", 2));
            // Starting from 2 hints, one click leaves 1 and turns the level's hint on.
            Assert.Contains("Hints=1", game.Do("click Hint", "frames 2"));
            var level = Game.Inst.CurrentLevelSegment;
            Assert.True(level.HintEnabled);
            // A second Pencil object traces the hint, separate from the player's drawing pencil.
            var pencil = Object.FindObjectsOfType<Pencil>().Single(p => p != DrawingManager.Inst.PencilInstance);
            // Two frames in, it sits on the hint line at y -3.5, with x between -1.5 and 0.
            Assert.InRange(pencil.transform.position.x, -1.5f, 0);
            Assert.Equal(-3.5f, pencil.transform.position.y, 2);
            // At 1.8 seconds the tracing pencil is idle. By 3 seconds a tracing pencil is in use
            // again, so the trace repeats.
            game.Do("wait 1.8");
            Assert.False(pencil.InUse);
            game.Do("wait 1.2");
            Assert.Contains(Object.FindObjectsOfType<Pencil>(), p => p != DrawingManager.Inst.PencilInstance && p.InUse);
            // A second click while the hint is showing spends nothing, so the count stays at 1.
            game.Do("click Hint");
            Assert.Equal(1, Game.HintsAvailable);
        }

        [Fact]
        public void NoHintsLeftOffersAVideoForFreeHints()
        {
            var game = World.InLevel();
            // With no hints saved, two Hint clicks show the free-hints popup, and the report still
            // lists the popup after NoThanks.
            Assert.Contains("popup: FreeHintsPopup", game.Do("click Hint", "click Hint"));
            Assert.Contains("popup: FreeHintsPopup", game.Do("click NoThanks"));
            // Watching the video closes the popup and grants 2 hints.
            var report = game.Do("click WatchVideo");
            Assert.DoesNotContain("popup", report);
            Assert.Contains("Hints=2", report);
        }

        [Fact]
        public void PencilsAreBrowsedInOrderBoughtWithCoinsAndChosenForGood()
        {
            string prefs = World.Prefs(("TotalCoins", 150));
            var game = World.Start(prefs);
            // Starting from grey at index 0, two Next clicks land on red at index 2.
            Assert.Equal(new[] { LocIDs.Grey_Pencil, LocIDs.Blue_Pencil, LocIDs.Red_Pencil, LocIDs.Gold_Pencil, LocIDs.Rainbow_Pencil },
                Game.Inst.Pencils.Select(p => p.nameId));
            game.Do("click Pencils", "click Next", "click Next");
            Assert.Contains("PencilName=Red Pencil, PencilState=100", game.Report());
            // Red costs 100, so buying it from 150 coins leaves 50.
            var report = game.Do("click Buy");
            Assert.Contains("PencilState=Owned", report);
            Assert.Contains("CoinCount=50", report);
            // After red is chosen, two more Next clicks reach Rainbow at 1000 coins. Buy does
            // nothing with 50 coins, and the total stays the same.
            game.Do("click Choose", "click Next", "click Next", "click Buy");
            Assert.Contains("PencilState=1000", game.Report());
            Assert.Equal(50, Game.TotalCoins);
            // Drawing on the pencil screen uses a preview pencil on the UI layer, and the red
            // pencil's line carries a Sparks particle system.
            game.Do("click Previous", "click Previous", "draw -2 0 2 0");
            Assert.Equal(LayerMask.NameToLayer("UI"), DrawingManager.Inst.PencilInstance.gameObject.layer);
            Assert.Contains("Sparks", DrawingManager.Inst.LineInstances[0].GetComponentsInChildren<ParticleSystem>().Select(p => p.name));
            // Back swaps in the chosen red pencil on layer 0.
            game.Do("click Back");
            Assert.StartsWith("Red_Pencil", DrawingManager.Inst.PencilInstance.name);
            Assert.Equal(0, DrawingManager.Inst.PencilInstance.gameObject.layer);
            game.Quit();

            // A new start still has red as the current pencil, and a line drawn in a level uses
            // the FancyLine prefab.
            game = World.Start(prefs);
            Assert.Equal(LocIDs.Red_Pencil, Game.Inst.CurrentPencilId);
            game.Do("click TapToPlay", "wait 1", "draw -2 -3.5 2 -3.5");
            Assert.StartsWith("FancyLine", DrawingManager.Inst.LineInstances[0].name);
        }

        [Fact]
        public void AdPencilUnlocksOnTheAdCostthVideo()
        {
            var game = World.Start();
            game.Do("click Pencils", "click Previous", "click Previous");
            // Two Previous clicks from grey wrap round to Gold, which needs two ad views. Each
            // WatchAd raises the count until the pencil is owned, and owning it sets
            // AtLeastOneBought.
            Assert.Contains("PencilName=Gold Pencil, PencilState=0/2", game.Report());
            Assert.Contains("PencilState=1/2", game.Do("click WatchAd"));
            Assert.Contains("PencilState=Owned", game.Do("click WatchAd"));
            Assert.True(Pencil.AtLeastOneBought);
        }
    }
}
namespace Tests
{
    public class RewardTests
    {
        [Fact]
        public void JackpotVideoSpinsAMultiplierPaidOnClose()
        {
            // With five levels rated, finishing this level offers the jackpot video.
            var game = World.InLevel(World.Rated(5));
            var report = game.Do("draw -2 -3.5 2 -3.5", "frames 4", "enter Goal Player");
            Assert.Contains("Jackpot", report);
            // The jackpot shows 200 coins collected. A spin then wins 400, 600 or 1000, which is
            // 2, 3 or 5 times 200.
            Assert.Contains("CoinsCollected=200", game.Do("click Jackpot"));
            report = game.Do("click Spin");
            // The win is parsed from the report text after CoinsWon=, up to the next comma or
            // newline.
            int won = int.Parse(report.Split("CoinsWon=")[1].Split(',', '\n')[0]);
            Assert.Contains(won, new[] { 400, 600, 1000 });
            // The spin hides the jackpot button, and after 2.1 seconds the character turns
            // excited.
            Assert.False(PNL_EOR.Inst.jackpotButton.activeSelf);
            Assert.Contains("JackpotCharacter:Excited", game.Do("wait 2.1"));
            Assert.Contains("screens: EOR", game.Do("click Close"));
            // The total equals the win alone, so the 200 collected is not paid on top of it.
            Assert.Equal(won, Game.TotalCoins);
        }

        [Fact]
        public void FirstRespinDropsTheFirstMultiplier()
        {
            var game = World.InLevel(World.Rated(5));
            game.Do("draw -2 -3.5 2 -3.5", "frames 4", "enter Goal Player", "click Jackpot", "click Spin");
            // Across twelve respins, 400, the first multiplier, never comes up.
            for (int i = 0; i < 12; i++)
                Assert.DoesNotContain("CoinsWon=400", game.Do("click Respin"));
        }

        [Fact]
        public void TicketTakenInALevelGivesACardThatPaysWhenRevealed()
        {
            // With ScratchieProgress at 3, a ticket is placed in the level. Touching it collects
            // the ticket and shows the ScratchTicketShown object.
            var game = World.InLevel(World.Rated(5, 3, ("ScratchieProgress", 3), ("TotalCoins", 10)));
            Assert.True(Example.Driver.Find("ScratchTicket"));
            var report = game.Do("enter ScratchTicket Player", "wait 0.5");
            Assert.Contains("ScratchTicketShown", string.Join(" ", Object.FindObjectsOfType<Transform>().Select(t => t.name)));
            Assert.True(Game.ScratchieTicketCollected);
            report = game.Do("draw -2 -3.5 2 -3.5", "frames 4", "enter Goal Player");
            Assert.Contains("screens: EOR Scratchie", report);
            // The end-of-round screen opens the scratch card with three items.
            Assert.Equal(3, report.Split("ScratchItem").Length - 1);
            // After two reveals the total is 210, up from the starting 10. The third reveal adds
            // 150 and one hint, closes the card and clears the collected flag.
            game.Do("click ScratchItem 1", "click ScratchItem 2");
            Assert.Equal(210, Game.TotalCoins);
            report = game.Do("click ScratchItem 3");
            Assert.DoesNotContain("Scratchie", report.Split('\n')[0]);
            Assert.Equal(10 + 200 + 150, Game.TotalCoins);
            Assert.Equal(1, Game.HintsAvailable);
            Assert.False(Game.ScratchieTicketCollected);

            // If the player leaves with Escape instead of revealing the card, the collected flag
            // stays set.
            game = World.InLevel(World.Rated(5, 3, ("ScratchieProgress", 3)));
            game.Do("enter ScratchTicket Player", "draw -2 -3.5 2 -3.5", "frames 4", "enter Goal Player");
            Assert.Contains("screens: LevelSelect Nav Currency\n", game.Do("key Escape"));
            Assert.True(Game.ScratchieTicketCollected);
        }
    }
}
