// Stand-in for the device: a touch screen and display driven by typed lines (screen, tap, drag, type, back, push, link, wait, quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Handset
    {
        static readonly Queue<string> lines = new Queue<string>();
        static IEnumerator<bool> running;
        public static int KeyboardHeight { get { return 0; } }

        /// <summary>Every line the device shows (also printed): tests read them here.</summary>
        public static event Action<string> Shown;

        /// <summary>What the device shows outside the game's screen: a page, a composer, an ad, a notification.</summary>
        public static void Show(string line)
        {
            Console.WriteLine("[device] " + line);
            if (Shown != null) Shown(line);
        }

        public static void Type(string line) { lock (lines) lines.Enqueue(line); }

        internal static void BeginFrame()
        {
            if (running == null)
            {
                string line;
                lock (lines) { if (lines.Count == 0) return; line = lines.Dequeue(); }
                running = Run(line.Trim()).GetEnumerator();
            }
            try
            {
                if (!running.MoveNext()) running = null;
            }
            catch (Exception e) { Console.WriteLine("[device] error: " + e.Message); running = null; }
        }

        static IEnumerable<bool> Run(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length > 0 ? words[0] : "";
            string rest = words.Length > 1 ? words[1] : "";
            switch (verb)
            {
                case "":
                    break;
                case "screen":
                    Console.Write(Describe());
                    break;
                case "wait":
                    float until = Time.realtimeSinceStartup + float.Parse(rest, CultureInfo.InvariantCulture);
                    while (Time.realtimeSinceStartup < until) yield return true;
                    break;
                case "tap":
                    foreach (bool b in Tap(Find(rest))) yield return b;
                    break;
                case "drag":
                    {
                        string[] a = rest.Split(' ');
                        var target = new Vector2(float.Parse(a[1], CultureInfo.InvariantCulture), float.Parse(a[2], CultureInfo.InvariantCulture));
                        foreach (bool b in Drag(Find(a[0]), target)) yield return b;
                    }
                    break;
                case "type":
                    {
                        string[] a = rest.Split(new[] { ' ' }, 2);
                        foreach (bool b in TypeText(a[0], a.Length > 1 ? a[1] : "")) yield return b;
                    }
                    break;
                case "back":
                    if (!BlankAd.Back()) Input.keysNext.Add(KeyCode.Escape);
                    yield return true;
                    break;
                case "push":
                    var payload = MiniJsonObject(rest);
                    Show("push received " + rest);
                    Prime31.GoogleCloudMessagingManager.Deliver(payload);
                    break;
                case "link":
                    var parameters = rest.Split(' ').Where(p => p.Contains("=")).ToDictionary(p => p.Split('=')[0], p => (object)p.Substring(p.IndexOf('=') + 1));
                    Show("link opened " + rest);
                    com.branchmetrics.Branch.OpenLink(parameters);
                    break;
                case "home":
                    // Only OnApplicationPause is broadcast here for going to the background and
                    // coming back; on a mobile device Unity also sends OnApplicationFocus to
                    // behaviours.
                    Engine.Broadcast("OnApplicationPause", true);
                    Show("app in background");
                    break;
                case "return":
                    Engine.Broadcast("OnApplicationPause", false);
                    Show("app in foreground");
                    break;
                case "quit":
                    Engine.Quit();
                    break;
                default:
                    Show("unknown line: " + line);
                    break;
            }
        }

        static Dictionary<string, object> MiniJsonObject(string json)
        {
            var d = new Dictionary<string, object>();
            using (var doc = System.Text.Json.JsonDocument.Parse(json))
                foreach (var p in doc.RootElement.EnumerateObject())
                    d[p.Name] = p.Value.ValueKind == System.Text.Json.JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
            return d;
        }

        // ------------------------------------------------------------ touches
        static tk2dUIItem Find(string name)
        {
            int index = 1;
            int hash = name.LastIndexOf('#');
            if (hash > 0) { index = int.Parse(name.Substring(hash + 1)); name = name.Substring(0, hash); }
            var matches = Ordered().Where(g => g.name == name).Select(ItemOf).Where(i => i != null).ToList();
            if (matches.Count < index) throw new Exception("nothing to touch named " + name);
            return matches[index - 1];
        }

        static tk2dUIItem ItemOf(GameObject g)
        {
            var input = g.GetComponent<TextInput>();
            tk2dUIItem item = input != null && input.selectionUIItem != null ? input.selectionUIItem : g.GetComponent<tk2dUIItem>();
            return item != null && item.isActiveAndEnabled ? item : null;
        }

        static Vector2 ScreenPoint(Component c)
        {
            Camera cam = Camera.main;
            return cam == null ? Vector2.zero : (Vector2)cam.WorldToScreenPoint(c.transform.position);
        }

        static IEnumerable<bool> Tap(tk2dUIItem item)
        {
            Vector2 at = ScreenPoint(item);
            SetTouch(TouchPhase.Began, at, Vector2.zero);
            tk2dUIManager.Instance.Pressed(item, TouchOf(at, Vector2.zero, TouchPhase.Began));
            yield return true;
            SetTouch(TouchPhase.Ended, at, Vector2.zero);
            item.UpdateTouch(TouchOf(at, Vector2.zero, TouchPhase.Ended));
            tk2dUIManager.Instance.Released(item, true);
            yield return true;
            Input.touch = null;
        }

        static IEnumerable<bool> Drag(tk2dUIItem item, Vector2 target)
        {
            Vector2 start = ScreenPoint(item), at = start;
            SetTouch(TouchPhase.Began, at, Vector2.zero);
            tk2dUIManager.Instance.Pressed(item, TouchOf(at, Vector2.zero, TouchPhase.Began));
            yield return true;
            const int steps = 20;
            for (int i = 1; i <= steps; i++)
            {
                Vector2 next = Vector2.Lerp(start, target, i / (float)steps);
                SetTouch(TouchPhase.Moved, next, next - at);
                item.UpdateTouch(TouchOf(next, next - at, TouchPhase.Moved));
                at = next;
                yield return true;
            }
            SetTouch(TouchPhase.Ended, at, Vector2.zero);
            item.UpdateTouch(TouchOf(at, Vector2.zero, TouchPhase.Ended));
            tk2dUIManager.Instance.Released(item, false);
            yield return true;
            Input.touch = null;
        }

        static IEnumerable<bool> TypeText(string name, string text)
        {
            TouchScreenKeyboard.Current = null;
            foreach (bool b in Tap(Find(name))) yield return b;
            TouchScreenKeyboard keyboard = TouchScreenKeyboard.Current;
            if (keyboard == null) { Show("no keyboard opened on " + name); yield break; }
            keyboard.text = text;
            Input.inputString = text;
            keyboard.done = true;
            float until = Time.realtimeSinceStartup + 1.2f;
            while (Time.realtimeSinceStartup < until) yield return true;
        }

        static void SetTouch(TouchPhase phase, Vector2 position, Vector2 delta)
        {
            Input.touch = new Touch { fingerId = 0, phase = phase, position = position, deltaPosition = delta, deltaTime = Time.deltaTime, tapCount = 1 };
        }
        static tk2dUITouch TouchOf(Vector2 position, Vector2 delta, TouchPhase phase) { return new tk2dUITouch(phase, 0, position, delta, Time.deltaTime); }

        // ------------------------------------------------------------ display
        static IEnumerable<GameObject> Ordered()
        {
            var all = new List<GameObject>();
            foreach (GameObject root in Engine.LiveObjects().Where(g => g.transform.parent == null)) Walk(root, all);
            return all;
        }
        static void Walk(GameObject g, List<GameObject> all)
        {
            if (!g.activeInHierarchy) return;
            all.Add(g);
            foreach (Transform c in g.transform.children.ToArray()) Walk(c.gameObject, all);
        }

        /// <summary>The named sprites drawn on an object and its own children (e.g. a tile's face and pips).</summary>
        static IEnumerable<string> Sprites(Transform t)
        {
            return new[] { t }.Concat(t.children.Where(c => c.gameObject.activeSelf && c.GetComponent<tk2dUIItem>() == null))
                .Select(c => c.GetComponent<tk2dBaseSprite>()).Where(s => s != null && s.spriteName != "").Select(s => s.spriteName);
        }

        /// <summary>What `screen` prints: the top view controllers, then each shown label, button, input and toggle.</summary>
        public static string Describe()
        {
            var s = new StringBuilder();
            foreach (NavigationController nav in Object.FindObjectsOfType<NavigationController>())
                if (nav.CurrentViewController != null) s.AppendLine("view: " + nav.CurrentViewController.GetType().Name + " (" + nav.CurrentViewController.name + ")");
            foreach (ViewController shown in Object.FindObjectsOfType<ViewController>())
                if (shown.GetComponentInParent<NavigationController>() == null) s.AppendLine("view: " + shown.GetType().Name + " (" + shown.name + ")");
            foreach (GameObject g in Ordered())
            {
                string what = null;
                var label = g.GetComponent<Label>();
                var input = g.GetComponent<TextInput>();
                var sprite = g.GetComponent<tk2dBaseSprite>();
                if (input != null) what = "input \"" + input.Text + "\"";
                else if (g.GetComponent<Button>() != null || g.GetComponent<tk2dUIItem>() != null)
                {
                    var text = g.GetComponentsInChildren<Label>().Select(l => l.text).FirstOrDefault(t => !string.IsNullOrEmpty(t));
                    what = (g.GetComponent<Button>() != null ? "button" : "item") + (text == null ? "" : " \"" + text + "\"");
                    if (g.GetComponent<Button>() != null && g.GetComponent<Button>().State == Button.StateType.ToggledOn) what += " selected";
                    var toggle = g.GetComponent<Toggle>();
                    if (toggle != null) what += " state " + toggle.State;
                    var sw = g.GetComponent<Switch>();
                    if (sw != null) what += sw.IsOn ? " on" : " off";
                    var slider = g.GetComponent<Slider>();
                    if (slider != null) what += " value " + slider.Value.ToString("0.00", CultureInfo.InvariantCulture);
                    string drawn = string.Join(" ", Sprites(g.transform));
                    if (drawn != "") what += " [" + drawn + "]";
                }
                else if (label != null && !string.IsNullOrEmpty(label.text) && g.GetComponentInParent<Button>() == null) what = "label \"" + label.text + "\"";
                else if (sprite != null && sprite.spriteName != "" && g.GetComponentInParent<tk2dUIItem>() == null) what = "sprite \"" + sprite.spriteName + "\"";
                if (what == null) continue;
                Vector2 p = ScreenPoint(g.transform);
                bool off = p.x < 0 || p.y < 0 || p.x > Screen.width || p.y > Screen.height;
                s.AppendLine(string.Format(CultureInfo.InvariantCulture, "  {0} {1} ({2:F0}, {3:F0}){4}", what, g.name, p.x, p.y, off ? " off-screen" : ""));
            }
            return s.ToString();
        }
    }
}
