// Stand-in for UnityEngine.GameObject: components, activity, layer and scene membership.
// Every GameObject carries a RectTransform as its transform.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal Transform m_Transform;
        [NonSerialized] internal SceneData m_Scene;
        [NonSerialized] internal bool m_IsAsset;
        [NonSerialized] internal bool m_Destroying;
        internal bool m_ActiveSelf = true;
        internal int m_Layer;

        public GameObject(string name)
        {
            Engine.EnsureContext();
            m_Name = name;
            Engine.RegisterGameObject(this);
            // Unity gives a new GameObject a plain Transform, but this stub always creates a
            // RectTransform, so transform is a RectTransform on every object.
            m_Transform = new RectTransform();
            Engine.AttachComponent(this, m_Transform, false);
        }

        public Transform transform => m_Transform;

        public int layer
        {
            get => m_Layer;
            // This stub stores any int as the layer. Unity rejects a layer outside 0 to 31 and
            // logs an error.
            set => m_Layer = value;
        }

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy => m_ActiveSelf && !m_Destroyed && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy);

        public Scene scene => new Scene(m_Scene);

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (was != activeInHierarchy) Engine.ActivityChanged(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError($"AddComponent: '{componentType}' is not a concrete Component type.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType)) return componentType.IsInstanceOfType(m_Transform) ? m_Transform : null;
            Engine.EnsureContext();
            var c = (Component)Activator.CreateInstance(componentType, true);
            Engine.AttachComponent(this, c, true);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components)
                if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_Components)
                if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.m_Components)
                if (c is T t) list.Add(t);
            foreach (var child in go.m_Transform.m_Children)
                Collect(child.gameObject, includeInactive, list);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }
}
