/*
 * Boots the game without a player and drives it one text command at a time, the same path for the
 * console and the tests. Start clears the engine and the game's static caches, hooks the scene and
 * prefab builders, boots, renews UniTask's player loop and loads the title; Run is meant to follow
 * it. Run splits a line, finds the named control through Active, which honours the top UI layer's
 * blocker, and acts on it through the control's own event path. It then runs SettleFrames so the
 * game's reactions land before the answer. Show reads the scene back as text, and each line
 * Engine.Logged raises goes into Log from construction until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Veldarex.Ixveto.Utility;

namespace HoloParade.Host
{
    // One run of the game on the engine stand-in, driven by typed commands (the same for the console and the tests).
    public sealed class Game : IDisposable
    {
        /// <summary>
        /// Frames run after each acting command and after the title loads, so handlers' follow-up
        /// work and layer changes show in the answer and in the next Show.
        /// </summary>
        const int SettleFrames = 6;
        /// <summary>
        /// Also the source of usage hints: Arg picks the entry starting with the command word and a
        /// space, so a bare "slide" answers "usage: slide NAME VALUE".
        /// </summary>
        public const string Commands = "click NAME [N], type NAME TEXT, slide NAME VALUE, select NAME INDEX, toggle NAME, key KEY [SECONDS], mouse X Y, tap, wait SECONDS, show, quit";

        readonly List<string> log = new List<string>();
        bool quit;

        public IReadOnlyList<string> Log => log;
        /// <summary>
        /// True once "quit" runs or game code asks the engine to quit; Program stops reading input
        /// then.
        /// </summary>
        public bool Ended => quit || Engine.QuitRequested;

        public Game(bool echo)
        {
            // EchoLogs and Logged belong to Engine, not to this instance, so two live Games share
            // the echo setting and both collect every line.
            Engine.EchoLogs = echo;
            Engine.Logged += log.Add;
        }

        /// <summary>
        /// Removes the same method-group delegate the constructor added; without it the engine
        /// keeps appending to this log after the Game is gone.
        /// </summary>
        public void Dispose() => Engine.Logged -= log.Add;

        public void Start(string saveDir)
        {
            Engine.Reset();
            ForgetStaticCaches();
            Directory.CreateDirectory(saveDir);
            Engine.SetPersistentDataPath(saveDir);
            Engine.SceneBuilder = Scenes.Build;
            Engine.PrefabProvider = Scenes.Prefab;
            // Only paths starting with Const.RESOURCE_BGM_DIR are typed as AudioClip; "Bgm/x"
            // gives AudioClip, any other path null.
            Engine.AssetType = path => path.StartsWith(Const.RESOURCE_BGM_DIR) ? typeof(AudioClip) : null;
            Engine.Boot();
            var loop = UnityEngine.LowLevel.PlayerLoop.GetDefaultPlayerLoop();
            Cysharp.Threading.Tasks.PlayerLoopHelper.Initialize(ref loop);
            Engine.LoadScene(Veldarex.Ixveto.Utility.Scenes.Name.Title.ToString());
            Engine.RunFrames(SettleFrames);
        }

        // A new run starts as a new process would: no async work of the last run is left in the player loop (UniTask's runners
        // are made anew), and the game's static caches hold no save object or engine object of the last run.
        static void ForgetStaticCaches()
        {
            foreach (var type in typeof(SaveDataManager).Assembly.GetTypes())
            {
                // Static fields of an open generic type cannot be read or written through
                // reflection, so such types are skipped.
                if (type.ContainsGenericParameters) continue;
                // DeclaredOnly visits each static field once, on its declaring type. Const and
                // readonly fields are left alone, and only fields typed UsrSaveData or a
                // UnityEngine.Object type are set to null; a static int or list keeps its value
                // across runs.
                foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsLiteral && (f.FieldType == typeof(UsrSaveData) || typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)))
                        f.SetValue(null, null);
            }
        }

        public string Run(string line)
        {
            // At most three words: command, name, and the rest kept whole, so "type Code AB CD"
            // types the text "AB CD".
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            try
            {
                // A missing word throws Refused carrying the Commands entry for this command,
                // matched case-insensitively.
                string Arg(int i) => i < words.Length ? words[i]
                    : throw new Refused("usage: " + Commands.Split(", ").FirstOrDefault(c => c.StartsWith(words[0] + " ", StringComparison.OrdinalIgnoreCase)));
                switch (words[0].ToLowerInvariant())
                {
                    // N is optional and defaults to 1; Count accepts 0, which Click then turns
                    // down.
                    case "click": return Click(Arg(1), words.Length > 2 ? Count(words[2]) : 1);
                    case "type": return Type(Arg(1), words.Length > 2 ? words[2] : "");
                    // The answer reads the value back after setting it, so it shows what the
                    // slider kept.
                    case "slide": return Input<Slider>(Arg(1), s => s.value = Number(Arg(2)), s => "slid " + s.name + " to " + s.value);
                    case "select": return Select(Arg(1), Count(Arg(2)));
                    // Toggling goes through OnPointerClick, the path a mouse click takes, rather
                    // than setting isOn.
                    case "toggle": return Input<Toggle>(Arg(1), t => t.OnPointerClick(LeftClick()), t => t.name + " is " + (t.isOn ? "on" : "off"));
                    case "key":
                        if (!Enum.TryParse<KeyCode>(Arg(1), true, out var key)) return "Unknown key: " + words[1];
                        if (words.Length > 2)
                        {
                            // With a duration the key is held while the engine runs that long,
                            // then released and settled, e.g. "key RightArrow 1.5".
                            float seconds = Number(words[2]);
                            Engine.HoldKey(key, true);
                            Engine.RunFor(seconds);
                            Engine.HoldKey(key, false);
                            return Settle("held " + key + " for " + words[2] + " s");
                        }
                        Engine.PressKey(key);
                        return Settle("pressed " + key);
                    case "mouse":
                        // Arg(2) runs before words[2] is read for the answer, so a missing Y ends
                        // in the usage line rather than an index error.
                        Engine.SetMouse(new Vector3(Number(Arg(1)), Number(Arg(2)), 0f));
                        return Settle("mouse at " + words[1] + " " + words[2]);
                    case "tap":
                        Engine.Click();
                        return Settle("tapped at " + UnityEngine.Input.mousePosition.x + " " + UnityEngine.Input.mousePosition.y);
                    case "wait":
                        Engine.RunFor(Number(Arg(1)));
                        return "waited " + words[1] + " s";
                    case "show": return Show();
                    case "quit": quit = true; return "bye";
                    default: return "Unknown command: " + words[0] + ". Commands: " + Commands;
                }
            }
            catch (Refused e)
            {
                return e.Message;
            }
            catch (Exception e)
            {
                // As in Unity, an exception thrown by the game's handler is logged and the program goes on.
                Debug.LogException(e);
                // The exception is both logged and answered, and the run stays usable for the next
                // command.
                return "Error: " + e.Message;
            }
        }

        // A command turned down before it acts (wrong words, a covered control); its message is the answer.
        sealed class Refused : Exception
        {
            public Refused(string message) : base(message) { }
        }

        /// <summary>
        /// The invariant culture makes "0.5" a half under any locale; exponents such as "1e-1" are
        /// accepted.
        /// </summary>
        static float Number(string s) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : throw new Refused("Not a number: " + s);
        static int Count(string s) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) && v >= 0 ? v : throw new Refused("Not a whole number: " + s);
        static PointerEventData LeftClick() => new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };

        string Settle(string answer)
        {
            Engine.RunFrames(SettleFrames);
            return answer;
        }

        // The active controls of that name that input reaches: while a UI layer shows, its raycast blocker lets through only the
        // top layer's controls and those of a canvas the scene draws above the layers (a higher sorting order).
        static List<T> Active<T>(string name) where T : Component
        {
            var all = UnityEngine.Object.FindObjectsOfType<T>().Where(c => c.name == name).ToList();
            var layers = UnityEngine.Object.FindObjectOfType<UiLayerManager>();
            var top = layers?.GetCurrentLayer();
            if (top == null || !top.activeInHierarchy) return all;
            // Reached means under the top layer, or on a canvas sorted above the layer manager's;
            // with the manager's canvas at 10, a control at 20 is reached, one at 10 or without a
            // canvas (0) is not.
            var reached = all.Where(c => c.transform.IsChildOf(top.transform) || SortingOrder(c) > SortingOrder(layers)).ToList();
            // Refuses only when matches exist but all are covered; no match at all returns the
            // empty list so the caller can say none was found.
            return reached.Count > 0 || all.Count == 0 ? reached : throw new Refused(name + " is covered by the layer " + Plain(top.name));
        }

        static int SortingOrder(Component c) => c.gameObject.GetComponentInParent<Canvas>(false)?.sortingOrder ?? 0;

        string Click(string name, int n)
        {
            if (n < 1) return "N counts from 1";
            var all = Active<Button>(name);
            var ready = all.Where(b => b.IsActive() && b.IsInteractable()).ToList();
            if (all.Count == 0) return "No active button named " + name + ". Try: show";
            // Tells disabled buttons apart from too few ready ones: N 3 with two ready answers
            // "Only 2 interactable NAME".
            if (ready.Count < n) return ready.Count == 0 ? name + " is not interactable" : "Only " + ready.Count + " interactable " + name;
            ready[n - 1].OnPointerClick(LeftClick());
            return Settle("clicked " + name);
        }

        string Input<T>(string name, Action<T> act, Func<T, string> answer) where T : Selectable
        {
            var c = Active<T>(name).FirstOrDefault(s => s.IsActive() && s.IsInteractable());
            if (c == null) return "No active, interactable " + typeof(T).Name + " named " + name;
            act(c);
            return Settle(answer(c));
        }

        string Type(string name, string text)
        {
            // The field is activated before the text is set and deactivated after, as a typed
            // entry would be; the answer reads the text back, so changes made by value-changed
            // handlers show.
            return Input<TMP_InputField>(name, f => { f.ActivateInputField(); f.text = text; f.DeactivateInputField(); }, f => f.name + " = \"" + f.text + "\"");
        }

        string Select(string name, int index)
        {
            return Input<TMP_Dropdown>(name, d => d.value = index, d => d.name + " = " + d.value + Option(d.options.ElementAtOrDefault(d.value)?.text));
        }

        static string Option(string text) => text == null ? "" : " (" + text + ")";

        public string Show()
        {
            var sb = new StringBuilder();
            sb.Append("scene: ").AppendLine(SceneManager.GetActiveScene().name);
            var layers = UnityEngine.Object.FindObjectsOfType<UiLayer>().Select(l => Plain(l.name)).ToList();
            sb.Append("layers: ").AppendLine(layers.Count == 0 ? "none" : string.Join(" > ", layers));
            sb.AppendLine("texts:");
            foreach (var t in UnityEngine.Object.FindObjectsOfType<Graphic>().Where(g => g.IsActive()))
            {
                if (t is TMP_Text tmp) sb.Append("  ").Append(t.name).Append(": ").AppendLine(tmp.text);
                else if (t is Text text) sb.Append("  ").Append(t.name).Append(": ").AppendLine(text.text);
            }
            // " [x]" marks buttons that are disabled or not interactable, the ones click would
            // turn down.
            var buttons = UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.gameObject.activeInHierarchy)
                .Select(b => b.name + (b.IsActive() && b.IsInteractable() ? "" : " [x]"));
            sb.Append("buttons: ").AppendLine(string.Join(", ", buttons));
            var inputs = UnityEngine.Object.FindObjectsOfType<Selectable>().Where(s => s.gameObject.activeInHierarchy).Select(Value).Where(v => v != null);
            if (inputs.Any()) sb.Append("inputs: ").AppendLine(string.Join(", ", inputs));
            var bars = UnityEngine.Object.FindObjectsOfType<ProgressBarPro>().Select(b => b.name + "=" + b.Value.ToString("0.##", CultureInfo.InvariantCulture));
            if (bars.Any()) sb.Append("bars: ").AppendLine(string.Join(", ", bars));
            var images = UnityEngine.Object.FindObjectsOfType<Image>()
                .Where(i => i.IsActive() && i.color.a > 0f && i.GetComponent<Selectable>() == null).Select(i => i.name);
            if (images.Any()) sb.Append("images: ").AppendLine(string.Join(", ", images));
            var spines = UnityEngine.Object.FindObjectsOfType<Spine.Unity.SkeletonAnimation>().Select(k => Animations(k, k.AnimationState, k.skeleton))
                .Concat(UnityEngine.Object.FindObjectsOfType<Spine.Unity.SkeletonGraphic>().Where(g => g.IsActive()).Select(g => Animations(g, g.AnimationState, g.Skeleton)))
                .Where(x => x != null);
            if (spines.Any()) sb.Append("animations: ").AppendLine(string.Join(", ", spines));
            return sb.ToString().TrimEnd();
        }

        // name=animation+animation of each track playing, and the skin where one is set; null while nothing plays.
        static string Animations(Component c, Spine.AnimationState state, Spine.Skeleton skeleton)
        {
            // Probes tracks 0 to 127 and skips empty ones: Standby on track 0 and Mouth/Nico on
            // track 1 give "Name=Standby+Mouth/Nico".
            var playing = Enumerable.Range(0, 128).Select(i => state.GetCurrent(i)?.Animation.Name).Where(n => n != null).ToList();
            return playing.Count == 0 ? null : c.name + "=" + string.Join("+", playing) + Option(skeleton?.Skin?.Name);
        }

        static string Value(Selectable s) => s switch
        {
            Slider x => x.name + "=" + x.value.ToString(CultureInfo.InvariantCulture),
            Toggle x => x.name + "=" + (x.isOn ? "on" : "off"),
            TMP_InputField x => x.name + "=\"" + x.text + "\"",
            TMP_Dropdown x => x.name + "=" + x.value + Option(x.options.ElementAtOrDefault(x.value)?.text),
            _ => null,
        };

        /// <summary>
        /// Strips the seven characters of "(Clone)": "ULConfig(Clone)" becomes "ULConfig".
        /// </summary>
        static string Plain(string name) => name.EndsWith("(Clone)", StringComparison.Ordinal) ? name.Substring(0, name.Length - 7) : name;
    }
}
