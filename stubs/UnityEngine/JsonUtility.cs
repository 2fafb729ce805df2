// Stand-in for UnityEngine.JsonUtility, on Newtonsoft.Json with Unity's serializer rules: public and
// [SerializeField] instance fields (not readonly, not [NonSerialized]) of supported types, no properties;
// objects made with their parameterless constructor (private too) or else left uninitialised.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            FloatParseHandling = FloatParseHandling.Double,
            CheckAdditionalContent = true,
        };

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            // Only an object can be the root: arrays, lists and primitives give an empty object.
            var t = obj.GetType();
            if (t.IsPrimitive || obj is string || obj is System.Collections.IEnumerable || t.IsEnum) return "{}";
            using (var sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
            using (var writer = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
            {
                JsonSerializer.Create(Settings).Serialize(writer, obj);
                return sw.ToString();
            }
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{type.Name}.'");
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)))
                {
                    var value = JsonSerializer.Create(Settings).Deserialize(reader, type);
                    return value ?? (type.IsValueType ? Activator.CreateInstance(type) : null);
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        internal static bool IsSupported(Type t)
        {
            if (t == typeof(string) || t.IsEnum) return true;
            if (t.IsPrimitive) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            var element = t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType() : Object.IsList(t) ? t.GetGenericArguments()[0] : null;
            if (element != null) return !element.IsArray && !Object.IsList(element) && IsSupported(element);
            return Object.IsCustomSerializable(t) && !typeof(System.Collections.IEnumerable).IsAssignableFrom(t);
        }

        // Unity writes no nulls: a null string is "", a null array or list is empty, a null class is a default one.
        internal static object DefaultFor(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (Object.IsList(t)) return Activator.CreateInstance(t);
            if (!t.IsValueType && Object.IsCustomSerializable(t) && !Recursive(t, t, new HashSet<Type>())) return Object.CreateInstance(t);
            return null;
        }

        // A class reachable from its own fields would nest without end (Unity stops at depth 10); those stay null.
        private static bool Recursive(Type root, Type t, HashSet<Type> seen)
        {
            if (!seen.Add(t)) return false;
            foreach (var f in UnityContractResolver.Fields(t))
            {
                var ft = f.FieldType.IsArray ? f.FieldType.GetElementType() : Object.IsList(f.FieldType) ? f.FieldType.GetGenericArguments()[0] : f.FieldType;
                if (ft == root || (!ft.IsPrimitive && ft != typeof(string) && Recursive(root, ft, seen))) return true;
            }
            return false;
        }

        private sealed class UnityContractResolver : DefaultContractResolver
        {
            private static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();

            internal static List<FieldInfo> Fields(Type type)
            {
                lock (s_Fields)
                {
                    if (s_Fields.TryGetValue(type, out var list)) return list;
                    list = new List<FieldInfo>();
                    var chain = new List<Type>();
                    for (var c = type; c != null && c != typeof(object) && c != typeof(ValueType); c = c.BaseType) chain.Insert(0, c);
                    foreach (var c in chain)
                    {
                        // The engine's own base classes (Object, Component, MonoBehaviour...) add nothing.
                        if (c.Assembly == typeof(Object).Assembly && typeof(Object).IsAssignableFrom(c)) continue;
                        foreach (var f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            if (!Object.IsMarkedSerialized(f)) continue;
                            if (IsSupported(f.FieldType)) list.Add(f);
                        }
                    }
                    s_Fields[type] = list;
                    return list;
                }
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                new List<MemberInfo>(Fields(objectType));

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                var field = (FieldInfo)member;
                property.PropertyName = field.Name;
                property.Readable = true;
                property.Writable = true;
                property.Ignored = false;
                property.ValueProvider = new NoNullValueProvider(property.ValueProvider, field.FieldType);
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                contract.DefaultCreator = () => Object.CreateInstance(objectType);
                contract.DefaultCreatorNonPublic = false;
                contract.OverrideCreator = null;
                return contract;
            }
        }

        private sealed class NoNullValueProvider : IValueProvider
        {
            private readonly IValueProvider _inner;
            private readonly Type _type;

            public NoNullValueProvider(IValueProvider inner, Type type)
            {
                _inner = inner;
                _type = type;
            }

            public object GetValue(object target) => _inner.GetValue(target) ?? DefaultFor(_type);

            public void SetValue(object target, object value) => _inner.SetValue(target, value);
        }
    }
}
