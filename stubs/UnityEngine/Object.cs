// Stand-in for UnityEngine.Object: identity, the destroyed-equals-null rule, Destroy and Instantiate
// (deep copy of a GameObject tree with Unity's serialization rules, or a copy of an asset).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] internal int m_InstanceID;
        internal string m_Name = "";

        private static int s_NextID;

        public Object()
        {
            InitObject();
        }

        internal void InitObject()
        {
            m_InstanceID = ++s_NextID;
        }

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => m_Name;

        internal virtual void SetName(string value) => m_Name = value;

        public override string ToString() => $"{name} ({GetType().FullName})";

        public override int GetHashCode() => m_InstanceID;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;

        private static bool IsNullOrDestroyed(Object o) => (object)o == null || o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null, yNull = (object)y == null;
            if (xNull && yNull) return true;
            if (yNull) return x.m_Destroyed;
            if (xNull) return y.m_Destroyed;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => exists != null;

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNullOrDestroyed(obj)) return;
            Engine.QueueDestroy(obj, t);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

        public static Object Instantiate(Object original) => Clone(original, null, false);

        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, true);

        private static Object Clone(Object original, Transform parent, bool hasParent)
        {
            if (IsNullOrDestroyed(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (hasParent && IsNullOrDestroyed(parent)) parent = null;
            Engine.EnsureContext();
            if (original is GameObject go) return CloneTree(go, parent, out _);
            if (original is Component c)
            {
                CloneTree(c.gameObject, parent, out var map);
                return (Object)map[c];
            }
            // An asset (controller, texture, material...): a field-by-field copy.
            var copy = (Object)CreateInstance(original.GetType());
            var assetMap = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = copy };
            CopyFields(original, copy, assetMap, 0);
            copy.m_Name = original.m_Name + "(Clone)";
            return copy;
        }

        private static GameObject CloneTree(GameObject original, Transform parent, out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            Engine.BeginDefer();
            try
            {
                var root = CreateCopies(original, map, pairs);
                foreach (var (from, to) in pairs)
                {
                    CopyFields(from, to, map, 0);
                    FillSerializedFields(to, 0);
                }
                root.m_Name = original.m_Name + "(Clone)";
                root.transform.SetParent(parent, false);
                return root;
            }
            finally
            {
                Engine.EndDefer();
            }
        }

        private static GameObject CreateCopies(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(src.m_Name);
            copy.m_ActiveSelf = src.m_ActiveSelf;
            copy.m_Layer = src.m_Layer;
            map[src] = copy;
            map[src.transform] = copy.transform;
            pairs.Add((src.transform, copy.transform));
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var cc = (Component)CreateInstance(c.GetType());
                Engine.AttachComponent(copy, cc, false);
                map[c] = cc;
                pairs.Add((c, cc));
            }
            foreach (var child in src.transform.m_Children)
            {
                if (child.m_Destroyed) continue;
                CreateCopies(child.gameObject, map, pairs).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        // ---- Unity's serialization rules, as used by Instantiate, AddComponent and JsonUtility ----

        private static readonly Assembly StubAssembly = typeof(Object).Assembly;
        private static readonly Dictionary<Type, List<FieldInfo>> s_CopyFields = new Dictionary<Type, List<FieldInfo>>();
        private static readonly Dictionary<Type, List<FieldInfo>> s_FillFields = new Dictionary<Type, List<FieldInfo>>();
        private const int MaxDepth = 10;

        internal static object CreateInstance(Type t)
        {
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            var o = RuntimeHelpers.GetUninitializedObject(t);
            if (o is Object uo) uo.InitObject();
            return o;
        }

        internal static bool IsUnityEvent(Type t)
        {
            for (var c = t; c != null; c = c.BaseType)
                if (c.Name == "UnityEventBase") return true;
            return false;
        }

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static bool IsCustomSerializable(Type t) =>
            !t.IsAbstract && !t.IsInterface && !t.IsPrimitive && !t.IsEnum && t.IsDefined(typeof(SerializableAttribute), false)
            && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t);

        private static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray)
            {
                var e = t.GetElementType();
                return t.GetArrayRank() == 1 && !e.IsArray && !IsList(e) && IsSerializableType(e);
            }
            if (IsList(t))
            {
                var e = t.GetGenericArguments()[0];
                return !e.IsArray && !IsList(e) && IsSerializableType(e);
            }
            if (t.IsValueType)
                return t.Assembly == StubAssembly || IsCustomSerializable(t);
            return IsUnityEvent(t) || IsCustomSerializable(t);
        }

        internal static bool IsMarkedSerialized(FieldInfo f) =>
            !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && !f.IsLiteral && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        // Stand-in types copy every instance field but [NonSerialized] ones; other code follows Unity's rule.
        private static List<FieldInfo> CopyableFields(Type t)
        {
            if (s_CopyFields.TryGetValue(t, out var list)) return list;
            list = new List<FieldInfo>();
            for (var c = t; c != null && c != typeof(object); c = c.BaseType)
            {
                foreach (var f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral) continue;
                    if (c.Assembly != StubAssembly && (!IsMarkedSerialized(f) || !IsSerializableType(f.FieldType))) continue;
                    list.Add(f);
                }
            }
            s_CopyFields[t] = list;
            return list;
        }

        private static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            foreach (var f in CopyableFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
        }

        private static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var t = v.GetType();
            // Past MaxDepth the original reference itself goes into the copy, so both objects
            // share it; Unity's serializer stops at its depth limit rather than sharing
            // references.
            if (t.IsValueType || v is string || depth > MaxDepth) return v;
            if (v is Array a)
            {
                var e = t.GetElementType();
                if (a.Rank != 1 || e.IsValueType || e == typeof(string)) return a.Clone();
                var na = Array.CreateInstance(e, a.Length);
                // A null element of a [Serializable] class type stays null in these array and list
                // copies, whereas Unity's serializer, which keeps no nulls for such classes, would
                // give the copy a new instance.
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (IsList(t))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) nl.Add(CopyValue(item, map, depth + 1));
                return nl;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry de in (IDictionary)v) nd[de.Key] = CopyValue(de.Value, map, depth + 1);
                return nd;
            }
            if (IsUnityEvent(t) || IsCustomSerializable(t))
            {
                // The copy takes the value's runtime type, so a derived instance held in a field
                // of a base type stays derived; Unity's serializer, outside [SerializeReference],
                // would rebuild it as the field's declared type.
                var n = CreateInstance(t);
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return v;
        }

        // Like Unity's serializer: a null public/[SerializeField] UnityEvent or [Serializable] class field gets an instance.
        internal static void FillSerializedFields(object target, int depth)
        {
            var t = target.GetType();
            if (!s_FillFields.TryGetValue(t, out var list))
            {
                list = new List<FieldInfo>();
                for (var c = t; c != null && c != typeof(object); c = c.BaseType)
                {
                    foreach (var f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!IsMarkedSerialized(f)) continue;
                        if (IsUnityEvent(f.FieldType) ? !f.FieldType.IsAbstract : !f.FieldType.IsValueType && IsCustomSerializable(f.FieldType)) list.Add(f);
                    }
                }
                s_FillFields[t] = list;
            }
            foreach (var f in list)
            {
                var v = f.GetValue(target);
                if (v == null)
                {
                    v = CreateInstance(f.FieldType);
                    f.SetValue(target, v);
                }
                if (depth < MaxDepth && !IsUnityEvent(f.FieldType)) FillSerializedFields(v, depth + 1);
            }
        }
    }
}
