/*
 * Checks strokes from the lead they cost to the line they become: its collider, body, mass, centre
 * of mass and the star markers, pencil looks such as width, decals and particles, and the rules
 * that a stroke stops when lead runs out, skips undrawable areas and is refunded when dropped on a
 * body. It also covers the ball drawn by a held press and the eraser's refund. The full lead in
 * these levels is 12.
 */
using System.Linq;
using DWTD4;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DrawingTests
    {
        [Fact]
        public void StrokeSpendsLeadAndBuildsAPhysicalLine()
        {
            var game = World.InLevel();
            // The stroke runs from -2 through 0 to 3, 5 units long, so lead drops from 12 to 7,
            // and the lead bar shows 7/12 ≈ 0.58.
            var report = game.Do("draw -2 -3.5 0 -3.5 3 -3.5");
            var line = DrawingManager.Inst.LineInstances[0];
            Assert.Equal(5, line.LeadUsed, 2);
            Assert.Equal(7, Game.LeadLeft, 2);
            // Expected to be 101 * 2 + 1 = 203 collider points for this stroke.
            Assert.Equal(101 * 2 + 1, line.polygonCollider.points.Length);
            Assert.True(line.polygonCollider.enabled);
            Assert.Equal(RigidbodyType2D.Dynamic, line.rigidbody.bodyType);
            Assert.Equal(100 * DrawingManager.Inst.massScale, line.rigidbody.mass, 3);
            // The stroke spans x from -2 to 3, so its midpoint, and the expected centre of mass,
            // is at 0.5.
            Assert.Equal(0.5f, line.rigidbody.centerOfMass.x, 1);
            Assert.Contains("Lead=0.58", report);
            // At 7 lead left, the three-star marker is off and the two-star marker is still on.
            Assert.Contains("Star3Marker:Off", report);
            Assert.Contains("Star2Marker:On", report);
            game.Do("frames 3");
            Assert.True(Game.LevelStarted);
            World.NoErrors();
        }

        [Fact]
        public void LinesTakeTheirPencilsColoursDecalsAndParticles()
        {
            var game = World.InLevel();
            game.Do("draw -2 -3.5 0 -3.5");
            // The default pencil's gradient starts at a red of 0.5.
            Assert.Equal(0.5f, DrawingManager.Inst.LineInstances[0].lineRenderers[0].colorGradient.Evaluate(0).r, 2);

            // Choosing and unlocking the red pencil through prefs gives a width of 0.15, six
            // decals, three more line effects than six, and sparks emitting at 20 per second.
            game = World.InLevel(("CurrentPencilId", (int)LocIDs.Red_Pencil), ("UnlockedRed_Pencil", 1));
            game.Do("draw -2 -3.5 0 -3.5", "frames 2");
            var line = DrawingManager.Inst.LineInstances[0];
            Assert.Equal(0.15f, line.lineRenderers[0].startWidth);
            Assert.Equal(6, line.GetComponentsInChildren<LineDecal>().Length);
            Assert.Equal(3, line.GetComponentsInChildren<LineEffect>().Length - 6);
            var sparks = line.particleSystems[0];
            Assert.True(sparks.isPlaying);
            Assert.Equal(20, sparks.emission.rateOverTime.constant, 1);

            // A decal interval that does not divide the vertex capacity, on a preview stroke as long as a line can be.
            game = World.Start();
            // The two Next clicks in the pencil screen are expected to reach the red pencil's
            // preview. The stroke runs 16 + 1 + 16 = 33 units, and a decal interval of 10 gives 52
            // decals.
            Game.Inst.Pencils.First(p => p.nameId == LocIDs.Red_Pencil).linePrefab.decalInterval = 10;
            game.Do("click Pencils", "click Next", "click Next", "draw -8 0 8 0 8 1 -8 1");
            Assert.Equal(52, DrawingManager.Inst.LineInstances[0].GetComponentsInChildren<LineDecal>().Length);
        }

        [Fact]
        public void StrokeStopsWhereTheLeadRunsOutAndSkipsUndrawables()
        {
            var game = World.InLevel();
            // The stroke is 16 units, but only 12 lead remains, so the line stops at 12, lead
            // reaches 0, and both markers go off.
            Assert.Contains("Star3Marker:Off, Star2Marker:Off", game.Do("draw -8 -3 8 -3"));
            Assert.Equal(0, Game.LeadLeft, 2);
            Assert.Equal(12, DrawingManager.Inst.LineInstances[0].LeadUsed, 2);

            game = World.InLevel();
            // A stroke at (0, 2) to (0.5, 2) lies on an undrawable spot, so it makes no line and
            // spends nothing.
            game.Do("draw 0 2 0.5 2");
            Assert.Empty(DrawingManager.Inst.LineInstances);
            Assert.Equal(12, Game.LeadLeft, 2);
        }

        [Fact]
        public void LineDroppedOnABodyFlashesAndIsRefunded()
        {
            var game = World.InLevel();
            // The line dropped onto the player is removed from the line list, flashes red, and
            // refunds all 12 lead. After 1.2 s it is released, and the level never started.
            game.Do("draw -7 -3 -5 -3", "enter Line Player");
            var line = Object.FindObjectOfType<DrawnLine>();
            Assert.Empty(DrawingManager.Inst.LineInstances);
            Assert.Equal(12, Game.LeadLeft, 2);
            Assert.Equal(Color.red.r, line.lineRenderers[0].startColor.r, 1);
            game.Do("wait 1.2");
            Assert.False(line.InUse);
            Assert.False(Game.LevelStarted);
        }

        [Fact]
        public void PressHeldInPlaceDrawsABallAndATapDrawsNothing()
        {
            var game = World.InLevel();
            // Held for one second, the press draws a ball whose weight is taken from the lead. A
            // press released at once draws nothing and costs nothing.
            game.Do("press 0 -2", "wait 1", "release 0 -2");
            var ball = Assert.Single(DrawingManager.Inst.BallInstances);
            Assert.True(ball.Radius > 0);
            Assert.Equal(12 - ball.Weight, Game.LeadLeft, 0.01);

            game = World.InLevel();
            game.Do("press 0 -2", "release 0 -2");
            Assert.Empty(DrawingManager.Inst.BallInstances);
            Assert.Equal(12, Game.LeadLeft, 2);
        }

        [Fact]
        public void EraserRemovesALineAndRefundsItsLead()
        {
            var game = World.InLevel();
            // The two strokes cost 4 + 1 = 5, leaving 7. Erasing the 1-unit line refunds it,
            // giving 8 with one line left.
            game.Do("draw -2 -3.5 2 -3.5", "frames 4", "draw -2 0 -1 0", "click Erase", "press -1.5 0", "release -1.5 0");
            Assert.Single(DrawingManager.Inst.LineInstances);
            Assert.Equal(8, Game.LeadLeft, 2);
            game.Do("click Draw");
            Assert.False(DrawingManager.Inst.Erasing);
        }
    }
}
