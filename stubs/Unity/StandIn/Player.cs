// Stand-in for the Unity player's screen and touch on the phone (no Unity counterpart): reads commands, feeds touches and UI pointer events, runs frames, prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace StandIn
{
    public sealed class Player
    {
        private readonly TextReader input;
        private readonly List<Func<string>> views = new List<Func<string>>();
        private readonly List<Func<string, Vector2?>> pointNames = new List<Func<string, Vector2?>>();
        private const int SwipeSteps = 10;
        private const int StepRestFrames = 18;

        public Player(TextReader input) { this.input = input; }

        // A view printed at the end of `look` (null or "" prints nothing).
        public void RegisterView(Func<string> view) => views.Add(view);

        // Resolves a point name of press/move/drag to a screen point (null when the name is not its own).
        public void RegisterPointNames(Func<string, Vector2?> resolver) => pointNames.Add(resolver);

        // Settles the started scene for 1 s, then runs the input's commands until quit, its end or the app's end.
        public void Run()
        {
            if (!World.Ended) World.Run(1);
            string line;
            while (!World.Ended && input != null && (line = input.ReadLine()) != null) Execute(line);
            if (!World.Ended) World.End();
        }

        // Runs one command line; false once the app has ended (quit, back on the main screen...).
        public bool Execute(string commandLine)
        {
            var line = (commandLine ?? "").Trim();
            if (line.Length == 0 || line.StartsWith("#") || World.Ended) return !World.Ended;
            int sp = line.IndexOf(' ');
            string cmd = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant(), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            switch (cmd)
            {
                case "look": Look(); break;
                case "click": Click(Unquote(rest)); break;
                case "press": if (Point(rest) is Vector2 p) { Device.Press(p); Frames(3); } break;
                case "move": if (Point(rest) is Vector2 m) { Device.Move(m); Follow(rest); } break;
                case "release": Device.Release(); World.Run(1); break;
                case "drag": Drag(rest); break;
                case "swipe": Swipe(rest); break;
                // An open native dialog takes the back key, as on Android.
                case "back": if (!NativeDialog.Cancel()) Device.Key(KeyCode.Escape); World.Run(1); break;
                case "wait":
                    if (float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var s) && s >= 0) World.Run(s);
                    else World.Print("unknown command: " + line + " (wait <seconds>)");
                    break;
                case "quit": World.End(); break;
                default: World.Print("unknown command: " + line); break;
            }
            return !World.Ended;
        }

        private static void Frames(int n) { for (int i = 0; i < n && !World.Ended; i++) World.Step(); }

        private static string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;

        // ---- points ----

        // The 3 frames after a move, the finger stays on what a name names, as an eye and finger follow it (a turning cube).
        private void Follow(string name)
        {
            for (int i = 0; i < 3 && !World.Ended; i++)
            {
                World.Step();
                Vector2? v = null;
                foreach (var r in pointNames) { try { v = v ?? r(name); } catch (Exception) { } }
                if (i < 2 && v.HasValue) Device.Move(v.Value);
            }
        }

        private Vector2? Point(string p)
        {
            var m = Regex.Match(p, @"^\s*(-?[\d.]+)\s*,\s*(-?[\d.]+)\s*$");
            if (m.Success && float.TryParse(m.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                && float.TryParse(m.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                return new Vector2(x, y);
            foreach (var r in pointNames)
            {
                Vector2? v = null;
                try { v = r(p); }
                catch (Exception e) { Debug.LogException(e); }
                if (v.HasValue) return v;
            }
            World.Print("unknown point: " + p);
            return null;
        }

        private void Drag(string rest)
        {
            var names = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (names.Length == 0) { World.Print("unknown command: drag (drag <point> <point> ...)"); return; }
            var points = new List<Vector2>();
            foreach (var n in names)
            {
                var p = Point(n);
                if (p == null) return;
                points.Add(p.Value);
            }
            Device.Press(points[0]);
            Frames(3);
            // Each later point is found again when the finger gets there: what it names may have moved (a turning cube).
            // The finger then rests there past the game's 0.3 s quick-finger corrections (GameCube), so the drag draws
            // the route it names.
            for (int i = 1; i < names.Length; i++) { Device.Move(Point(names[i]) ?? points[i]); Follow(names[i]); Frames(StepRestFrames); }
            Device.Release();
            World.Run(1);
        }

        // ---- screen geometry and visibility ----

        private struct Box
        {
            public float x0, y0, x1, y1;
            public Box(float x0, float y0, float x1, float y1) { this.x0 = x0; this.y0 = y0; this.x1 = x1; this.y1 = y1; }
            public Vector2 Centre => new Vector2((x0 + x1) / 2, (y0 + y1) / 2);

            static bool Axis(float a0, float a1, float b0, float b1, out float c0, out float c1)
            {
                c0 = Math.Max(a0, b0); c1 = Math.Min(a1, b1);
                // Overlapping by more than a hair; a zero-size rect counts when it lies inside the other.
                return c1 - c0 > 0.01f || (c1 >= c0 - 0.001f && (a1 - a0 < 0.001f || b1 - b0 < 0.001f));
            }

            public bool Intersect(Box o, out Box r)
            {
                bool ok = Axis(x0, x1, o.x0, o.x1, out var a, out var b) & Axis(y0, y1, o.y0, o.y1, out var c, out var d);
                r = new Box(a, c, Math.Max(a, b), Math.Max(c, d));
                return ok;
            }
        }

        // Screen rect of a UI object: the canvas laid at the screen centre, scaled by its scaleFactor; the object at the
        // sum of its own and its parents' local positions below the canvas, its sizeDelta around that point.
        private static Box ScreenBox(Transform t, Canvas canvas)
        {
            float k = canvas.scaleFactor > 0 ? canvas.scaleFactor : 1;
            var pos = RectTransform.SumPositions(t, canvas.transform);
            var size = t is RectTransform rt ? rt.sizeDelta : Vector2.zero;
            float cx = Screen.width / 2f + pos.x * k, cy = Screen.height / 2f + pos.y * k;
            return new Box(cx - size.x * k / 2, cy - size.y * k / 2, cx + size.x * k / 2, cy + size.y * k / 2);
        }

        // Visible = active under an enabled canvas, not faded out by a CanvasGroup (alpha 0) nor scaled to nothing, and its rect at least partly
        // on the screen and inside the viewport of every ScrollRect it sits in; `shown` is the part that shows.
        private static bool Visible(GameObject go, out Box shown)
        {
            shown = default;
            if (go == null || !go.activeInHierarchy) return false;
            var canvas = Canvas.RootOf(go.transform);
            if (canvas == null) return false;
            var box = new Box(0, 0, Screen.width, Screen.height);
            if (!ScreenBox(go.transform, canvas).Intersect(box, out box)) return false;
            for (var t = go.transform; t != null; t = t.parent)
            {
                if (t.localScale.x == 0 || t.localScale.y == 0) return false;
                foreach (var c in t.gameObject.ComponentsInternal)
                {
                    if (c is Canvas cv && !cv.enabled) return false;
                    if (c is CanvasGroup g && g.enabled && g.alpha <= 0.01f) return false;
                    if (c is ScrollRect sr && sr.View != null && IsUnder(go.transform, sr.View)
                        && !ScreenBox(sr.View, canvas).Intersect(box, out box)) return false;
                }
                if (ReferenceEquals(t, canvas.transform)) break;
            }
            shown = box;
            return true;
        }

        private static bool IsUnder(Transform t, Transform above)
        {
            for (; t != null; t = t.parent) if (ReferenceEquals(t, above)) return true;
            return false;
        }

        private static List<GameObject> Tree(GameObject go)
        {
            var list = new List<GameObject>();
            void Add(GameObject g)
            {
                if (g == null || !g.activeSelf) return;
                list.Add(g);
                foreach (var c in g.transform.ChildrenInternal.ToList()) Add(c.gameObject);
            }
            Add(go);
            return list;
        }

        private static bool On(Component c) => !(c is Behaviour b) || b.enabled;

        private static readonly Regex RichTags = new Regex(@"</?(b|i|size|material|quad)(=[^>]*)?>|<color=(#[0-9A-Fa-f]{3,8}|[a-z]+)>|</color>");

        // The text as the screen shows it: rich-text tags dropped (a colour that is not #hex or a name shows as typed), one line.
        private static string Shown(Text t)
        {
            var s = t.supportRichText ? RichTags.Replace(t.text, "") : t.text;
            return s.Replace("\r\n", "\n").Replace("\n", "\\n");
        }

        private static string ButtonLabel(Button b)
        {
            var t = Tree(b.gameObject).SelectMany(g => g.ComponentsInternal.OfType<Text>()).FirstOrDefault(x => x.enabled && x.text.Length > 0);
            return t == null ? "" : Shown(t);
        }

        // ---- look ----

        private void Look()
        {
            foreach (var root in World.Roots.ToList())
                foreach (var go in Tree(root))
                {
                    bool ui = Canvas.RootOf(go.transform) != null;
                    if (ui && !Visible(go, out _)) continue;
                    foreach (var c in go.ComponentsInternal.ToList())
                    {
                        if (!On(c)) continue;
                        if (c is TMPro.TextMeshPro tmp && !string.IsNullOrEmpty(tmp.text))
                            World.Print($"Label {go.name}: {tmp.text.Replace("\n", "\\n")}");
                        if (!ui) continue;
                        if (c is Text text && text.text.Length > 0) World.Print($"Text {go.name}: {Shown(text)}");
                        else if (c is Image img && img.sprite != null) World.Print($"Image {go.name}: {img.sprite.name}");
                        else if (c is Button b) World.Print($"Button {go.name} \"{ButtonLabel(b)}\"" + (b.interactable ? "" : " (disabled)"));
                    }
                }
            if (NativeDialog.Title != null)
            {
                var title = NativeDialog.Title.Length > 0 ? NativeDialog.Title + ": " : "";
                World.Print($"Dialog: {title}{(NativeDialog.Message ?? "").Replace("\n", "\\n")}");
                foreach (var l in NativeDialog.Labels) World.Print($"Dialog button \"{l}\"");
            }
            foreach (var v in views)
            {
                string s;
                try { s = v(); }
                catch (Exception e) { Debug.LogException(e); continue; }
                if (string.IsNullOrEmpty(s)) continue;
                foreach (var l in s.Replace("\r\n", "\n").TrimEnd('\n').Split('\n')) World.Print(l);
            }
        }

        // ---- finding a UI element by label ----

        private static bool IsTappable(GameObject g) =>
            g.ComponentsInternal.Any(c => On(c) && (c is IPointerClickHandler || c is IPointerDownHandler || c is IPointerUpHandler));

        // Its name, or (a Button or pointer handler; for a swipe any object) the text of a Text on it or below it that
        // belongs to no other such element.
        private static bool Matches(GameObject g, string label, StringComparison cmp, bool tapOnly)
        {
            if (string.Equals(g.name, label, cmp)) return true;
            if (!IsTappable(g) && tapOnly) return false;
            bool TextIn(GameObject x, bool top)
            {
                if (!x.activeSelf || (!top && IsTappable(x))) return false;
                if (x.ComponentsInternal.OfType<Text>().Any(t => t.enabled && (string.Equals(t.text, label, cmp) || string.Equals(Shown(t), label, cmp))))
                    return true;
                return x.transform.ChildrenInternal.Any(c => TextIn(c.gameObject, false));
            }
            return TextIn(g, true);
        }

        private static bool Below(GameObject g, string[] ancestors, StringComparison cmp)
        {
            var t = g.transform.parent;
            for (int i = ancestors.Length - 1; i >= 0; i--)
            {
                while (t != null && !string.Equals(t.gameObject.name, ancestors[i], cmp)) t = t.parent;
                if (t == null) return false;
                t = t.parent;
            }
            return true;
        }

        // Canvases from the last (on top) to the first, each from its last-drawn element back; the whole label first,
        // then `A/B` as a B below an A; exact case first, then ignoring case.
        private static GameObject Find(string label, bool tapOnly, out Box shown)
        {
            var roots = new List<GameObject>();
            foreach (var r in World.Roots.ToList())
                foreach (var g in Tree(r))
                    if (g.GetComponent<Canvas>() != null && Canvas.RootOf(g.transform) == g.GetComponent<Canvas>()) roots.Add(g);
            var all = roots.AsEnumerable().Reverse().SelectMany(c => Tree(c).AsEnumerable().Reverse()).ToList();
            var parts = label.Split('/');
            foreach (var cmp in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
            foreach (var path in parts.Length > 1 ? new[] { new[] { label }, parts } : new[] { new[] { label } })
            {
                var last = path[path.Length - 1];
                var ancestors = path.Take(path.Length - 1).ToArray();
                foreach (var g in all)
                    if ((!tapOnly || IsTappable(g)) && Matches(g, last, cmp, tapOnly) && Below(g, ancestors, cmp) && Visible(g, out shown))
                        return g;
            }
            shown = default;
            return null;
        }

        // ---- UI pointer events ----

        // Sends to every enabled handler on the first object from `start` up that has one; returns that object.
        private static GameObject Send<T>(GameObject start, Action<T> send, bool bubble = true) where T : class
        {
            for (var t = start == null ? null : start.transform; t != null; t = bubble ? t.parent : null)
            {
                var handlers = t.gameObject.ComponentsInternal.Where(c => c is T && On(c)).Cast<T>().ToList();
                if (handlers.Count == 0) continue;
                foreach (var h in handlers)
                {
                    try { send(h); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                return t.gameObject;
            }
            return null;
        }

        private static GameObject HandlerOf<T>(GameObject start)
        {
            for (var t = start.transform; t != null; t = t.parent)
                if (t.gameObject.ComponentsInternal.Any(c => c is T && On(c))) return t.gameObject;
            return null;
        }

        private void Click(string label)
        {
            if (label.Length == 0) { World.Print("unknown command: click (click <label>)"); return; }
            if (NativeDialog.Choose(label)) { World.Run(1); return; }
            var go = Find(label, true, out var shown);
            if (go == null) { World.Print("unknown label: " + label); return; }
            var ev = new PointerEventData(EventSystem.current) { position = shown.Centre };
            Device.PointerOverUI = true;
            try
            {
                var pressed = Send<IPointerDownHandler>(go, h => h.OnPointerDown(ev));
                Frames(1);
                Send<IPointerUpHandler>(pressed ?? go, h => h.OnPointerUp(ev));
                Send<IPointerClickHandler>(go, h => h.OnPointerClick(ev));
            }
            finally { Device.PointerOverUI = false; }
            World.Run(1);
        }

        // swipe <label> <dx>: pointer down, then begin/drag (in SwipeSteps steps, a frame each)/end to the drag handler
        // above the element, pointer up; no click.
        private void Swipe(string rest)
        {
            int sp = rest.LastIndexOf(' ');
            if (sp < 0 || !float.TryParse(rest.Substring(sp + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out var dx))
            {
                World.Print("unknown command: swipe " + rest + " (swipe <label> <dx>)");
                return;
            }
            var label = Unquote(rest.Substring(0, sp).Trim());
            var go = Find(label, false, out var shown);
            var dragged = go == null ? null : HandlerOf<IDragHandler>(go);
            if (dragged == null) { World.Print("unknown label: " + label + (go == null ? "" : " (nothing to swipe there)")); return; }
            var start = shown.Centre;
            var ev = new PointerEventData(EventSystem.current) { position = start };
            Device.PointerOverUI = true;
            try
            {
                var pressed = Send<IPointerDownHandler>(go, h => h.OnPointerDown(ev));
                Frames(1);
                for (int k = 1; k <= SwipeSteps; k++)
                {
                    ev.position = new Vector2(start.x + dx * k / SwipeSteps, start.y);
                    if (k == 1) Send<IBeginDragHandler>(dragged, h => h.OnBeginDrag(ev), false);
                    Send<IDragHandler>(dragged, h => h.OnDrag(ev), false);
                    Frames(1);
                }
                Send<IEndDragHandler>(dragged, h => h.OnEndDrag(ev), false);
                Send<IPointerUpHandler>(pressed ?? go, h => h.OnPointerUp(ev));
            }
            finally { Device.PointerOverUI = false; }
            World.Run(1);
        }
    }
}
