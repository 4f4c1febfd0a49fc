// Stand-in for the Unity engine's player loop: scene loading, the component lifecycle, coroutines,
// Invoke, Destroy and Instantiate, and game time advanced frame by frame (not by the wall clock).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Every frame advances game time by exactly this step, whereas Unity's Time.deltaTime
        /// follows the real length of each frame.
        /// </summary>
        internal const float FrameTime = 1f / 30f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static bool building;
        internal static float time;
        internal static int frame;
        // Counts coroutine steps and text changes, so the player can tell when the game is idle.
        internal static int progress;
        static Action<string> sceneBuilder;
        static string pendingScene;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour target, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // Builds the scene with the given builder and runs its objects' Awake and OnEnable.
        internal static void LoadScene(string name, Action<string> builder)
        {
            sceneBuilder = builder;
            foreach (var go in Roots().ToList()) DestroyNow(go);
            coroutines.Clear();
            invokes.Clear();
            behaviours.Clear();
            DOTween.KillAll();
            building = true;
            builder(name);
            building = false;
            foreach (var go in Roots().Where(g => g.activeInHierarchy).ToList()) Activate(go);
        }

        // Marks a root object as a prefab: an asset outside the scene that Instantiate copies.
        public static void Prefab(GameObject root) { root.asset = true; }

        internal static void RequestScene(string name) { pendingScene = name; }

        internal static IEnumerable<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject>();
            void Walk(Transform t) { list.Add(t.go); foreach (var c in t.children) Walk(c); }
            Walk(root.transform);
            return list;
        }

        internal static IEnumerable<GameObject> Roots()
        {
            return objects.Where(g => !g.destroyed && g.transform.parent == null);
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Method(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out var m))
                methods[(type, name)] = m = type.GetMethod(name, AnyInstance, null, Type.EmptyTypes, null);
            return m;
        }

        // Calls a message; as in Unity, an exception in it is logged and the game goes on.
        static void Call(Behaviour b, string method)
        {
            Guard(() => Method(b.GetType(), method)?.Invoke(b, null));
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e is TargetInvocationException ? e.InnerException : e);
            }
        }

        internal static void Added(Behaviour b)
        {
            Track(b);
            Enable(b);
        }

        // Keeps the behaviours that have a Start or an Update to run on frames.
        static void Track(Behaviour b)
        {
            if (Method(b.GetType(), "Start") != null || Method(b.GetType(), "Update") != null) behaviours.Add(b);
        }

        // Awakes and enables a behaviour on an active object; Awake may deactivate or destroy it.
        static void Enable(Behaviour b)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (!b.enableCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enableCalled = true;
                Call(b, "OnEnable");
            }
        }

        static void Disable(Behaviour b)
        {
            if (!b.enableCalled) return;
            b.enableCalled = false;
            foreach (var co in coroutines.Where(c => c.owner == b)) co.done = true;
            Call(b, "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (!was && now) Activate(go);
            else if (was && !now) Deactivate(go);
        }

        static void Activate(GameObject root)
        {
            foreach (var go in Subtree(root))
                foreach (var b in go.components.OfType<Behaviour>().ToList()) Enable(b);
        }

        static void Deactivate(GameObject root)
        {
            foreach (var go in Subtree(root))
                foreach (var b in go.components.OfType<Behaviour>().ToList())
                    if (!go.activeInHierarchy) Disable(b);
        }

        internal static Object FindObjectOfType(Type type)
        {
            return objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        }

        // ---- Destroy and Instantiate ----

        internal static void Destroy(Object obj)
        {
            if (obj) pendingDestroys.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is Component c)
            {
                if (c is Behaviour b) DestroyBehaviour(b);
                c.destroyed = true;
                c.go.components.Remove(c);
                return;
            }
            var go = (GameObject)obj;
            foreach (var g in Subtree(go))
            {
                foreach (var b in g.components.OfType<Behaviour>().ToList()) DestroyBehaviour(b);
                foreach (var comp in g.components) comp.destroyed = true;
                g.destroyed = true;
                objects.Remove(g);
            }
            go.transform.parentTransform?.children.Remove(go.transform);
            go.transform.parentTransform = null;
        }

        static void DestroyBehaviour(Behaviour b)
        {
            Disable(b);
            if (b.awoken) Call(b, "OnDestroy");
            b.destroyed = true;
            behaviours.Remove(b);
        }

        internal static T Instantiate<T>(T original) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(source, null, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component from) CopyFields(from, pair.Value, map);
            foreach (var b in Subtree(clone).SelectMany(g => g.components.OfType<Behaviour>())) Track(b);
            if (clone.activeInHierarchy) Activate(clone);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name) { activeSelfValue = source.activeSelf };
            map[source] = clone;
            map[source.transform] = clone.transform;
            if (parent != null)
            {
                clone.transform.parentTransform = parent;
                parent.children.Add(clone.transform);
            }
            foreach (var c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = clone;
                clone.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children) CloneTree(child.go, clone.transform, map);
            return clone;
        }

        // Copies the fields that the scene saves, all but the engine's own [NonSerialized] bookkeeping,
        // pointing references inside the copied hierarchy at the copies.
        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            // Unlike Unity's serializer, this also copies private fields without SerializeField
            // and fields of types Unity would not serialize, and the copy is shallow: a list, or
            // an array whose elements are not engine objects, stays shared with the original,
            // whereas Unity gives the clone its own.
            for (var t = from.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute))) f.SetValue(to, Remap(f.GetValue(from), map));
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (value is Events.UnityEvent e) return e.Remapped(target => Remap(target, map));
            if (value is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
            {
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            return value;
        }

        // ---- Coroutines and Invoke ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    co.done = true;
                    return;
                }
                if (co.done) return;
                if (!more)
                {
                    progress++;
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                co.yieldFrame = frame;
                if (top is CustomYieldInstruction)
                {
                    co.wait = top;
                    return;
                }
                progress++;
                object yielded = top.Current;
                co.wait = yielded;
                if (yielded is WaitForSeconds w) co.resumeAt = time + w.seconds;
                else if (yielded is Coroutine other && other.done) continue;
                else if (yielded is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                return;
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            if (co.wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            switch (co.wait)
            {
                case WaitForSeconds _: return time >= co.resumeAt;
                case Coroutine other: return other.done;
                case CustomYieldInstruction _: return true;
                default: return frame > co.yieldFrame;
            }
        }

        internal static void Invoke(MonoBehaviour target, string method, float delay)
        {
            invokes.Add((target, method, time + delay));
        }

        // ---- Frames ----

        // A wait on a condition or on another coroutine is not timed by itself.
        static bool Timed(Coroutine co)
        {
            return !co.done && !(co.wait is CustomYieldInstruction || co.wait is Coroutine);
        }

        // True while something runs on game time: a tween, a timed wait, an Invoke or a pending load.
        internal static bool Busy()
        {
            return DOTween.Playing() || coroutines.Any(Timed) || invokes.Count > 0
                || pendingDestroys.Count > 0 || pendingScene != null || behaviours.Any(b => b.enableCalled && !b.started);
        }

        internal static void Frame()
        {
            frame++;
            time += FrameTime;
            foreach (var b in behaviours.ToList())
                if (b.enableCalled && !b.started)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            foreach (var b in behaviours.ToList())
                if (b.enableCalled && !b.destroyed) Call(b, "Update");
            foreach (var inv in invokes.Where(i => i.at <= time).ToList())
            {
                invokes.Remove(inv);
                if (inv.target) Call(inv.target, inv.method);
            }
            StepReady(false);
            DOTween.Update(FrameTime);
            StepReady(true);
            coroutines.RemoveAll(c => c.done);
            foreach (var obj in pendingDestroys.ToList()) DestroyNow(obj);
            pendingDestroys.Clear();
            if (pendingScene != null)
            {
                var name = pendingScene;
                pendingScene = null;
                LoadScene(name, sceneBuilder);
            }
        }

        static void StepReady(bool endOfFrame)
        {
            foreach (var co in coroutines.ToList())
                if (!co.done && Ready(co, endOfFrame)) Step(co);
        }

        // Runs frames until nothing runs on game time and nothing has changed for a few frames, or
        // until the bound; returns false when the bound was reached.
        internal static bool Settle(float maxSeconds)
        {
            float end = time + maxSeconds;
            int quiet = 0;
            while (time < end)
            {
                int before = progress;
                bool busy = Busy();
                Frame();
                quiet = !busy && !Busy() && progress == before ? quiet + 1 : 0;
                if (quiet >= 3) return true;
            }
            return false;
        }
    }
}
