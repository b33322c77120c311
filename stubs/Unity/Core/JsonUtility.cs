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
        /// <summary>Fields as Unity serializes them; properties, [JsonProperty] names, dictionaries and DateTime are ignored.</summary>
        private sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var list = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Supported(f.FieldType))
                        {
                            list.Add(f);
                        }
                    }
                }
                return list;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                return GetSerializableMembers(type).Select(m =>
                {
                    JsonProperty p = base.CreateProperty(m, MemberSerialization.Fields);
                    p.PropertyName = m.Name;
                    p.Readable = p.Writable = true;
                    p.Ignored = false;
                    p.Required = Required.Default;
                    p.Converter = null;
                    p.NullValueHandling = null;
                    p.DefaultValueHandling = null;
                    if (p.PropertyType == typeof(string))
                    {
                        p.ValueProvider = new NullAsEmpty(p.ValueProvider);
                    }
                    return p;
                }).ToList();
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract c = base.CreateObjectContract(objectType);
                if (c.DefaultCreator == null && !objectType.IsAbstract)
                {
                    c.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                }
                c.CreatorParameters.Clear();
                c.OverrideCreator = null;
                return c;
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
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MaxDepth = 10
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            return obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            try
            {
                return JsonConvert.DeserializeObject(json, type, settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            try
            {
                JsonConvert.PopulateObject(json, objectToOverwrite, settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }
}
