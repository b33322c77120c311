// Stand-in for Unity's Instantiate: copies a GameObject hierarchy with its components' serialized fields (engine stand-in, not Unity).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Game components get their serialized fields copied (public or [SerializeField], not readonly or [NonSerialized]);
    /// engine components all their fields except [NonSerialized]. References to objects inside the copied
    /// hierarchy point to the copies; lists, arrays, dictionaries and [Serializable] classes are copied by value.
    /// </summary>
    internal static class Cloner
    {
        /// <summary>
        /// Unity's serializer does not save Dictionary fields, so an object instantiated in Unity
        /// keeps whatever its constructor set. This stub copies dictionary fields entry by entry.
        /// </summary>
        private static readonly Assembly engine = typeof(Object).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        public static GameObject Clone(GameObject source, Transform parent, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            Lifecycle.Suspend();
            GameObject root = CopyTree(source, map);
            root.name = source.name + "(Clone)";
            Transform st = source.transform, rt = root.transform;
            if (parent != null)
            {
                rt.LinkParent(parent);
            }
            else
            {
                SceneRegistry.AddNewRoot(root);
            }
            if (position.HasValue)
            {
                rt.position = position.Value;
                rt.rotation = rotation.Value;
            }
            else if (parent == null)
            {
                rt.position = st.position;
                rt.rotation = st.rotation;
            }
            foreach (var pair in map)
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, pair.Value, map, 0);
                }
            }
            Lifecycle.Resume();
            return root;
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source);
            map[source] = go;
            foreach (Component c in source.ComponentList)
            {
                if (c.destroyed)
                {
                    continue;
                }
                Component copy = (Component)CreateInstance(c.GetType());
                if (c is Transform t)
                {
                    ((Transform)copy).localPosition = t.localPosition;
                    ((Transform)copy).localRotation = t.localRotation;
                }
                map[c] = copy;
                Lifecycle.Attach(go, copy);
            }
            foreach (Transform child in source.transform.ChildList)
            {
                CopyTree(child.gameObject, map).transform.LinkParent(go.transform);
            }
            return go;
        }

        private static object CreateInstance(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        private static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] result))
            {
                return result;
            }
            var list = new List<FieldInfo>();
            for (Type t = type; t != null; t = t.BaseType)
            {
                bool isEngine = t.Assembly == engine;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(Delegate).IsAssignableFrom(f.FieldType) && (isEngine ? !f.IsNotSerialized : JsonUtility.IsSerialized(f)))
                    {
                        list.Add(f);
                    }
                }
            }
            result = list.ToArray();
            fieldCache[type] = result;
            return result;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
            }
        }

        /// <summary>Unity's serializer stops at depth 10; delegates are not serialized.</summary>
        private static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            Type t = v?.GetType();
            // In this stub, a null list, array or [Serializable] class field stays null in the
            // copy. Unity's serializer instead gives such a field an empty list or array, or a new
            // instance.
            if (v == null || t.IsValueType || v is string || v is Type)
            {
                return v;
            }
            if (v is Object o)
            {
                return map.TryGetValue(o, out Object copy) ? copy : o;
            }
            if (v is Delegate || depth > 10)
            {
                return null;
            }
            if (v is UnityEvent)
            {
                return CreateInstance(t);
            }
            if (v is Array a)
            {
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                }
                return na;
            }
            if (v is IList list)
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object item in list)
                {
                    nl.Add(CopyValue(item, map, depth + 1));
                }
                return nl;
            }
            if (v is IDictionary dict)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict)
                {
                    nd[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
                }
                return nd;
            }
            if (t.IsSerializable && t.Assembly != typeof(object).Assembly)
            {
                object copy = CreateInstance(t);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            // Here, a reference to a class without [Serializable] is shared with the source. Unity
            // does not serialize such a field, so its copy keeps the copy's own value.
            return v;
        }
    }
}
