// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with persistent (scene-wired)
// and runtime listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // What a scene file holds for a listener wired in the inspector: target object and method name.
    [Serializable]
    public class PersistentCall
    {
        public UnityEngine.Object target;
        public string methodName;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        // Serialized: copied by Instantiate (targets inside the copied tree are remapped).
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        // Runtime listeners are not serialized, so copies start without them (as in Unity).
        [NonSerialized] private List<Delegate> m_RuntimeCalls;

        protected abstract Type[] ArgumentTypes { get; }

        // Stand-in's own: what a scene file would wire (the host calls it while building a scene or prefab).
        public void AddPersistentListener(UnityEngine.Object target, string methodName)
        {
            if (m_PersistentCalls == null)
            {
                m_PersistentCalls = new List<PersistentCall>();
            }
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        }

        protected void AddCall(Delegate call)
        {
            if (call == null)
            {
                return;
            }
            if (m_RuntimeCalls == null)
            {
                m_RuntimeCalls = new List<Delegate>();
            }
            m_RuntimeCalls.Add(call);
        }

        // Like Unity: removes every runtime listener with the same target and method.
        protected void RemoveCall(Delegate call)
        {
            if (call == null || m_RuntimeCalls == null)
            {
                return;
            }
            m_RuntimeCalls.RemoveAll(d => ReferenceEquals(d.Target, call.Target) && d.Method.Equals(call.Method));
        }

        // Persistent calls first, then runtime ones; both lists are copied first so listeners may
        // change them while the event runs. Exceptions propagate to the caller as in Unity (the
        // event system's ExecuteEvents and the engine's callbacks log them).
        protected void InvokeCalls(object[] args, Action<Delegate> run)
        {
            if (m_PersistentCalls != null && m_PersistentCalls.Count > 0)
            {
                foreach (var call in m_PersistentCalls.ToArray())
                {
                    InvokePersistent(call, args);
                }
            }
            if (m_RuntimeCalls != null && m_RuntimeCalls.Count > 0)
            {
                foreach (var d in m_RuntimeCalls.ToArray())
                {
                    // A listener whose target is a destroyed Object is skipped (Unity's AllowInvoke).
                    var target = d.Target as UnityEngine.Object;
                    if (!ReferenceEquals(target, null) && target == null)
                    {
                        continue;
                    }
                    run(d);
                }
            }
        }

        private void InvokePersistent(PersistentCall call, object[] args)
        {
            if (call == null || call.target == null || string.IsNullOrEmpty(call.methodName))
            {
                return;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            MethodInfo method = null;
            bool withArgs = false;
            for (var t = call.target.GetType(); t != null && method == null; t = t.BaseType)
            {
                var types = ArgumentTypes;
                if (types.Length > 0)
                {
                    method = t.GetMethod(call.methodName, flags | BindingFlags.DeclaredOnly, null, types, null);
                    withArgs = method != null;
                }
                if (method == null)
                {
                    method = t.GetMethod(call.methodName, flags | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
            }
            if (method == null)
            {
                Debug.LogError("UnityEvent: no method " + call.methodName + " on " + call.target.GetType().Name);
                return;
            }
            method.Invoke(call.target, BindingFlags.DoNotWrapExceptions, null, withArgs ? args : null, null);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private static readonly Type[] s_Types = Type.EmptyTypes;
        protected override Type[] ArgumentTypes => s_Types;

        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke() => InvokeCalls(Array.Empty<object>(), d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private static readonly Type[] s_Types = { typeof(T0) };
        protected override Type[] ArgumentTypes => s_Types;

        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void Invoke(T0 arg0) => InvokeCalls(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0));
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        private static readonly Type[] s_Types = { typeof(T0), typeof(T1) };
        protected override Type[] ArgumentTypes => s_Types;

        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void Invoke(T0 arg0, T1 arg1)
            => InvokeCalls(new object[] { arg0, arg1 }, d => ((UnityAction<T0, T1>)d)(arg0, arg1));
    }
}
