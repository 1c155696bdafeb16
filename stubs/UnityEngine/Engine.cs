// Stand-in for the game engine's player loop: one static entry for hosts and tests. Awake when a
// component joins an active object, Start before the first Update, then Update, coroutines,
// LateUpdate, OnGUI and the Destroys of the frame; Instantiate copies an object tree as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new();
        internal static readonly List<Object> pendingDestroy = new();
        static readonly HashSet<Component> awoken = new(), started = new();
        static readonly List<Coroutine> coroutines = new();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new();
        internal static int pendingRequests;

        /// <summary>Every object of the scene (not the prefabs made with Asset), active or not.</summary>
        public static IEnumerable<GameObject> SceneObjects() => roots.ToList().SelectMany(r => r.Tree());

        /// <summary>A prefab: an object tree kept out of the scene, to be instantiated.</summary>
        public static GameObject Asset(string name) => new GameObject(name, true) { asset = true };

        /// <summary>Web requests sent and not yet answered.</summary>
        public static int PendingRequests => pendingRequests;

        public static void Reset()
        {
            foreach (var g in SceneObjects().ToList()) MarkDestroyed(g);
            roots.Clear(); pendingDestroy.Clear(); awoken.Clear(); started.Clear(); coroutines.Clear();
            Time.time = 0; Time.frameCount = 0;
            Input.Clear();
            GUI.labels.Clear();
            LayerMask.names.Clear();
            SceneManagement.SceneManager.activeSceneName = "";
            EventSystems.EventSystem.current = new EventSystems.EventSystem();
            Mirror.NetworkServer.Reset();
        }

        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.deltaTime = deltaTime; Time.time += deltaTime; Time.frameCount++;
            var behaviours = Behaviours();
            foreach (var b in behaviours)
                if (b && awoken.Contains(b) && started.Add(b)) Call(b, "Start");
            foreach (var b in behaviours) if (Running(b)) Call(b, "Update");
            foreach (var co in coroutines.ToList())
            {
                // A coroutine stops only when its owner is destroyed; Unity also stops it when the
                // owner's object is deactivated.
                if (!co.owner) co.done = true; else Step(co);
                if (co.done) coroutines.Remove(co);
            }
            foreach (var b in behaviours) if (Running(b)) Call(b, "LateUpdate");
            GUI.labels.Clear();
            // OnGUI runs once per frame here; Unity can call it several times per frame, once for
            // each GUI event.
            foreach (var b in behaviours) if (Running(b)) Call(b, "OnGUI");
            foreach (var o in pendingDestroy.ToList())
            {
                if (o is GameObject g)
                {
                    if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
                    roots.Remove(g);
                    MarkDestroyed(g);
                }
                else if (o is Component c) { c.gameObject.components.Remove(c); c.destroyed = true; }
            }
            pendingDestroy.Clear();
            Input.Clear();
        }

        /// <summary>Runs frames until nothing waits on the web and no frame-waiting coroutine is left, or the time is up.</summary>
        public static void Settle(int timeoutMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            int quiet = 0;
            while (quiet < 5 && DateTime.UtcNow < end)
            {
                Frame();
                quiet = pendingRequests > 0 ? 0 : quiet + 1;
                if (pendingRequests > 0) Thread.Sleep(2);
            }
        }

        static List<MonoBehaviour> Behaviours() =>
            SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        static bool Running(MonoBehaviour b) => b && b.enabled && started.Contains(b) && b.gameObject.activeInHierarchy;

        static void MarkDestroyed(GameObject g)
        {
            foreach (var t in g.Tree().ToList()) { t.destroyed = true; t.components.ForEach(c => c.destroyed = true); }
        }

        internal static void Awake(Component c)
        {
            if (c is MonoBehaviour b && awoken.Add(b)) Call(b, "Awake");
        }

        internal static void AwakeTree(GameObject g)
        {
            if (!g.live) return;
            foreach (var o in g.Tree().Where(o => o.activeInHierarchy).ToList())
                foreach (var c in o.components.ToList()) Awake(c);
        }

        static void Call(MonoBehaviour b, string name)
        {
            var key = (b.GetType(), name);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            // The return value is discarded, so a Start or other message written as an IEnumerator
            // never runs its body here, unlike Unity, which runs an IEnumerator Start as a
            // coroutine.
            try { m?.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            Step(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                if (co.waitingFor is AsyncOperation op && !op.isDone) return;
                co.waitingFor = null;
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogError(e); co.done = true; return; }
                if (!moved) { co.stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitingFor = top.Current;
                return;
            }
            co.done = true;
        }

        internal static T Clone<T>(T original, Transform parent, Vector3? position) where T : Object
        {
            var src = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(src, map);
            copy.name = src.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component && p.Key is not Transform).ToList())
                CopyFields(pair.Key, pair.Value, map);
            if (position.HasValue)
                foreach (var g in copy.Tree()) g.transform.position += position.Value - src.transform.position;
            copy.transform.SetParent(parent);
            if (copy.activeInHierarchy) AwakeTree(copy);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(src.name, true) { tag = src.tag, layer = src.layer, activeSelf = src.activeSelf };
            copy.transform.position = src.transform.position;
            map[src] = copy;
            map[src.transform] = copy.transform;
            foreach (var c in src.components.Where(c => c is not Transform))
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = copy;
                copy.components.Add(n);
                map[c] = n;
            }
            foreach (var child in src.transform.children) CopyTree(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType))
                        f.SetValue(to, Map(f.GetValue(from), map));
        }

        static object Map(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (value is Array a)
            {
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Map(a.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(Map(item, map));
                return copy;
            }
            return value;
        }
    }
}
