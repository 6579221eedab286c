// Stand-in only (no Unity counterpart): the frame loop that plays Unity's player loop. It calls the engine messages
// (found by reflection, any access, base classes included), runs coroutines and actions sent from other threads, and
// destroys objects at end of frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// Game time added by each Step.
        const float FrameTime = 1f / 30f;
        /// Called every frame after Update and the coroutines, before LateUpdate (for stand-ins such as tweens).
        public static event Action AfterUpdate;
        /// Called by Reset after everything is destroyed (for stand-ins that keep static state).
        public static event Action Resetting;
        /// Called by SendApplicationPause before the components hear it (for stand-ins such as a plugin's camera).
        public static event Action<bool> ApplicationPausing;
        public static bool QuitRequested { get; internal set; }

        static int s_Defer;
        static List<Component> s_Deferred = new List<Component>();
        static List<GameObject> s_All = new List<GameObject>();
        static List<Component> s_Live = new List<Component>();
        static HashSet<Component> s_LiveSet = new HashSet<Component>();
        static List<Coroutine> s_Coroutines = new List<Coroutine>();
        static List<Object> s_Destroy = new List<Object>();
        static int s_Phase; // 0 idle, 1 fixed, 2 update, 3 late, 4 end of frame
        static bool s_RealTime;
        static readonly System.Collections.Concurrent.ConcurrentQueue<Action> s_MainThread = new System.Collections.Concurrent.ConcurrentQueue<Action>();

        /// Runs an action from another thread on the main thread, at the start of the next frame (as a device
        /// plugin's UnitySendMessage arrives).
        internal static void RunOnMainThread(Action action) { s_MainThread.Enqueue(action); }

        // ---------------- messages ----------------
        static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
        static readonly Dictionary<Type, bool> s_Ticks = new Dictionary<Type, bool>();

        static MethodInfo FindMessage(Type type, string name)
        {
            string key = type.AssemblyQualifiedName + "|" + name;
            MethodInfo m;
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue(key, out m)) return m;
                for (Type t = type; t != null && t != typeof(Object) && m == null; t = t.BaseType)
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                        var ps = mi.GetParameters();
                        if (ps.Length == 0 || (name == "OnApplicationPause" && ps.Length == 1 && ps[0].ParameterType == typeof(bool))) { m = mi; break; }
                    }
                s_Methods[key] = m;
            }
            return m;
        }
        static bool Ticks(Type t)
        {
            bool b;
            if (!s_Ticks.TryGetValue(t, out b))
                s_Ticks[t] = b = FindMessage(t, "Start") != null || FindMessage(t, "Update") != null || FindMessage(t, "LateUpdate") != null;
            return b;
        }

        /// Calls a message by name if the object's type has it; exceptions are logged, as Unity does.
        internal static object CallMessage(Object target, string name, object arg = null)
        {
            var m = FindMessage(target.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }

        // ---------------- object registry and activation ----------------
        internal static void Register(GameObject go) { s_All.Add(go); }

        internal static void ActivateComponent(Component c)
        {
            if (s_Defer > 0) { s_Deferred.Add(c); return; }
            var go = c.m_GameObject;
            if (c.m_Destroyed || go == null || go.m_Destroyed || !go.activeInHierarchy) return;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                CallMessage(c, "Awake");
                if (c.m_Destroyed || !go.activeInHierarchy) return;
            }
            if (c.IsEnabledFlag && !c.m_Live)
            {
                c.m_Live = true;
                if (Ticks(c.GetType()) && s_LiveSet.Add(c)) s_Live.Add(c);
                CallMessage(c, "OnEnable");
            }
        }
        internal static void DisableComponent(Component c)
        {
            if (!c.m_Live) return;
            c.m_Live = false;
            CallMessage(c, "OnDisable");
        }
        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.m_Components.ToArray()) ActivateComponent(c);
            foreach (var t in go.m_Transform.m_Children.ToArray())
                if (t.m_GameObject.m_ActiveSelf) Activate(t.m_GameObject);
        }
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                DisableComponent(c);
                var mb = c as MonoBehaviour;
                if (mb != null) mb.StopAllCoroutines();
            }
            foreach (var t in go.m_Transform.m_Children.ToArray()) Deactivate(t.m_GameObject);
        }
        static void EndDefer()
        {
            if (--s_Defer > 0) return;
            while (s_Deferred.Count > 0)
            {
                var list = s_Deferred.ToArray();
                s_Deferred.Clear();
                foreach (var c in list) ActivateComponent(c);
            }
        }

        /// Stand-in only: runs build code with Awake/OnEnable held back until it returns, as a scene load
        /// does, so fields can be wired before Awake runs.
        public static void Build(Action build)
        {
            s_Defer++;
            try { build(); }
            finally { EndDefer(); }
        }

        /// Stand-in only: makes a root GameObject a prefab asset: it and its children stay inactive in
        /// the hierarchy (no messages), belong to no scene, and Instantiate makes live copies of it.
        public static void MakePrefab(GameObject go)
        {
            if (go.transform.parent != null) go.transform.SetParent(null, false);
            bool was = go.activeInHierarchy;
            go.m_IsPrefab = true;
            go.m_Scene = null;
            if (was) Deactivate(go);
        }

        // ---------------- destruction ----------------
        internal static void QueueDestroy(Object obj)
        {
            foreach (var o in s_Destroy) if (ReferenceEquals(o, obj)) return;
            s_Destroy.Add(obj);
        }
        // Destroys queued by OnDestroy/OnDisable run in the same frame.
        static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100 && s_Destroy.Count > 0; guard++)
            {
                var due = s_Destroy;
                s_Destroy = new List<Object>();
                foreach (var o in due) if (!Object.IsNull(o)) o.DestroyNow();
            }
        }

        // Stops the component's coroutines and sends OnDestroy if it had its Awake.
        static void SendDestroy(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb != null) mb.StopAllCoroutines();
            if (c.m_Awoken) { c.m_Awoken = false; CallMessage(c, "OnDestroy"); }
        }
        internal static void DestroyGameObject(GameObject go)
        {
            if (go.activeInHierarchy) Deactivate(go);
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray()) SendDestroy(c);
            var t = go.m_Transform;
            if (t.m_Parent != null) { t.m_Parent.m_Children.Remove(t); t.m_Parent = null; }
            foreach (var g in all)
            {
                g.m_Destroyed = true;
                foreach (var c in g.m_Components) { c.m_Destroyed = true; c.m_Live = false; }
                s_All.Remove(g);
            }
        }
        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var t in go.m_Transform.m_Children) Collect(t.m_GameObject, into);
        }
        internal static void DestroyComponent(Component c)
        {
            DisableComponent(c);
            SendDestroy(c);
            if (c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        // ---------------- coroutines ----------------
        const int WaitFrame = 0, WaitSeconds = 1, WaitEndOfFrame = 2, WaitFixed = 3, WaitUntilDone = 4, WaitChild = 5;

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            owner.m_Coroutines.Add(c);
            Advance(c);
            return c;
        }
        internal static void StopCoroutine(Coroutine c)
        {
            if (c.m_Done) return;
            c.m_Done = true;
            if (c.m_Owner != null) c.m_Owner.m_Coroutines.Remove(c);
        }
        static void Advance(Coroutine c)
        {
            if (c.m_Done) return;
            object cur;
            try
            {
                if (!c.m_Routine.MoveNext()) { Finish(c); return; }
                cur = c.m_Routine.Current;
            }
            catch (Exception e) { Debug.LogException(e); Finish(c); return; }
            if (c.m_Done) return;
            c.m_ResumeFrame = Time.frameCount + 1;
            c.m_WaitOn = null;
            if (cur == null) c.m_Kind = WaitFrame;
            else if (cur is WaitForSeconds) { c.m_Kind = WaitSeconds; c.m_ResumeTime = Time.time + ((WaitForSeconds)cur).m_Seconds; }
            else if (cur is WaitForEndOfFrame) { c.m_Kind = WaitEndOfFrame; if (s_Phase >= 1 && s_Phase < 4) c.m_ResumeFrame = Time.frameCount; }
            else if (cur is WaitForFixedUpdate) c.m_Kind = WaitFixed;
            else if (cur is CustomYieldInstruction || cur is AsyncOperation) { c.m_Kind = WaitUntilDone; c.m_WaitOn = cur; }
            else if (cur is Coroutine || cur is IEnumerator)
            {
                var child = cur as Coroutine ?? StartCoroutine(c.m_Owner, (IEnumerator)cur, null);
                if (child.m_Done) c.m_Kind = WaitFrame;
                else { c.m_Kind = WaitChild; child.m_Waiter = c; return; }
            }
            else c.m_Kind = WaitFrame;
            s_Coroutines.Add(c);
        }
        static void Finish(Coroutine c)
        {
            StopCoroutine(c);
            var w = c.m_Waiter;
            c.m_Waiter = null;
            if (w != null && !w.m_Done && w.m_Kind == WaitChild) Advance(w);
        }
        static bool Ready(Coroutine c, int phase)
        {
            if (Time.frameCount < c.m_ResumeFrame) return false;
            switch (c.m_Kind)
            {
                case WaitFixed: return phase == 1;
                case WaitEndOfFrame: return phase == 4;
                case WaitFrame: return phase == 2;
                case WaitSeconds: return phase == 2 && Time.time >= c.m_ResumeTime;
                case WaitUntilDone:
                    if (phase != 2) return false;
                    var y = c.m_WaitOn as CustomYieldInstruction;
                    return y != null ? !y.keepWaiting : ((AsyncOperation)c.m_WaitOn).isDone;
            }
            return false;
        }
        static void RunCoroutines(int phase)
        {
            var list = s_Coroutines;
            s_Coroutines = new List<Coroutine>();
            foreach (var c in list)
            {
                if (c.m_Done) continue;
                bool ready;
                try { ready = Ready(c, phase); }
                catch (Exception e) { Debug.LogException(e); StopCoroutine(c); continue; }
                if (ready) Advance(c); else s_Coroutines.Add(c);
            }
        }

        // ---------------- the frame ----------------
        static void RunStarts()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                bool any = false;
                foreach (var c in s_Live.ToArray())
                {
                    if (!c.m_Live || c.m_Started || c.m_Destroyed) continue;
                    any = true;
                    c.m_Started = true;
                    var r = CallMessage(c, "Start") as IEnumerator;
                    var mb = c as MonoBehaviour;
                    if (r != null && mb != null) mb.StartCoroutineNamed(r, "Start");
                }
                if (!any) return;
            }
        }
        static void Tick(string message)
        {
            foreach (var c in s_Live.ToArray())
                if (c.m_Live && c.m_Started && !c.m_Destroyed) CallMessage(c, message);
        }
        static void CompactLive()
        {
            s_Live.RemoveAll(c => { bool gone = !c.m_Live || c.m_Destroyed; if (gone) s_LiveSet.Remove(c); return gone; });
        }

        /// Plays one frame: time advances by FrameTime; actions sent from other threads, pending scene loads, WaitForFixedUpdate, Start, Update,
        /// coroutines, AfterUpdate, LateUpdate, end-of-frame coroutines, then pending destroys.
        public static void Step()
        {
            Time.Advance(FrameTime);
            if (!s_RealTime) { WWW.WaitForEarlierLoads(TimeSpan.FromSeconds(30)); AndroidJavaObject.WaitForDevice(TimeSpan.FromSeconds(30)); }
            Input.BeginFrame();
            Action posted;
            for (int n = s_MainThread.Count; n > 0 && s_MainThread.TryDequeue(out posted); n--)
            {
                try { posted(); } catch (Exception e) { Debug.LogException(e); }
            }
            SceneManagement.SceneManager.ProcessPending();
            s_Phase = 1; RunCoroutines(1);
            RunStarts();
            s_Phase = 2;
            Tick("Update");
            RunCoroutines(2);
            var after = AfterUpdate;
            if (after != null) { try { after(); } catch (Exception e) { Debug.LogException(e); } }
            s_Phase = 3; Tick("LateUpdate");
            s_Phase = 4; RunCoroutines(4);
            ProcessDestroys();
            s_Phase = 0;
            CompactLive();
        }
        public static void Step(int frames) { for (int i = 0; i < frames; i++) Step(); }
        /// Steps until game time has advanced by the given seconds (no sleeping unless realTime).
        public static void StepSeconds(float seconds, bool realTime = false) { float end = Time.time + seconds; StepUntil(() => Time.time >= end - 1e-5f, seconds + 1f, realTime); }
        /// Steps until the condition holds (checked before each frame) or maxSeconds of game time pass; returns whether it held.
        /// realTime paces the frames in wall time (for work on other threads); otherwise no sleeping.
        public static bool StepUntil(Func<bool> condition, float maxSeconds, bool realTime = false)
        {
            float end = Time.time + maxSeconds;
            var sw = Stopwatch.StartNew(); int frames = 0;
            s_RealTime = realTime;
            try
            {
                while (!condition())
                {
                    if (Time.time >= end - 1e-5f) return false;
                    Step();
                    if (realTime) Pace(sw, ++frames);
                }
                return true;
            }
            finally { s_RealTime = false; }
        }
        static void Pace(Stopwatch sw, int frames)
        {
            double wait = frames * (double)FrameTime - sw.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        }
        /// Steps until Application.Quit (or maxSeconds of game time), pacing frames in real time if asked;
        /// after a Quit, sends OnApplicationQuit.
        public static void Run(bool realTime = true, float maxSeconds = float.PositiveInfinity)
        {
            var sw = Stopwatch.StartNew();
            float start = Time.time; int frames = 0;
            s_RealTime = realTime;
            try
            {
                while (!QuitRequested && Time.time - start < maxSeconds)
                {
                    Step();
                    if (realTime) Pace(sw, ++frames);
                }
            }
            finally { s_RealTime = false; }
            if (QuitRequested) { SendApplicationQuit(); PlayerPrefs.Save(); }
        }

        static IEnumerable<Component> AwakeComponents()
        {
            foreach (var go in s_All.ToArray())
                if (!go.m_Destroyed && go.activeInHierarchy)
                    foreach (var c in go.m_Components.ToArray())
                        if (c.m_Awoken && !c.m_Destroyed) yield return c;
        }
        /// Stand-in only: sends OnApplicationPause(paused) to every active component, as when the app goes to background.
        public static void SendApplicationPause(bool paused)
        {
            var pausing = ApplicationPausing;
            if (pausing != null) pausing(paused);
            foreach (var c in AwakeComponents()) CallMessage(c, "OnApplicationPause", paused);
        }
        static void SendApplicationQuit() { foreach (var c in AwakeComponents()) CallMessage(c, "OnApplicationQuit"); }

        /// Stand-in only: all live GameObjects (any scene, including DontDestroyOnLoad ones and prefabs).
        public static GameObject[] AllGameObjects() { return s_All.ToArray(); }

        /// Stand-in only: a new process. Destroys every object immediately and resets time, scenes, input, the OpenURL log,
        /// Quit, the device (its downloads and install referrer) and the static fields of the code built on the engine.
        public static void Reset()
        {
            s_Defer = 0; s_Deferred.Clear();
            AndroidJavaObject.ResetDevice();
            Action dropped;
            while (s_MainThread.TryDequeue(out dropped)) { }
            foreach (var go in s_All.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
                {
                    try { DestroyGameObject(go); } catch (Exception e) { Debug.LogException(e); }
                }
            s_All.Clear(); s_Live.Clear(); s_LiveSet.Clear(); s_Coroutines.Clear(); s_Destroy.Clear();
            s_Phase = 0;
            QuitRequested = false;
            Time.ResetClock();
            Input.ResetState();
            Screen.ResetState();
            SceneManagement.SceneManager.ResetState();
            Application.ResetState();
            RestoreStatics();
            var r = Resetting;
            if (r != null) r();
        }

        // The static fields, readonly ones aside, of the code built on the engine (the app, its plugins, its host) as they
        // were before any of it ran: read at the first Reset (which comes before it runs) and put back by each Reset, as a
        // new process starts them afresh. A field gets back the object it first held, with what that object holds now.
        static List<KeyValuePair<FieldInfo, object>> s_FirstStatics;
        static void RestoreStatics()
        {
            if (s_FirstStatics == null)
            {
                s_FirstStatics = new List<KeyValuePair<FieldInfo, object>>();
                Assembly engine = typeof(EngineLoop).Assembly;
                var seen = new HashSet<string> { engine.FullName };
                var todo = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
                while (todo.Count > 0)
                {
                    Assembly a = todo.Dequeue();
                    if (a.IsDynamic || !seen.Add(a.FullName) || !Array.Exists(a.GetReferencedAssemblies(), n => n.Name == engine.GetName().Name)) continue;
                    foreach (AssemblyName n in a.GetReferencedAssemblies())
                        try { todo.Enqueue(Assembly.Load(n)); } catch (Exception) { }
                    Type[] types;
                    try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                    foreach (Type t in types)
                        if (t != null && !t.ContainsGenericParameters)
                            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                                if (!f.IsLiteral && !f.IsInitOnly)
                                    try { s_FirstStatics.Add(new KeyValuePair<FieldInfo, object>(f, f.GetValue(null))); } catch (Exception) { }
                }
            }
            foreach (var s in s_FirstStatics) s.Key.SetValue(null, s.Value);
        }
    }
}
