// Stand-in for UnityEngine.Behaviour (enabled) and MonoBehaviour (coroutines). The messages
// (Awake, OnEnable, Start, Update, ...) are sent by Engine, found by name through reflection.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        [NonSerialized] internal bool m_Awoken;
        [NonSerialized] internal bool m_EnabledState;
        [NonSerialized] internal bool m_Started;
        [NonSerialized] internal bool m_QueuedStart;
        [NonSerialized] internal long m_Seq;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_Awoken && !m_Destroyed) Engine.UpdateEnabledState(this);
            }
        }

        public bool isActiveAndEnabled => m_EnabledState && !m_Destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_Destroyed || m_GameObject == null || m_GameObject.m_IsAsset || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }
    }
}
