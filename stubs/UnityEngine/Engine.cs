// Stand-in's own: the engine's frame loop (Unity's player loop), the message dispatch by
// reflection, the coroutine scheduler, the simulated clock (Time) and the SynchronizationContext
// that resumes awaits on the frame loop. The host drives it with Step / RunUntilIdle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Stands in for Unity's player loop without FixedUpdate, physics or rendering. One Step runs
    /// queued async continuations, scene operations, pending Start calls, Update, coroutines
    /// resumed after Update, LateUpdate, end-of-frame coroutines, and then the destroys that were
    /// queued or whose delay has run out. RunUntilIdle repeats Step while any of that work is left
    /// or async work is still counted as running. Unity runs its loop on its own, but here nothing
    /// moves unless the host calls Step.
    /// </summary>
    public static class Engine
    {
        private enum Phase { None, Start, Update, Coroutines, LateUpdate, EndOfFrame, Cleanup }

        private static readonly HashSet<GameObject> s_GameObjects = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);
        private static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        private static bool s_BehavioursDirty;
        private static readonly List<Behaviour> s_StartQueue = new List<Behaviour>();
        private static readonly List<Behaviour> s_PendingActivation = new List<Behaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<Object> s_DestroyQueue = new List<Object>();
        private static readonly List<(double time, Object obj)> s_DelayedDestroys = new List<(double, Object)>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<Type, int> s_Orders = new Dictionary<Type, int>();
        private static EngineContext s_Context = new EngineContext();
        private static int s_DeferDepth;
        private static long s_Seq;
        private static bool s_InStep;
        private static Phase s_Phase;
        internal static int s_AssetDepth;
        internal static SceneData s_Building;
        internal static int s_Frame;
        internal static double s_Time;
        internal static float s_DeltaTime = 1f / 60f;

        // Stand-in's own: exceptions the engine caught and logged (from messages, coroutines, posted work).
        public static readonly List<Exception> Exceptions = new List<Exception>();

        // ---- host API ----

        public static void Step()
        {
            EnsureContext();
            int rate = Application.targetFrameRate;
            // Frame length comes only from targetFrameRate and is never measured, so a rate of 30
            // gives 1/30 s each frame. Unity's deltaTime is the measured interval, scaled by
            // Time.timeScale, and Time here has no timeScale.
            s_DeltaTime = 1f / (rate > 0 ? rate : 60);
            s_InStep = true;
            try
            {
                RunPosted();
                SceneManager.ProcessOps();
                s_Phase = Phase.Start;
                RunStarts();
                s_Phase = Phase.Update;
                SendToStarted("Update");
                s_Phase = Phase.Coroutines;
                RunCoroutines(false);
                s_Phase = Phase.LateUpdate;
                SendToStarted("LateUpdate");
                s_Phase = Phase.EndOfFrame;
                RunCoroutines(true);
                s_Phase = Phase.Cleanup;
                ProcessDestroys();
                SceneManager.ProcessOps();
                ProcessDestroys();
            }
            finally
            {
                s_InStep = false;
                s_Phase = Phase.None;
                s_Coroutines.RemoveAll(c => c.m_Done);
                s_Time += s_DeltaTime;
                s_Frame++;
            }
        }

        public static bool Pending => s_Context.HasWork || PendingInEngine();

        public static int RunUntilIdle(int maxFrames = 100000)
        {
            EnsureContext();
            int frames = 0;
            while (frames < maxFrames && Pending)
            {
                // Only an async method waiting on outside work (another thread): give it a moment.
                if (!PendingInEngine()) s_Context.WaitForPost(10);
                Step();
                frames++;
            }
            return frames;
        }

        public static void Reset()
        {
            foreach (var go in s_GameObjects)
            {
                go.m_Destroyed = true;
                foreach (var c in go.m_Components) c.m_Destroyed = true;
            }
            foreach (var c in s_Coroutines) c.m_Done = true;
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_StartQueue.Clear();
            s_PendingActivation.Clear();
            s_Coroutines.Clear();
            s_DestroyQueue.Clear();
            s_DelayedDestroys.Clear();
            s_DeferDepth = 0;
            s_AssetDepth = 0;
            s_Building = null;
            s_Context = new EngineContext();
            SynchronizationContext.SetSynchronizationContext(s_Context);
            s_Time = 0;
            s_Frame = 0;
            s_DeltaTime = 1f / 60f;
            SceneManager.ResetState();
            Resources.ResetState();
            Application.ResetState();
            Input.ResetState();
            Exceptions.Clear();
        }

        // ---- internals used by the other engine files ----

        internal static void EnsureContext()
        {
            if (SynchronizationContext.Current != s_Context) SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        internal static SceneData TargetScene => s_Building ?? SceneManager.s_Active;

        internal static void LogException(Exception e)
        {
            Exceptions.Add(e);
            Console.Error.WriteLine(e);
        }

        private static bool PendingInEngine()
        {
            if (SceneManager.HasPendingOps || s_DestroyQueue.Count > 0 || s_DelayedDestroys.Count > 0) return true;
            foreach (var c in s_Coroutines)
                if (!c.m_Done) return true;
            foreach (var b in s_StartQueue)
                if (!b.m_Destroyed && b.m_EnabledState && !b.m_Started) return true;
            return false;
        }

        private static void RunPosted()
        {
            foreach (var (callback, state) in s_Context.Take())
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    LogException(e);
                }
            }
        }

        internal static void RegisterGameObject(GameObject go)
        {
            s_GameObjects.Add(go);
            if (s_AssetDepth > 0)
            {
                go.m_IsAsset = true;
                return;
            }
            go.m_Scene = TargetScene;
            go.m_Scene?.roots.Add(go);
        }

        internal static void AttachComponent(GameObject go, Component c, bool fill)
        {
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (fill) Object.FillSerializedFields(c, 0);
            if (c is Behaviour b && !go.m_IsAsset)
            {
                b.m_Seq = ++s_Seq;
                s_Behaviours.Add(b);
                s_BehavioursDirty = true;
                if (s_DeferDepth > 0) s_PendingActivation.Add(b);
                else Activate(b);
            }
        }

        internal static void SetScene(GameObject go, SceneData scene)
        {
            go.m_Scene = scene;
            foreach (var child in go.transform.m_Children) SetScene(child.gameObject, scene);
        }

        private static void Subtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var child in go.transform.m_Children) Subtree(child.gameObject, list);
        }

        internal static void BeginDefer() => s_DeferDepth++;

        internal static void EndDefer()
        {
            if (--s_DeferDepth > 0) return;
            while (s_PendingActivation.Count > 0)
            {
                var list = new List<Behaviour>(s_PendingActivation);
                s_PendingActivation.Clear();
                SortByOrder(list);
                foreach (var b in list) Activate(b);
            }
        }

        private static void Activate(Behaviour b)
        {
            var go = b.m_GameObject;
            if (b.m_Destroyed || go == null || go.m_IsAsset || !go.activeInHierarchy) return;
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                Send(b, "Awake");
                if (b.m_Destroyed) return;
            }
            UpdateEnabledState(b);
        }

        internal static void UpdateEnabledState(Behaviour b)
        {
            bool should = b.m_Awoken && b.m_Enabled && !b.m_Destroyed && !b.m_GameObject.m_Destroying && b.m_GameObject.activeInHierarchy;
            if (should == b.m_EnabledState) return;
            b.m_EnabledState = should;
            if (should)
            {
                if (!b.m_Started && !b.m_QueuedStart)
                {
                    b.m_QueuedStart = true;
                    s_StartQueue.Add(b);
                }
                Send(b, "OnEnable");
            }
            else
            {
                Send(b, "OnDisable");
            }
        }

        internal static void ActivityChanged(GameObject go)
        {
            var list = new List<GameObject>();
            Subtree(go, list);
            bool active = go.activeInHierarchy;
            foreach (var g in list)
            {
                foreach (var c in g.m_Components.ToArray())
                {
                    if (!(c is Behaviour b) || g.m_IsAsset) continue;
                    if (!active)
                    {
                        UpdateEnabledState(b);
                        if (b is MonoBehaviour mb) StopCoroutines(mb);
                    }
                    else if (g.activeInHierarchy)
                    {
                        if (s_DeferDepth > 0) s_PendingActivation.Add(b);
                        else Activate(b);
                    }
                }
            }
        }

        private static int Order(Type t)
        {
            if (!s_Orders.TryGetValue(t, out int order))
            {
                var attr = (DefaultExecutionOrder)Attribute.GetCustomAttribute(t, typeof(DefaultExecutionOrder), true);
                s_Orders[t] = order = attr?.order ?? 0;
            }
            return order;
        }

        private static void SortByOrder(List<Behaviour> list)
        {
            list.Sort((a, b) =>
            {
                int c = Order(a.GetType()).CompareTo(Order(b.GetType()));
                // Ties fall back to creation sequence, so Awake, Start and Update run among
                // scripts of equal execution order in a repeatable order. Unity guarantees no
                // order among such scripts.
                return c != 0 ? c : a.m_Seq.CompareTo(b.m_Seq);
            });
        }

        // The most-derived parameterless instance method of that name, private ones included.
        private static MethodInfo FindMessage(Type type, string message)
        {
            if (s_Messages.TryGetValue((type, message), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(Behaviour); t = t.BaseType)
                m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            s_Messages[(type, message)] = m;
            return m;
        }

        internal static object Send(Behaviour b, string message)
        {
            var m = FindMessage(b.GetType(), message);
            if (m == null) return null;
            try
            {
                return m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                LogException(e);
                return null;
            }
        }

        private static Behaviour[] LiveBehaviours()
        {
            if (s_BehavioursDirty)
            {
                s_Behaviours.RemoveAll(b => b.m_Destroyed);
                SortByOrder(s_Behaviours);
                s_BehavioursDirty = false;
            }
            return s_Behaviours.ToArray();
        }

        private static void RunStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                var list = new List<Behaviour>(s_StartQueue);
                s_StartQueue.Clear();
                foreach (var b in list) b.m_QueuedStart = false;
                SortByOrder(list);
                foreach (var b in list)
                {
                    if (b.m_Destroyed || b.m_Started || !b.m_EnabledState) continue;
                    b.m_Started = true;
                    if (Send(b, "Start") is IEnumerator routine && b is MonoBehaviour mb && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
                        StartCoroutine(mb, routine);
                }
            }
        }

        private static void SendToStarted(string message)
        {
            foreach (var b in LiveBehaviours())
                if (!b.m_Destroyed && b.m_Started && b.m_EnabledState) Send(b, message);
        }

        // Stand-in's own: OnApplicationQuit and the like, to every awake behaviour on an active object.
        internal static void SendToAll(string message)
        {
            foreach (var b in LiveBehaviours())
                if (!b.m_Destroyed && b.m_Awoken && b.m_GameObject.activeInHierarchy) Send(b, message);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            EnsureContext();
            var c = new Coroutine { m_Owner = owner };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Resume(c);
            return c;
        }

        private static void Resume(Coroutine c)
        {
            c.m_Wait = null;
            while (!c.m_Done)
            {
                var top = c.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    Finish(c);
                    return;
                }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.m_Stack.Push(nested);
                    continue;
                }
                Wait(c, y);
                return;
            }
        }

        private static void Wait(Coroutine c, object y)
        {
            int next = s_InStep ? s_Frame + 1 : s_Frame;
            c.m_Wait = y;
            c.m_ResumeFrame = next;
            switch (y)
            {
                case WaitForEndOfFrame _:
                    if (s_InStep && s_Phase < Phase.EndOfFrame) c.m_ResumeFrame = s_Frame;
                    break;
                case WaitForSeconds w:
                    c.m_ResumeTime = s_Time + w.m_Seconds;
                    break;
                case Coroutine child:
                    if (child.m_Done) c.m_Wait = null;
                    else child.m_Waiters.Add(c);
                    break;
            }
        }

        private static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (s_Frame < c.m_ResumeFrame) return false;
            switch (c.m_Wait)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case Coroutine _: return false;
                case WaitForSeconds _: return !endOfFrame && s_Time >= c.m_ResumeTime - 1e-9;
                case AsyncOperation op: return !endOfFrame && op.isDone;
                default: return !endOfFrame;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in s_Coroutines.ToArray())
                if (!c.m_Done && Ready(c, endOfFrame)) Resume(c);
        }

        private static void Finish(Coroutine c)
        {
            c.m_Done = true;
            c.m_Stack.Clear();
            var waiters = c.m_Waiters.ToArray();
            c.m_Waiters.Clear();
            foreach (var w in waiters)
                if (!w.m_Done && ReferenceEquals(w.m_Wait, c)) Resume(w);
        }

        // Stopped routines count as finished for whoever waits on them, so no waiter hangs.
        internal static void StopCoroutines(MonoBehaviour owner)
        {
            var stopped = new List<Coroutine>();
            foreach (var c in s_Coroutines)
            {
                if (c.m_Done || !ReferenceEquals(c.m_Owner, owner)) continue;
                c.m_Done = true;
                stopped.Add(c);
            }
            foreach (var c in stopped)
            {
                c.m_Done = false;
                Finish(c);
            }
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object o, float t)
        {
            if (t > 0) s_DelayedDestroys.Add((s_Time + t, o));
            else if (!s_DestroyQueue.Exists(x => ReferenceEquals(x, o))) s_DestroyQueue.Add(o);
        }

        private static void ProcessDestroys()
        {
            for (int i = s_DelayedDestroys.Count - 1; i >= 0; i--)
            {
                if (s_DelayedDestroys[i].time > s_Time + 1e-9) continue;
                s_DestroyQueue.Add(s_DelayedDestroys[i].obj);
                s_DelayedDestroys.RemoveAt(i);
            }
            while (s_DestroyQueue.Count > 0)
            {
                var o = s_DestroyQueue[0];
                s_DestroyQueue.RemoveAt(0);
                DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if ((object)o == null || o.m_Destroyed) return;
            switch (o)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    o.m_Destroyed = true;
                    break;
            }
        }

        private static void Shutdown(Behaviour b)
        {
            if (b.m_EnabledState)
            {
                b.m_EnabledState = false;
                Send(b, "OnDisable");
            }
            if (b is MonoBehaviour mb) StopCoroutines(mb);
        }

        private static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                Shutdown(b);
                if (b.m_Awoken) Send(b, "OnDestroy");
                s_BehavioursDirty = true;
            }
            c.m_GameObject?.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroying) return;
            var list = new List<GameObject>();
            Subtree(go, list);
            foreach (var g in list) g.m_Destroying = true;
            foreach (var g in list)
                foreach (var c in g.m_Components.ToArray())
                    if (c is Behaviour b) Shutdown(b);
            foreach (var g in list)
                foreach (var c in g.m_Components.ToArray())
                    if (c is Behaviour b && b.m_Awoken && !b.m_Destroyed) Send(b, "OnDestroy");
            var t = go.transform;
            if ((object)t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            else go.m_Scene?.roots.Remove(go);
            foreach (var g in list)
            {
                g.m_Destroyed = true;
                foreach (var c in g.m_Components) c.m_Destroyed = true;
                s_GameObjects.Remove(g);
            }
            s_BehavioursDirty = true;
        }

        // Runs posted work at the next frame; Send runs inline. Counts async void methods in flight.
        private sealed class EngineContext : SynchronizationContext
        {
            private readonly object m_Lock = new object();
            private List<(SendOrPostCallback, object)> m_Queue = new List<(SendOrPostCallback, object)>();
            private int m_Operations;

            public bool HasWork
            {
                get
                {
                    lock (m_Lock) return m_Queue.Count > 0 || Volatile.Read(ref m_Operations) > 0;
                }
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (m_Lock)
                {
                    m_Queue.Add((d, state));
                    Monitor.PulseAll(m_Lock);
                }
            }

            /// <summary>
            /// Runs the callback at once on whatever thread calls it. Unity's
            /// UnitySynchronizationContext runs inline only on the main thread; from other threads
            /// it queues the work and blocks until the frame loop has run it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);

            public override SynchronizationContext CreateCopy() => this;

            public override void OperationStarted() => Interlocked.Increment(ref m_Operations);

            public override void OperationCompleted() => Interlocked.Decrement(ref m_Operations);

            public List<(SendOrPostCallback, object)> Take()
            {
                lock (m_Lock)
                {
                    var q = m_Queue;
                    m_Queue = new List<(SendOrPostCallback, object)>();
                    return q;
                }
            }

            public void WaitForPost(int milliseconds)
            {
                lock (m_Lock)
                {
                    if (m_Queue.Count == 0) Monitor.Wait(m_Lock, milliseconds);
                }
            }
        }
    }

    // Simulated clock: each frame adds 1 / Application.targetFrameRate (60 when unset).
    public static class Time
    {
        /// <summary>
        /// Time.time is the double sum of frame lengths cast to float. This Time class has only
        /// time and deltaTime, while Unity's also offers members such as timeScale, frameCount and
        /// unscaledTime.
        /// </summary>
        public static float time => (float)Engine.s_Time;

        public static float deltaTime => Engine.s_DeltaTime;
    }
}
