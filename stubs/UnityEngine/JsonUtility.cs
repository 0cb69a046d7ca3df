// Stand-in for the Unity engine (not the engine): JsonUtility, on Newtonsoft.Json, with Unity's rules:
// an object's fields are written and read, properties never; a field counts when it is public or has
// [SerializeField], is neither static, readonly nor [NonSerialized], and its type is a primitive, a
// string, an enum, a [Serializable] type of the code's own, or an array or List of one of those.
// ISerializationCallbackReceiver is told before an object is written and after it is read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        internal static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? string.Empty : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);

        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json, s_Settings);

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null)
                throw new ArgumentNullException(nameof(objectToOverwrite));
            if (!string.IsNullOrEmpty(json))
                JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings);
        }

        private sealed class FieldResolver : DefaultContractResolver
        {
            private static bool IsLeaf(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string);

            private static bool IsList(Type t) => t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));

            private static Type Element(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

            private static bool IsOwnSerializable(Type t) =>
                t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? string.Empty).StartsWith("System", StringComparison.Ordinal);

            private static bool IsSerializable(Type t) =>
                IsLeaf(t) || IsOwnSerializable(t) || (IsList(t) && (IsLeaf(Element(t)) || IsOwnSerializable(Element(t))));

            /// <summary>Every type but a leaf or a list is written as an object of its fields.</summary>
            protected override JsonContract CreateContract(Type objectType)
            {
                if (IsLeaf(objectType) || IsList(objectType) || Nullable.GetUnderlyingType(objectType) != null)
                    return base.CreateContract(objectType);
                var contract = CreateObjectContract(objectType);
                if (contract.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return contract;
            }

            /// <summary>The fields that Unity serializes, base class first, in declaration order.</summary>
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var chain = new List<Type>();
                for (var t = objectType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                    chain.Insert(0, t);
                return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeFieldAttribute), false)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && IsSerializable(f.FieldType))
                    .Cast<MemberInfo>()
                    .ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.PropertyName = member.Name;
                property.Ignored = false;
                property.Readable = property.Writable = true;
                property.Converter = null;
                property.NullValueHandling = null;
                property.DefaultValueHandling = null;
                property.Required = Required.Default;
                return property;
            }
        }
    }
}
