// Stand-in for the Unity player loop: one thread, a virtual clock, lifecycle calls, coroutines, scenes
// and the lenient placeholders that stand for scene and prefab content that is not written.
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
        public const float FrameTime = 1f / 60f;
        /// <summary>Number of blank entries a null array or list of engine objects gets.</summary>
        public const int PlaceholderCount = 5;
        private const int MaxPlaceholderDepth = 4;

        /// <summary>Scene builders by scene name; "*" builds any other name.</summary>
        public static readonly Dictionary<string, Action<string>> SceneBuilders = new Dictionary<string, Action<string>>();
        public static event Action OnUpdate, OnLateUpdate;
        public static bool quitRequested;
        /// <summary>Outside work in flight (HTTP requests); while any is, a frame takes a frame's real time.</summary>
        internal static int pendingIO;
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static bool loading;
        private static readonly List<Component> _loadingAdded = new List<Component>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<(float at, long seq, Action action)> _timers = new List<(float, long, Action)>();
        private static long _timerSeq;
        private static readonly Queue<Action> _posted = new Queue<Action>();
        private static string _pendingScene;
        private static Thread _loopThread;
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        public static bool IsLoopThread => _loopThread == null || Thread.CurrentThread == _loopThread;

        /// <summary>Runs an action on the loop thread at the start of the next frame (thread-safe).</summary>
        public static void Post(Action action) { lock (_posted) _posted.Enqueue(action); }
        public static void Schedule(float atTime, Action action) { lock (_timers) _timers.Add((atTime, _timerSeq++, action)); }

        internal static List<GameObject> Roots()
        {
            lock (Object.Live) return Object.Live.OfType<GameObject>().Where(g => !g.destroyed && g.transform.parent == null).ToList();
        }
        internal static List<MonoBehaviour> Behaviours()
        {
            lock (Object.Live) return Object.LiveBehaviours.Where(b => !b.destroyed).ToList();
        }

        // ---- the frame loop ----
        public static void Tick()
        {
            if (_loopThread == null) { _loopThread = Thread.CurrentThread; SynchronizationContext.SetSynchronizationContext(new LoopContext()); }
            Time.Advance();
            Action[] posted;
            lock (_posted) { posted = _posted.ToArray(); _posted.Clear(); }
            foreach (var a in posted) Safe(a);
            RunTimers();
            foreach (var b in Behaviours())
            {
                if (b.started || !b.awoken || !b.isActiveAndEnabled || b.destroyed) continue;
                b.started = true;
                var r = Call(b, "Start");
                if (r is IEnumerator e) StartCoroutine(b, e);
            }
            foreach (var b in Behaviours()) if (b.started && b.isActiveAndEnabled && !b.destroyed) Call(b, "Update");
            StepCoroutines(false);
            Safe(() => OnUpdate?.Invoke());
            foreach (var b in Behaviours()) if (b.started && b.isActiveAndEnabled && !b.destroyed) Call(b, "LateUpdate");
            StepCoroutines(true);
            foreach (var o in pendingDestroy.ToArray()) DestroyNow(o);
            pendingDestroy.Clear();
            if (_pendingScene != null) { var s = _pendingScene; _pendingScene = null; LoadSceneNow(s); }
            // No frame is drawn; the loop only sleeps 1 ms, or 16 ms while pendingIO is above
            // zero.
            Thread.Sleep(Volatile.Read(ref pendingIO) > 0 ? 16 : 1);
        }

        public static void RunFrames(int n) { for (int i = 0; i < n; i++) Tick(); }
        public static void RunFor(float seconds) { var end = Time.time + seconds; while (Time.time < end - 1e-4f) Tick(); }
        /// <summary>Runs frames until the condition holds or the game time runs out; returns whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f)
        {
            var end = Time.time + maxSeconds;
            while (!condition()) { if (Time.time >= end) return false; Tick(); }
            return true;
        }

        private static void RunTimers()
        {
            while (true)
            {
                (float at, long seq, Action action) next;
                lock (_timers)
                {
                    if (_timers.Count == 0) return;
                    next = _timers.OrderBy(t => t.at).ThenBy(t => t.seq).First();
                    if (next.at > Time.time + 1e-5f) return;
                    _timers.Remove(next);
                }
                Safe(next.action);
            }
        }

        internal static void Safe(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        private class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Engine.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsLoopThread) d(state); else { using var done = new ManualResetEventSlim(); Engine.Post(() => { try { d(state); } finally { done.Set(); } }); done.Wait(); }
            }
        }

        // ---- lifecycle ----
        internal static MethodInfo Find(Type type, string name)
        {
            lock (_methods)
            {
                if (_methods.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0);
                return _methods[(type, name)] = m;
            }
        }

        internal static object Call(MonoBehaviour b, string name)
        {
            var m = Find(b.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        private static IEnumerable<GameObject> ActiveTree(GameObject go)
        {
            yield return go;
            foreach (var c in go.transform.children.ToArray())
                if (c.gameObject.activeSelfValue && !c.destroyed)
                    foreach (var d in ActiveTree(c.gameObject)) yield return d;
        }

        internal static void Activate(GameObject go)
        {
            if (loading) return;
            foreach (var g in ActiveTree(go).ToList())
                foreach (var b in g.components.OfType<MonoBehaviour>().ToArray())
                    Awaken(b);
        }

        private static void Awaken(MonoBehaviour b)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
        }

        internal static void Deactivate(GameObject go)
        {
            if (loading) return;
            foreach (var g in ActiveTree(go).ToList())
                foreach (var b in g.components.OfType<MonoBehaviour>().ToArray())
                {
                    StopCoroutines(b, null);
                    if (b.awoken && b.enabled) Call(b, "OnDisable");
                }
        }

        internal static void ComponentAdded(Component c)
        {
            // While a scene builder runs, added components are only queued; LoadSceneNow fills
            // them after the builder returns, so fields the builder set are not replaced by
            // placeholders.
            if (loading) { _loadingAdded.Add(c); return; }
            Fill(c);
            if (c is MonoBehaviour b && c.gameObject.activeInHierarchy) Awaken(b);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                var all = go.Descendants(true).ToList();
                foreach (var g in all)
                    foreach (var b in g.components.OfType<MonoBehaviour>().ToArray())
                    {
                        StopCoroutines(b, null);
                        if (b.awoken) Call(b, "OnDestroy");
                    }
                go.transform.parent?.children.Remove(go.transform);
                lock (Object.Live)
                    foreach (var g in all)
                    {
                        foreach (var c in g.components) { c.destroyed = true; Object.Dead(); }
                        g.destroyed = true; Object.Dead();
                    }
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is MonoBehaviour b)
                {
                    StopCoroutines(b, null);
                    if (b.awoken && b.isActiveAndEnabled) Call(b, "OnDisable");
                    if (b.awoken) Call(b, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                lock (Object.Live) Object.Dead();
            }
            else obj.destroyed = true;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            var co = new Coroutine { owner = owner, routine = routine };
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                co.done = true;
                return co;
            }
            co.stack.Push(routine);
            _coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, object which)
        {
            // A string is matched against the routine's type name, so it can also stop routines
            // started from an IEnumerator; Unity's string overload stops only those started by
            // name.
            foreach (var co in _coroutines)
                if (co.owner == (object)owner && (which == null || co.routine == which ||
                    (which is string s && co.routine.GetType().Name.Contains("<" + s + ">"))))
                    co.done = true;
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (var co in _coroutines.ToArray())
            {
                if (co.done || co.owner.destroyed) { co.done = true; continue; }
                if (Ready(co, endOfFrame)) Step(co);
            }
            _coroutines.RemoveAll(c => c.done);
        }

        private static bool Ready(Coroutine co, bool endOfFrame)
        {
            switch (co.waiting)
            {
                case null: return !endOfFrame;
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && Time.time >= co.until - 1e-5f;
                case Coroutine c: return c.done;
                case AsyncOperation a: return a.isDone;
                // Any other yielded value, such as Unity's WaitForFixedUpdate or a
                // CustomYieldInstruction, resumes after one frame here; Unity waits for the fixed
                // step or until keepWaiting turns false.
                default: return !endOfFrame;
            }
        }

        private static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waiting = y;
                if (y is WaitForSeconds w) co.until = Time.time + w.seconds;
                return;
            }
        }

        // ---- scenes ----
        internal static void RequestScene(string name) => _pendingScene = name;

        /// <summary>Destroys the scene's roots (but DontDestroyOnLoad ones), builds the named scene and wakes it.</summary>
        public static void LoadSceneNow(string name)
        {
            foreach (var root in Roots()) if (!root.dontDestroy) DestroyNow(root);
            _coroutines.RemoveAll(c => c.done || c.owner.destroyed);
            SceneManagement.SceneManager.SetActive(name);
            var before = new HashSet<GameObject>(Roots());
            loading = true;
            try
            {
                // A scene needs a builder registered in SceneBuilders under its name or "*"; Unity
                // loads scenes from the build instead.
                if (SceneBuilders.TryGetValue(name, out var build) || SceneBuilders.TryGetValue("*", out build)) build(name);
                else Debug.LogError($"Scene '{name}' couldn't be loaded because it has no builder");
            }
            catch (Exception e) { Debug.LogException(e); }
            finally { loading = false; }
            var added = _loadingAdded.ToList();
            _loadingAdded.Clear();
            foreach (var c in added) Fill(c);
            foreach (var root in Roots()) if (!before.Contains(root) && root.activeInHierarchy) Activate(root);
            SceneManagement.SceneManager.RaiseLoaded(name);
        }

        // ---- placeholders ----
        internal static bool IsEngineType(Type t) => t.Assembly == typeof(Engine).Assembly;

        internal static Transform MakeChild(Transform parent, string name)
        {
            var go = new GameObject(name) { lenient = true, placeholderDepth = parent.gameObject.placeholderDepth + 1 };
            if (parent is RectTransform) go.AddComponent<RectTransform>();
            go.transform.SetParent(parent, false);
            return go.transform;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type, Type stop)
        {
            for (var t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                        yield return f;
        }

        /// <summary>Gives each null serialized field of a game component a blank placeholder.</summary>
        internal static void Fill(Component c)
        {
            if (IsEngineType(c.GetType()) || c.gameObject == null) return;
            FillObject(c, c.GetType(), c.gameObject.transform, c.gameObject.placeholderDepth, 0);
        }

        private static void FillObject(object target, Type type, Transform owner, int depth, int nesting)
        {
            if (nesting > 3) return;
            foreach (var f in SerializedFields(type, typeof(MonoBehaviour)))
            {
                if (f.GetValue(target) != null) continue;
                var v = Blank(f.FieldType, f.Name, owner, depth, nesting);
                if (v != null) f.SetValue(target, v);
            }
        }

        private static object Blank(Type ft, string name, Transform owner, int depth, int nesting)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray && ft.GetArrayRank() == 1)
            {
                var et = ft.GetElementType();
                bool objects = typeof(Object).IsAssignableFrom(et);
                // Unity gives an unassigned array field an empty array; here an array of engine
                // objects gets PlaceholderCount entries named after the field and an index, so a
                // field items gets items0 to items4.
                var arr = Array.CreateInstance(et, objects ? PlaceholderCount : 0);
                for (int i = 0; objects && i < arr.Length; i++) arr.SetValue(BlankObject(et, name + i, owner, depth), i);
                return arr;
            }
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = ft.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(ft);
                if (typeof(Object).IsAssignableFrom(et))
                    for (int i = 0; i < PlaceholderCount; i++) list.Add(BlankObject(et, name + i, owner, depth));
                return list;
            }
            if (typeof(Object).IsAssignableFrom(ft)) return BlankObject(ft, name, owner, depth);
            if (ft.IsClass && !ft.IsAbstract && ft.IsSerializable && !typeof(Delegate).IsAssignableFrom(ft) &&
                ft.Namespace?.StartsWith("System") != true && ft.GetConstructor(Type.EmptyTypes) != null)
            {
                var o = Activator.CreateInstance(ft);
                if (!IsEngineType(ft)) FillObject(o, ft, owner, depth, nesting + 1);
                return o;
            }
            return null;
        }

        private static Object BlankObject(Type ft, string name, Transform owner, int depth)
        {
            if (typeof(Component).IsAssignableFrom(ft) || ft == typeof(GameObject))
            {
                // Unity keeps an unassigned object reference null; here a game component type
                // first reuses any live component of that type on a scene-placed object, so
                // several fields can share one.
                if (ft != typeof(GameObject) && !IsEngineType(ft))
                {
                    Object placed;
                    lock (Object.Live)
                        placed = Object.Live.OfType<Component>().FirstOrDefault(x => !x.destroyed && ft.IsInstanceOfType(x) && x.gameObject.scenePlaced);
                    if (placed != null) return placed;
                }
                // The field stays null only for an abstract type or once the owner's
                // placeholderDepth reaches 4; each placeholder child is one deeper than its owner,
                // so an object at depth 0 gets placeholders down to depth 4, whose own fields stay
                // null.
                if (depth >= MaxPlaceholderDepth || ft.IsAbstract) return null;
                var child = MakeChild(owner, name);
                if (ft == typeof(GameObject)) return child.gameObject;
                return child.gameObject.AddComponent(ft);
            }
            if (ft.IsAbstract) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(ft))
            {
                // Unity gives a serialized asset's own serializable fields (a dictionary, a list) as empty values.
                var so = ScriptableObject.CreateInstance(ft);
                FillObject(so, ft, owner, depth, 1);
                return so;
            }
            // Other assets, which Unity would also leave null, are made with their non-public
            // constructor and named after the field.
            var asset = (Object)Activator.CreateInstance(ft, true);
            asset.name = name;
            return asset;
        }
    }
}
