// Stand-in for the Unity player on the phone: it runs the scene on game time and takes the
// player's input as text commands from standard input, one a line, until the input ends:
//   look            prints what the screen shows, indented by depth, the music playing and the
//                   last sound played
//   tap NAME        taps a button (NAME may be a path such as Stage1/Slime, and NAME#2 picks the
//                   second of several objects with that name)
//   drag FROM TO    drags FROM and drops it on TO
//   wait SECONDS    lets game time pass
// After each command, game time runs on until what it started has settled or waits for a tap.
// A full-screen image drawn above an object hides it when opaque and catches the taps meant for it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        const float SettleBound = 300;

        public static void Run(string scene, Action<string> builder)
        {
            Engine.LoadScene(scene, builder);
            Settle();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                Engine.Guard(() => Command(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
                Settle();
            }
            PlayerPrefs.Save();
        }

        static void Settle()
        {
            if (!Engine.Settle(SettleBound)) Console.WriteLine($"(still busy after {SettleBound} s)");
        }

        static void Command(string[] words)
        {
            switch (words[0])
            {
                case "look" when words.Length == 1: Look(); break;
                case "tap" when words.Length == 2: Tap(words[1]); break;
                case "drag" when words.Length == 3: Drag(words[1], words[2]); break;
                case "wait" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds):
                    for (float end = Engine.time + seconds; Engine.time < end;) Engine.Frame();
                    break;
                default: Console.WriteLine("commands: look, tap NAME, drag FROM TO, wait SECONDS"); break;
            }
        }

        // ---- The screen ----

        static List<GameObject> DrawOrder()
        {
            return Engine.Roots().SelectMany(Engine.Subtree).Where(g => g.activeInHierarchy).ToList();
        }

        // The canvas groups on go and its ancestors.
        static IEnumerable<CanvasGroup> Groups(GameObject go)
        {
            for (var t = go.transform; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is CanvasGroup cg) yield return cg;
        }

        static float Alpha(GameObject go, Graphic g)
        {
            return Groups(go).Aggregate(g.color.a, (a, cg) => a * cg.alpha);
        }

        static (Vector3 centre, float w, float h) Area(GameObject go)
        {
            float sx = 1, sy = 1;
            for (var t = go.transform; t != null; t = t.parent)
            {
                sx *= t.localScale.x;
                sy *= t.localScale.y;
            }
            var size = ((RectTransform)go.transform).sizeDelta;
            // Rotation, pivot and anchors are left out: the box is centred on the transform's
            // position and sized by sizeDelta times the scales of the object and its ancestors,
            // while in Unity sizeDelta equals the rect's size only when the anchors meet at one
            // point.
            return (go.transform.position, Math.Abs(size.x * sx), Math.Abs(size.y * sy));
        }

        static bool OnScreen(GameObject go)
        {
            var (c, w, h) = Area(go);
            return w > 0 && h > 0 && Math.Abs(c.x) - w / 2 < Screen.width / 2f && Math.Abs(c.y) - h / 2 < Screen.height / 2f;
        }

        static bool FullScreen(GameObject go)
        {
            var (c, w, h) = Area(go);
            return Math.Abs(c.x) + Screen.width / 2f <= w / 2 + 0.5f && Math.Abs(c.y) + Screen.height / 2f <= h / 2 + 0.5f;
        }

        static bool CatchesTaps(GameObject go)
        {
            var image = go.GetComponent<Image>();
            // Any Image counts here, without looking at raycastTarget, whereas a Unity
            // GraphicRaycaster lets a tap pass through an image whose raycastTarget is off.
            return image != null && Groups(go).All(cg => cg.blocksRaycasts);
        }

        static bool IsWithin(GameObject go, GameObject ancestor)
        {
            for (var t = go.transform; t != null; t = t.parent)
                if (t.go == ancestor) return true;
            return false;
        }

        // The topmost full-screen image drawn above go that passes the test.
        static GameObject Cover(List<GameObject> order, GameObject go, Func<GameObject, bool> test)
        {
            // Only images that fill the whole screen can cover here; in Unity any raycast target
            // that lies under the pointer and is drawn later would take the tap.
            return order.Skip(order.IndexOf(go) + 1).Where(c => !IsWithin(c, go) && test(c) && FullScreen(c)).LastOrDefault();
        }

        static bool Tappable(Button button)
        {
            return button.interactable && Groups(button.gameObject).All(cg => cg.interactable);
        }

        static string Shown(GameObject go)
        {
            var parts = new List<string>();
            float alpha = 0;
            if (go.GetComponent<Image>() is Image image && Alpha(go, image) > 0.005f)
            {
                alpha = Alpha(go, image);
                if (image.sprite != null) parts.Add("[" + image.sprite.name + "]");
            }
            if (go.GetComponent<Text>() is Text text && text.text.Length > 0 && Alpha(go, text) > 0.005f)
            {
                alpha = Math.Max(alpha, Alpha(go, text));
                parts.Add("\"" + text.text.Replace("\n", "\\n") + "\"");
            }
            var button = go.GetComponent<Button>();
            bool interactive = button != null && Tappable(button);
            if (alpha <= 0.005f && !interactive) return null;
            if (alpha < 0.995f) parts.Add("a=" + alpha.ToString("0.##", CultureInfo.InvariantCulture));
            if (button != null) parts.Add(interactive ? "[tap]" : "[tap off]");
            if (go.GetComponent<IDropHandler>() != null) parts.Add("[drop]");
            if (go.GetComponent<IBeginDragHandler>() != null && alpha > 0.005f) parts.Add("[drag]");
            return string.Join(" ", parts);
        }

        static string Label(List<GameObject> order, GameObject go)
        {
            var same = order.Where(g => g.name == go.name).ToList();
            return same.Count > 1 ? go.name + "#" + (same.IndexOf(go) + 1) : go.name;
        }

        static void Look()
        {
            var order = DrawOrder();
            foreach (var go in order)
            {
                if (!OnScreen(go) || Cover(order, go, c => c.GetComponent<Image>() is Image i && Alpha(c, i) >= 0.995f) != null) continue;
                var shown = Shown(go);
                if (shown == null) continue;
                int depth = 0;
                for (var t = go.transform.parent; t != null; t = t.parent) depth++;
                Console.WriteLine(new string(' ', depth * 2) + Label(order, go) + (shown.Length > 0 ? " " + shown : ""));
            }
            foreach (var source in order.SelectMany(g => g.components.OfType<AudioSource>()))
            {
                var volume = source.volume.ToString("0.##", CultureInfo.InvariantCulture);
                if (source.isPlaying && source.clip != null) Console.WriteLine($"music: {source.clip.name} at volume {volume}");
                if (source.lastShot != null) Console.WriteLine($"sound: {source.lastShot.name} at volume {volume}");
            }
        }

        // ---- Input ----

        // The active object that NAME (a name, or a path whose parts are the object's ancestors in
        // order, with #k to pick one of several) stands for; null after saying why there is none.
        static GameObject Find(List<GameObject> order, string name)
        {
            int pick = 0;
            var hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out pick)) name = name.Substring(0, hash);
            var parts = name.Split('/');
            var found = order.Where(g => g.name == parts[^1] && PathMatches(g, parts)).ToList();
            if (pick > 0) found = pick <= found.Count ? new List<GameObject> { found[pick - 1] } : new List<GameObject>();
            if (found.Count == 1) return found[0];
            Console.WriteLine(found.Count == 0 ? $"nothing named {name} on the screen"
                : $"{name} is ambiguous: {string.Join(", ", found.Select(g => Label(order, g)))}");
            return null;
        }

        static bool PathMatches(GameObject go, string[] parts)
        {
            int i = parts.Length - 2;
            for (var t = go.transform.parent; t != null && i >= 0; t = t.parent)
                if (t.name == parts[i]) i--;
            return i < 0;
        }

        // The object a pointer on go reaches: go itself, or the full-screen image that covers it.
        static GameObject Reach(List<GameObject> order, GameObject go, string name)
        {
            if (!OnScreen(go))
            {
                Console.WriteLine($"{name} is off the screen");
                return null;
            }
            return Cover(order, go, CatchesTaps) ?? go;
        }

        static T Handler<T>(GameObject go) where T : class
        {
            for (var t = go.transform; t != null; t = t.parent)
                if (t.GetComponent<T>() is T handler) return handler;
            return null;
        }

        static void Tap(string name)
        {
            var order = DrawOrder();
            var go = Find(order, name);
            if (go == null) return;
            var hit = Reach(order, go, name);
            if (hit == null) return;
            var button = Handler<Button>(hit);
            if (hit != go && button != null) Console.WriteLine($"(the tap lands on {hit.name})");
            if (button == null) Console.WriteLine(hit == go ? $"{name} is not a button" : $"{name} is covered by {hit.name}");
            else if (!Tappable(button)) Console.WriteLine($"{button.name} is off");
            else button.onClick.Invoke();
        }

        static void Drag(string fromName, string toName)
        {
            var order = DrawOrder();
            var from = Find(order, fromName);
            var to = from == null ? null : Find(order, toName);
            if (to == null) return;
            var grabbed = Reach(order, from, fromName);
            var target = Reach(order, to, toName);
            if (grabbed == null || target == null) return;
            if (grabbed != from || from.GetComponent<IBeginDragHandler>() == null)
            {
                Console.WriteLine(grabbed != from ? $"{fromName} is covered by {grabbed.name}" : $"{fromName} cannot be dragged");
                return;
            }
            var data = new PointerEventData { position = from.transform.position };
            foreach (var h in from.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
            data.position = to.transform.position;
            // A single OnDrag at the drop point stands for the stream that Unity sends each frame
            // the pointer moves, and no OnInitializePotentialDrag is sent.
            foreach (var h in from.GetComponents<IDragHandler>()) h.OnDrag(data);
            var drop = Handler<IDropHandler>(target);
            if (drop == null) Console.WriteLine(target == to ? $"{toName} takes no drop" : $"{toName} is covered by {target.name}");
            else foreach (var h in ((Component)drop).gameObject.GetComponents<IDropHandler>()) h.OnDrop(data);
            foreach (var h in from.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
        }
    }
}
