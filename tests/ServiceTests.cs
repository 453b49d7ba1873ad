/*
 * Checks the services behind the game: localized strings, remote settings, ad and payment
 * callbacks, cross-promo placement, camera sizing and editor validation helpers. Most tests call
 * static service APIs directly after World.Start. A few reach private fields or methods through
 * reflection or Host.Call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;
using DWTD4;
using ElvoTro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ServiceTests
    {
        [Fact]
        public void LevelLabelReadsTheShippedStringsInTheSystemLanguage()
        {
            var game = World.Start();
            // The language is switched after start, and the level label still comes out in
            // Simplified Chinese. The text is therefore looked up when the level opens.
            Application.systemLanguage = SystemLanguage.ChineseSimplified;
            Assert.Contains("LevelLabel=第1关", game.Do("click TapToPlay"));
        }

        [Fact]
        public void StringsFileSkipsHeaderAndBlankLinesAndRefusesDuplicates()
        {
            // The header row is skipped and the empty CRLF line is dropped, which leaves rows A
            // and B in order. Both \r\n and \n line endings split rows.
            Loc_StringsStats.ReadFromString("ID\tENGLISH\tSC\tTC\r\nA\tOne\t一\t壹\r\n\r\nB\tTwo\t二\t贰\n");
            Assert.Equal(new[] { "A", "B" }, Loc_StringsStats.stats.Select(s => s.iD));
            Assert.Equal("Two", Loc_StringsStats.statsById["B"].eNGLISH);
            // A repeated ID makes the whole read throw ArgumentException.
            Assert.Throws<ArgumentException>(() => Loc_StringsStats.ReadFromString("ID\tE\tS\tT\nA\t1\t1\t1\nA\t2\t2\t2"));
        }

        [Fact]
        public void RemoteSettingsFallBackToDefaultsAndApplyEachUpdate()
        {
            // The UNITY_REMOTE_SETTINGS variable points the settings read at a unique temp file.
            // The finally block clears the variable again, even if an assertion fails.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            System.Environment.SetEnvironmentVariable("UNITY_REMOTE_SETTINGS", file);
            try
            {
                var game = World.Start();
                // Before the file exists, the default of 2 free ad hints applies.
                Assert.Equal(2, RemoteSync.FreeAdHints);
                File.WriteAllText(file, "{\"FreeAdHints\": 5, \"ScratchieLevelFrequency\": 1}");
                // The remote command applies the file: both listed values change, and
                // JackpotStarsRequired keeps 15 because the file does not mention it.
                game.Do("remote");
                Assert.Equal(5, RemoteSync.FreeAdHints);
                Assert.Equal(1, RemoteSync.ScratchieLevelFrequency);
                Assert.Equal(15, RemoteSync.JackpotStarsRequired);
            }
            finally { System.Environment.SetEnvironmentVariable("UNITY_REMOTE_SETTINGS", null); }
        }

        [Fact]
        public void AdsInitWithTheShippedConfigAndCallBack()
        {
            World.Start();
            // An interstitial is available again after one is shown. Each show method runs its
            // callback before returning, so the flags can be checked right away.
            Assert.True(ValvalioHub.IsInterstitialAvailable("rGoJrgye"));
            bool closed = false, rewarded = false, bannerShown = false;
            ValvalioHub.ShowInterstitial("", () => closed = true);
            Assert.True(closed);
            Assert.True(ValvalioHub.IsInterstitialAvailable("rGoJrgye"));
            ValvalioHub.ShowRewardVideo(() => rewarded = true);
            Assert.True(rewarded);
            ValvalioHub.ShowBanner("banner", APSDK.BANNER_SIZE.BANNER_SIZE_320_50, 0, 0, () => bannerShown = true);
            Assert.True(bannerShown);
            var states = new List<ValvalioHub.AdState>();
            ValvalioHub.ShowSplash("splash", states.Add);
            // The splash reports Presented and then Closed, in that order.
            Assert.Equal(new[] { ValvalioHub.AdState.Presented, ValvalioHub.AdState.Closed }, states);
        }

        [Fact]
        public void PaymentIsRefusedAndPendingOrdersAreKept()
        {
            World.Start(World.Prefs(("PendingOrders", "order1,order2")));
            bool paid = false, failed = false;
            // Pay refuses here, so only the failure callback runs.
            ValvalioHub.Pay("season_2", () => paid = true, () => failed = true);
            Assert.False(paid);
            Assert.True(failed);
            var checks = new List<ValvalioHub.CheckOrderState>();
            ValvalioHub.CheckOrderCallback += checks.Add;
            // Both saved pending orders are checked, and each one reports Failed.
            ValvalioHub.CheckOrder();
            Assert.Equal(new[] { ValvalioHub.CheckOrderState.Failed, ValvalioHub.CheckOrderState.Failed }, checks);
        }

        [Fact]
        public void CrossPromoIsPlacedOnShowAndAgainWhenTheScreenTurns()
        {
            var game = World.Start();
            // Showing the native promo places it at the screen centre, 0.5 by 0.5.
            Assert.Contains("x:0.5, y:0.5", game.Do("click ShowNative"));
            var report = game.Do("screen 1080 1920");
            Assert.Contains("Current orientation: Portrait", report);
            var promo = UnityEngine.Object.FindObjectOfType<NativeCrossPromo>();
            // Turning the screen to 1080 by 1920 portrait places the promo again. Its private x
            // field then reads 960/1080, about 0.889, checked to three decimals.
            Assert.Equal(960 / 1080f, (float)typeof(NativeCrossPromo).GetField("x", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(promo), 3);
        }

        [Fact]
        public void CameraIsLargerOnTabletsAndItsBackgroundComesBackAfterALevel()
        {
            // A 1024 by 768 screen gives orthographic size 4, against 5 at the default size.
            World.Start(width: 1024, height: 768);
            Assert.Equal(4, MainCam.Inst.cam.orthographicSize);
            var game = World.Start();
            Assert.Equal(5, MainCam.Inst.cam.orthographicSize);
            var menuColor = MainCam.Inst.cam.backgroundColor;
            game.Do("click TapToPlay", "wait 1");
            // Playing a level changes the background colour, and leaving the level restores the
            // menu colour.
            Assert.NotEqual(menuColor, MainCam.Inst.cam.backgroundColor);
            game.Do("click Restart");
            Assert.Equal(menuColor, MainCam.Inst.cam.backgroundColor);
        }

        [Fact]
        public void EditorAidsFillFieldsAndDrawPreviews()
        {
            World.PlayLevel(3);
            var level = Game.Inst.CurrentLevelSegment;
            // After cannons is set to null, OnValidate collects the level's two cannons and sizes
            // the initial positions array to match the rigidbodies.
            level.cannons = null;
            level.OnValidate();
            Assert.Equal(2, level.cannons.Length);
            Assert.Equal(level.rigidbodies.Length, level.initRigidbodyPositions.Length);
            var cannon = level.cannons[0];
            Gizmos.Drawn.Clear();
            // The recorded gizmo list is cleared first so that only this cannon's drawing counts.
            // That drawing is expected to emit 50 line entries.
            Host.Call(cannon, "OnDrawGizmos");
            Assert.Equal(50, Gizmos.Drawn.Count(d => d.StartsWith("line")));

            // This builds a line from the default prefab in edit mode, with three points along the
            // x axis and the red pencil current. OnValidate then rebuilds its collider with 7
            // points, one of them at y 0.025.
            var line = UnityEngine.Object.Instantiate(DrawingManager.Inst.defaultLinePrefab);
            line.editMode = true;
            line.particleSystems = new[] { line.gameObject.AddComponent<ParticleSystem>() };
            line.lineRenderers[0].positionCount = 3;
            line.lineRenderers[0].SetPosition(1, new Vector3(1, 0));
            line.lineRenderers[0].SetPosition(2, new Vector3(2, 0));
            Game.Inst.CurrentPencilId = LocIDs.Red_Pencil;
            Host.Call(line, "OnValidate");
            Assert.Equal(7, line.polygonCollider.points.Length);
            Assert.Equal(0.025f, line.polygonCollider.points[2].y, 3);
        }
    }
}
