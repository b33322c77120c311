// Stand-in for UnityEngine.JsonUtility: public and [SerializeField] fields only, through Newtonsoft.Json (engine stand-in, not Unity).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        /// <summary>A field Unity serializes: public or [SerializeField], not readonly or [NonSerialized].</summary>
        internal static bool IsSerialized(FieldInfo f) => !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        /// <summary>Fields as Unity serializes them, under their own names; properties, dictionaries and DateTime are left out.</summary>
        private sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return objectType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => IsSerialized(f) && Supported(f.FieldType))
                    .ToList<MemberInfo>();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, MemberSerialization.Fields);
                p.PropertyName = member.Name;
                if (p.PropertyType == typeof(string))
                {
                    p.ValueProvider = new NullAsEmpty(p.ValueProvider);
                }
                return p;
            }

            /// <summary>Unity writes a null string as "".</summary>
            private sealed class NullAsEmpty : IValueProvider
            {
                private readonly IValueProvider inner;
                public NullAsEmpty(IValueProvider inner) { this.inner = inner; }
                public object GetValue(object target) => inner.GetValue(target) ?? "";
                public void SetValue(object target, object value) => inner.SetValue(target, value);
            }

            private static bool Supported(Type t)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string))
                {
                    return true;
                }
                if (t.IsArray)
                {
                    return t.GetArrayRank() == 1 && Supported(t.GetElementType());
                }
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return Supported(t.GetGenericArguments()[0]);
                }
                // Fields that hold a UnityEngine.Object are dropped from the JSON here. Unity's
                // JsonUtility writes them as an object holding the referenced instance ID.
                if (typeof(Object).IsAssignableFrom(t) || t.Assembly == typeof(object).Assembly || t.IsGenericType)
                {
                    return false;
                }
                return t.IsSerializable || (t.IsValueType && t.Assembly == typeof(Object).Assembly);
            }
        }

        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, settings);

        /// <summary>
        /// Nothing here rejects a T that derives from UnityEngine.Object. Unity's
        /// JsonUtility.FromJson throws for such types, such as MonoBehaviour or ScriptableObject,
        /// and points to FromJsonOverwrite instead.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
    }
}
