/*
 * A console front end that stands in for the engine's frame loop and input. Run splits each typed
 * line, dispatches on its first word, and turns it into pointer, key, collision, trigger or screen
 * events. Most commands then advance frames through Host and return Report, which lists what the
 * screens and the level now show. Report keeps a count of log entries already printed, so each
 * entry appears once. Program.Main reads lines until input ends, quit is typed or a quit is
 * requested, and PlayerPrefs are saved on the way out.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using DWTD4;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Plays Unity's part: runs the frame loop and turns typed lines into the player's input and the
    /// physics engine's reports, then tells what the screen shows.
    /// </summary>
    public class Driver
    {
        public const string Help = "press|drag|release X Y, draw X1 Y1 X2 Y2 ..., click NAME [N], key KEY, wait SECONDS, frames N, " +
                                   "hit A B [SPEED] [IMPULSE], leave A B, enter A B, exit A B, move A X Y, screen W H, remote, look, quit";
        /// <summary>
        /// Number of Host.Log entries Report has already printed; entries before this index are
        /// skipped on the next call.
        /// </summary>
        int logShown;

        /// <summary>Builds and loads the main scene and runs its first frame.</summary>
        public Driver()
        {
            // One frame runs right after loading, so the first Report, which Main prints straight
            // after construction, shows the started scene.
            Scene.Load();
            Host.Step(1);
        }

        /// <summary>
        /// Invariant culture makes "1.5" parse the same under any locale; a malformed number throws
        /// FormatException, which Main prints.
        /// </summary>
        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// Typed coordinates are world units; they are projected through the main camera so the
        /// pointer receives a screen position.
        /// </summary>
        static Vector3 ScreenPoint(string x, string y) => Camera.main.WorldToScreenPoint(new Vector3(F(x), F(y)));

        /// <summary>A scene object by name; instances made from prefabs answer to their prefab's name too.</summary>
        public static GameObject Find(string name) =>
            Host.SceneObjects.FirstOrDefault(g => g.activeInHierarchy && (g.name == name || g.name == name + "(Clone)"))
            ?? throw new ArgumentException($"no active object named {name}");

        /// <summary>
        /// The object itself is checked first, then its children; finding neither throws
        /// ArgumentException, which Main prints as an error line.
        /// </summary>
        static Collider2D ColliderOf(GameObject g) => g.GetComponent<Collider2D>() ?? g.GetComponentInChildren<Collider2D>()
            ?? throw new ArgumentException($"{g.name} has no collider");

        /// <summary>
        /// Only scripts on g itself that are active and enabled receive the message; children do
        /// not.
        /// </summary>
        static void Send(GameObject g, string message, object argument)
        {
            foreach (var mb in g.GetComponents<MonoBehaviour>()) if (mb.isActiveAndEnabled) Host.Call(mb, message, argument);
        }

        public string Run(string line)
        {
            // Empty entries are dropped, so extra spaces do not shift arguments. A blank line
            // returns empty text without stepping a frame.
            var a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) return "";
            // A missing argument surfaces as IndexOutOfRangeException from a[1] and the like,
            // which Main catches and prints.
            switch (a[0].ToLowerInvariant())
            {
                case "press": Input.Pointer(ScreenPoint(a[1], a[2]), true); Host.Step(1); break;
                case "drag": Input.Pointer(ScreenPoint(a[1], a[2]), true); Host.Step(1); break;
                case "release": Input.Pointer(ScreenPoint(a[1], a[2]), false); Host.Step(1); break;
                case "draw":
                    // Each X Y pair is held pressed for one frame, then the last pair is sent
                    // again as a release. For "draw 0 0 1 1 2 0" that is presses at (0,0), (1,1)
                    // and (2,0), then a release at (2,0): four frames.
                    for (int i = 1; i + 1 < a.Length; i += 2) { Input.Pointer(ScreenPoint(a[i], a[i + 1]), true); Host.Step(1); }
                    Input.Pointer(ScreenPoint(a[a.Length - 2], a[a.Length - 1]), false);
                    Host.Step(1);
                    break;
                case "click":
                    // N counts from 1 in SceneComponents order, so "click Play 2" skips one match.
                    // Clone names also match, and having no match throws.
                    int n = a.Length > 2 ? int.Parse(a[2]) : 1;
                    var button = Host.SceneComponents().OfType<Button>().Where(b => b.isActiveAndEnabled && (b.name == a[1] || b.name == a[1] + "(Clone)")).Skip(n - 1).FirstOrDefault()
                        ?? throw new ArgumentException($"no button {a[1]} on screen");
                    // onClick is invoked directly, so no pointer event or raycast is involved.
                    button.onClick.Invoke();
                    Host.Step(1);
                    break;
                case "key": Input.PressKey(Enum.Parse<KeyCode>(a[1], true)); Host.Step(1); break;
                // wait hands seconds to Host.Run, while frames hands a whole frame count to
                // Host.Step.
                case "wait": Host.Run(F(a[1])); break;
                case "frames": Host.Step(int.Parse(a[1])); break;
                case "hit":
                    var (hitA, hitB) = (ColliderOf(Find(a[1])), ColliderOf(Find(a[2])));
                    // The speed is a downward velocity for A, and B gets the negated velocity and
                    // the opposite normal, so each side sees the contact from its own view. "hit
                    // Player Floor 7" gives A (0,-7) and B (0,7), both with impulse 1.
                    var velocity = new Vector2(0, -(a.Length > 3 ? F(a[3]) : 1));
                    float impulse = a.Length > 4 ? F(a[4]) : 1;
                    Send(hitA.gameObject, "OnCollisionEnter2D", new Collision2D(hitB, velocity, impulse, Vector2.up));
                    Send(hitB.gameObject, "OnCollisionEnter2D", new Collision2D(hitA, -velocity, impulse, Vector2.down));
                    Host.Step(1);
                    break;
                case "leave":
                    var (leaveA, leaveB) = (ColliderOf(Find(a[1])), ColliderOf(Find(a[2])));
                    // Exit reports carry zero velocity and impulse.
                    Send(leaveA.gameObject, "OnCollisionExit2D", new Collision2D(leaveB, Vector2.zero, 0, Vector2.up));
                    Send(leaveB.gameObject, "OnCollisionExit2D", new Collision2D(leaveA, Vector2.zero, 0, Vector2.down));
                    Host.Step(1);
                    break;
                case "enter":
                case "exit":
                    // enter and exit share this branch and differ only in the message name; each
                    // side receives the other's collider as the argument.
                    string message = a[0] == "enter" ? "OnTriggerEnter2D" : "OnTriggerExit2D";
                    var (triggerA, triggerB) = (ColliderOf(Find(a[1])), ColliderOf(Find(a[2])));
                    Send(triggerA.gameObject, message, triggerB);
                    Send(triggerB.gameObject, message, triggerA);
                    Host.Step(1);
                    break;
                // The transform's world position is set directly, then one frame runs so scripts
                // see the new place.
                case "move": Find(a[1]).transform.position = new Vector3(F(a[2]), F(a[3])); Host.Step(1); break;
                case "screen":
                    Screen.width = int.Parse(a[1]);
                    Screen.height = int.Parse(a[2]);
                    // Orientation follows the aspect ratio, and a square counts as landscape:
                    // "screen 800 800" gives LandscapeLeft.
                    Screen.orientation = Screen.width >= Screen.height ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
                    // ToArray takes a snapshot first, so handlers that add or remove components do
                    // not disturb the loop.
                    foreach (var mb in Host.SceneComponents().OfType<MonoBehaviour>().Where(m => m.isActiveAndEnabled).ToArray())
                        Host.Call(mb, "OnRectTransformDimensionsChange");
                    Host.Step(1);
                    break;
                case "remote": RemoteSettings.ForceUpdate(); Host.Step(1); break;
                // look returns its own listing without stepping a frame or printing log entries;
                // quit saves before it returns.
                case "look": return Look();
                case "quit": Quit(); return "bye\n";
                default: return "unknown command; try: " + Help;
            }
            // Every command that reaches this point reports the state after its frames have run.
            return Report();
        }

        /// <summary>Saves PlayerPrefs as Unity does when the player quits.</summary>
        public void Quit() => PlayerPrefs.Save();

        /// <summary>The open screens and popups with their texts and buttons, the level in play, and what was logged.</summary>
        public string Report()
        {
            var sb = new StringBuilder();
            // activeSelf is checked, not activeInHierarchy, so a panel counts as open by its own
            // flag.
            var panels = PanelManager.Instance.panels.Where(p => p.gameObject.activeSelf).Select(p => p.gameObject).ToList();
            sb.AppendLine("screens: " + string.Join(" ", panels.Select(p => p.name)));
            var popups = PanelManager.Instance.popupController;
            if (popups.gameObject.activeSelf)
            {
                // While the popup controller is shown, its first active popup joins the panel
                // list, so its texts, values and buttons are reported with the screens.
                var shown = popups.popups.First(p => p.activeSelf);
                sb.AppendLine("popup: " + shown.name);
                panels.Add(shown);
            }
            // Disabled and empty texts are left out, and each entry reads name=text.
            var texts = panels.SelectMany(p => p.GetComponentsInChildren<Text>()).Where(t => t.enabled && t.text != "").Select(t => $"{t.name}={t.text}");
            sb.AppendLine("texts: " + string.Join(", ", texts));
            // Sliders print with two decimals. Animators appear when they have a state or are
            // disabled, and a disabled one shows as "stopped".
            var values = panels.SelectMany(p => p.GetComponentsInChildren<Slider>()).Select(s => $"{s.name}={s.value:0.00}")
                .Concat(panels.SelectMany(p => p.GetComponentsInChildren<Animator>()).Where(x => x.CurrentState != "" || !x.enabled)
                    .Select(x => $"{x.name}:{(x.enabled ? x.CurrentState : "stopped")}"));
            sb.AppendLine("shows: " + string.Join(", ", values));
            // "(Clone)" is stripped, so the listed names are ones that click accepts.
            sb.AppendLine("buttons: " + string.Join(" ", panels.SelectMany(p => p.GetComponentsInChildren<Button>()).Select(b => b.name.Replace("(Clone)", ""))));
            var level = Game.Inst.CurrentLevelSegment;
            // The level line appears only while a segment is in play; the player shows as "none"
            // when there is no instance.
            if (level)
                sb.AppendLine($"level: {level.name} started={Game.LevelStarted} lead={Game.LeadLeft:0.00} lines={DrawingManager.Inst.LineInstances.Count} " +
                              $"balls={DrawingManager.Inst.BallInstances.Count} player={(Game.PlayerInstance ? Game.PlayerInstance.transform.position.ToString() : "none")}");
            // Only entries logged since the previous Report are printed; logShown then moves to
            // the end.
            foreach (var entry in Host.Log.Skip(logShown)) sb.AppendLine("log: " + entry);
            logShown = Host.Log.Count;
            return sb.ToString();
        }

        /// <summary>The active objects of the level in play, the drawn lines and balls and the player, one line each.</summary>
        public static string Look()
        {
            // Gathers the level's whole hierarchy plus drawn lines, balls and the player. Distinct
            // keeps each object once if it was gathered twice.
            var level = Game.Inst.CurrentLevelSegment;
            if (!level) return "no level in play\n";
            var sb = new StringBuilder();
            var objects = level.GetComponentsInChildren<Transform>().Select(t => t.gameObject).ToList();
            objects.AddRange(DrawingManager.Inst.LineInstances.Select(l => l.gameObject).Concat(DrawingManager.Inst.BallInstances.Select(b => b.gameObject)));
            if (Game.PlayerInstance) objects.Add(Game.PlayerInstance.gameObject);
            foreach (var g in objects.Distinct())
            {
                var t = g.transform;
                sb.Append($"{g.name.Replace("(Clone)", "")} {t.position}");
                // Extras print only when they say something: rotation when nonzero, facing=left
                // when x scale is negative, body details, sprite name, and a line's end points
                // when it has at least two.
                if (t.eulerAngles.z != 0) sb.Append($" rotation={t.eulerAngles.z:0.0}");
                if (t.lossyScale.x < 0) sb.Append(" facing=left");
                if (g.GetComponent<Rigidbody2D>() is Rigidbody2D rb)
                    sb.Append($" body={rb.bodyType}{(rb.simulated ? "" : ",unsimulated")} velocity={rb.velocity}");
                if (g.GetComponent<SpriteRenderer>() is SpriteRenderer sr && sr.sprite) sb.Append($" sprite={sr.sprite.name}");
                if (g.GetComponent<LineRenderer>() is LineRenderer lr && lr.positionCount > 1)
                    sb.Append($" line={lr.GetPosition(0)}..{lr.GetPosition(lr.positionCount - 1)}");
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }

    public static class Program
    {
        public static void Main()
        {
            var driver = new Driver();
            Console.WriteLine("Type a command (" + Driver.Help + ")");
            Console.Write(driver.Report());
            string line;
            // The loop ends when input ends (ReadLine gives null) or once
            // Application.QuitRequested is set.
            while ((line = Console.ReadLine()) != null && !Application.QuitRequested)
            {
                Console.WriteLine("> " + line);
                // Only argument, index and format errors from bad commands are caught and printed
                // after "?"; any other exception ends the program.
                try { Console.Write(driver.Run(line)); }
                catch (Exception ex) when (ex is ArgumentException || ex is IndexOutOfRangeException || ex is FormatException)
                {
                    Console.WriteLine("? " + ex.Message);
                }
                // Run already saved on quit, so this returns without calling Quit a second time.
                if (line.Trim() == "quit") return;
            }
            // Reached at end of input or on a quit request, and saves PlayerPrefs as quitting
            // would.
            driver.Quit();
        }
    }
}
