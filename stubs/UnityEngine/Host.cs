// Stand-in for part of the Unity engine (not Unity's code): the player loop, script messages, coroutines,
// destruction and time. Host is the stand-in's own class: the program that plays the host (the example,
// the tests) builds prefabs and scenes with it and runs one frame per Frame call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object obj, float at)> timedDestroys = new List<(Object, float)>();
        static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly List<CoroutineState> coroutines = new List<CoroutineState>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static int loadingDepth;
        internal static bool loading => loadingDepth > 0;
        internal static bool inFrame;
        static float fixedAccumulator;

        /// <summary>A root object that lives outside the scene, as a prefab asset does.</summary>
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name) { isAsset = true };
            return go;
        }

        /// <summary>Builds a scene: the scripts added inside wake once all is built, as when Unity loads a scene.</summary>
        public static void Load(Action build)
        {
            loadingDepth++;
            try { build(); }
            finally { loadingDepth--; }
            if (!loading) foreach (var go in SceneObjects()) if (go._transform.parent == null && go.activeInHierarchy) Activate(go);
        }

        /// <summary>Clears every object, coroutine, input and the time; PlayerPrefs stay.</summary>
        public static void Reset()
        {
            foreach (var go in SceneObjects()) if (go._transform.parent == null) DestroyNow(go);
            objects.Clear(); timedDestroys.Clear(); pendingDestroys.Clear(); coroutines.Clear();
            fixedAccumulator = 0; loadingDepth = 0; inFrame = false;
            Time.Reset(); Input.Reset(); Physics.Reset(); SceneManagement.SceneManager.Reset();
            Application.Reset(); EventSystems.EventSystem.current = null;
        }

        internal static void Register(GameObject go) => objects.Add(go);
        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(g => g.InScene).ToArray();

        /// <summary>Runs one frame of the player loop: Start, FixedUpdate and physics, Update, coroutines, LateUpdate, destroys.</summary>
        public static void Frame(float dt)
        {
            inFrame = true;
            try
            {
                Time.Advance(dt);
                RunStarts();
                fixedAccumulator += Time.deltaTime;
                // Nothing caps how many fixed steps one frame may run, so a large dt runs them
                // all: dt 1 with the default 0.02 step gives 50 steps. Unity bounds a frame's time
                // by Time.maximumDeltaTime.
                while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f && Time.timeScale > 0)
                {
                    fixedAccumulator -= Time.fixedDeltaTime;
                    Time.inFixed = true;
                    try
                    {
                        Each("FixedUpdate");
                        Physics.Step(Time.fixedDeltaTime);
                    }
                    finally { Time.inFixed = false; }
                }
                RunStarts();
                Each("Update");
                RunCoroutines();
                Each("LateUpdate");
                SceneManagement.SceneManager.Tick();
                EndOfFrame();
            }
            finally { inFrame = false; Input.EndFrame(); }
        }

        static void RunStarts()
        {
            foreach (var mb in Behaviours())
            {
                if (mb.started || !mb.awoken) continue;
                mb.started = true;
                var m = FindMethod(mb.GetType(), "Start");
                if (m == null) continue;
                Call(mb, () =>
                {
                    var r = m.Invoke(mb, null);
                    if (r is IEnumerator e) StartCoroutine(mb, e);
                });
            }
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy || !go.InScene) continue;
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.enabled && !mb.destroyed) list.Add(mb);
            }
            return list;
        }

        static void Each(string message)
        {
            foreach (var mb in Behaviours())
                if (mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) Message(mb, message);
        }

        internal static MethodInfo FindMethod(Type t, string name)
        {
            if (methods.TryGetValue((t, name), out var m)) return m;
            for (var b = t; b != null && m == null; b = b.BaseType)
                m = b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return methods[(t, name)] = m;
        }

        internal static void Message(MonoBehaviour mb, string name, object arg = null)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null) return;
            var n = m.GetParameters().Length;
            Call(mb, () =>
            {
                var r = m.Invoke(mb, n == 0 ? null : new[] { arg });
                if (r is IEnumerator e) StartCoroutine(mb, e);
            });
        }

        /// <summary>Runs script code; an exception is logged as Unity logs it and the loop goes on.</summary>
        internal static void Call(Object context, Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, context); }
            catch (Exception e) { Debug.LogException(e, context); }
        }

        internal static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.awoken) return;
            mb.awoken = true;
            Message(mb, "Awake");
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) { mb.onEnabled = true; Message(mb, "OnEnable"); }
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                if (!mb.awoken) Awaken(mb);
                else if (mb.enabled && !mb.onEnabled) { mb.onEnabled = true; Message(mb, "OnEnable"); }
            }
            foreach (var child in go._transform.children.ToArray()) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    coroutines.RemoveAll(r => r.owner == mb);
                    if (mb.onEnabled) { mb.onEnabled = false; Message(mb, "OnDisable"); }
                }
            foreach (var child in go._transform.children.ToArray()) Deactivate(child.gameObject);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            // Outside a Frame call, a zero delay destroys the object at once, running OnDisable
            // and OnDestroy before this returns, whereas Unity always waits until the end of the
            // current frame.
            if (t > 0) timedDestroys.Add((obj, Time.time + t));
            else if (inFrame) pendingDestroys.Add(obj);
            else DestroyNow(obj);
        }

        static void EndOfFrame()
        {
            foreach (var d in timedDestroys.Where(d => d.at <= Time.time).ToArray())
            {
                timedDestroys.Remove(d);
                pendingDestroys.Add(d.obj);
            }
            var list = pendingDestroys.ToArray();
            pendingDestroys.Clear();
            foreach (var o in list) DestroyNow(o);
            objects.RemoveAll(g => g.destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy && go.InScene) Deactivate(go);
                foreach (var child in go._transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) DestroyComponent(c);
                go._transform.parent?.children.Remove(go._transform);
                go.destroyed = true;
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb && mb.onEnabled) { mb.onEnabled = false; Message(mb, "OnDisable"); }
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                coroutines.RemoveAll(r => r.owner == mb);
                if (mb.awoken) Message(mb, "OnDestroy");
            }
            c.destroyed = true;
        }

        // ---- coroutines ----

        internal class CoroutineState
        {
            public MonoBehaviour owner;
            public Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public object wait;
            public float until;
            public Coroutine handle;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var st = new CoroutineState { owner = owner };
            st.stack.Push(routine);
            st.handle = new Coroutine();
            coroutines.Add(st);
            Step(st);
            return st.handle;
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var st in coroutines.Where(s => s.owner == owner).ToArray()) Finish(st);
        }

        static void Finish(CoroutineState st) { coroutines.Remove(st); st.handle.done = true; }

        static bool Waiting(CoroutineState st)
        {
            switch (st.wait)
            {
                case WaitForSeconds _: return Time.time < st.until;
                case WaitForSecondsRealtime _: return Time.realtimeSinceStartup < st.until;
                case Coroutine c: return !c.done;
                case AsyncOperation op: return !op.isDone;
                default: return false;
            }
        }

        static void RunCoroutines()
        {
            foreach (var st in coroutines.ToArray())
            {
                if (!coroutines.Contains(st)) continue;
                if (st.owner.destroyed || !st.owner.gameObject.activeInHierarchy) { Finish(st); continue; }
                if (Waiting(st)) continue;
                Step(st);
            }
        }

        static void Step(CoroutineState st)
        {
            while (true)
            {
                var top = st.stack.Peek();
                bool more = false;
                Call(st.owner, () => more = top.MoveNext());
                if (!coroutines.Contains(st)) return;
                if (!more)
                {
                    st.stack.Pop();
                    if (st.stack.Count == 0) { Finish(st); return; }
                    continue;
                }
                var y = top.Current;
                st.wait = y;
                if (y is IEnumerator nested) { st.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) st.until = Time.time + w.seconds;
                else if (y is WaitForSecondsRealtime r) st.until = Time.realtimeSinceStartup + r.seconds;
                return;
            }
        }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction { internal bool done; }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public class WaitForSecondsRealtime
    {
        internal float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    public static class Time
    {
        static float _timeScale = 1f, _deltaTime, _unscaledDeltaTime;
        internal static bool inFixed;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// This moves only when Frame advances time, so it never follows the wall clock, while in
        /// Unity it counts real seconds since startup.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime => inFixed ? fixedDeltaTime : _deltaTime;
        public static float unscaledDeltaTime => _unscaledDeltaTime;
        public static float timeScale { get => _timeScale; set => _timeScale = Mathf.Max(0, value); }

        internal static void Advance(float dt)
        {
            _unscaledDeltaTime = dt;
            // The scaled step has no upper bound here, whereas Unity caps deltaTime at
            // Time.maximumDeltaTime.
            _deltaTime = dt * _timeScale;
            time += _deltaTime;
            unscaledTime += dt;
        }

        internal static void Reset() { _timeScale = 1; _deltaTime = 0; _unscaledDeltaTime = 0; time = 0; unscaledTime = 0; }
    }
}
