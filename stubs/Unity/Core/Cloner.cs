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
    /// hierarchy point to the copies; lists, arrays and [Serializable] classes are copied by value.
    /// </summary>
    internal static class Cloner
    {
        private static readonly Assembly engine = typeof(Object).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        public static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is ScriptableObject || !(original is GameObject || original is Component))
            {
                Object copy = (Object)CreateInstance(original.GetType());
                CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            Lifecycle.Suspend();
            try
            {
                GameObject root = CopyTree(source, map);
                root.name = source.name + "(Clone)";
                Transform st = source.transform, rt = root.transform;
                rt.localScale = st.localScale;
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
                    rt.rotation = rotation ?? Quaternion.identity;
                }
                else if (worldSpace || parent == null)
                {
                    rt.position = st.position;
                    rt.rotation = st.rotation;
                }
                else
                {
                    rt.localPosition = st.localPosition;
                    rt.localRotation = st.localRotation;
                }
                foreach (var pair in map)
                {
                    if (pair.Key is Component c && !(c is Transform))
                    {
                        CopyFields(c, pair.Value, map, 0);
                    }
                }
                foreach (var pair in map)
                {
                    if (pair.Value is Component c)
                    {
                        Lifecycle.Refresh(c);
                    }
                }
                return map[original];
            }
            finally
            {
                Lifecycle.Resume();
            }
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, true);
            go.CopyStateFrom(source);
            map[source] = go;
            foreach (Component c in source.ComponentList)
            {
                if (c.destroyed)
                {
                    continue;
                }
                Component copy;
                if (c is Transform t)
                {
                    Transform nt = (Transform)CreateInstance(t.GetType());
                    nt.localPosition = t.localPosition;
                    nt.localRotation = t.localRotation;
                    nt.localScale = t.localScale;
                    if (t is RectTransform rs)
                    {
                        var rn = (RectTransform)nt;
                        rn.anchorMin = rs.anchorMin;
                        rn.anchorMax = rs.anchorMax;
                        rn.pivot = rs.pivot;
                        rn.sizeDelta = rs.sizeDelta;
                        rn.anchoredPosition = rs.anchoredPosition;
                    }
                    copy = nt;
                }
                else
                {
                    copy = (Component)CreateInstance(c.GetType());
                }
                copy.AttachTo(go);
                go.ComponentList.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.ChildList)
            {
                GameObject cc = CopyTree(child.gameObject, map);
                cc.transform.LinkParent(go.transform);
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
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                bool isEngine = t.Assembly == engine;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    if (isEngine || ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly))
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

        private static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum || v is Type)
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
            Type t = v.GetType();
            if (t.IsValueType)
            {
                return v;
            }
            if (v is UnityEventBase)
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
            if (v is IList list && t.IsGenericType && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object item in list)
                {
                    nl.Add(CopyValue(item, map, depth + 1));
                }
                return nl;
            }
            if (v is IDictionary dict && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict)
                {
                    nd[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
                }
                return nd;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(HashSet<>))
            {
                return Activator.CreateInstance(t, v);
            }
            if (t.IsSerializable && t.Assembly != typeof(object).Assembly)
            {
                object copy = CreateInstance(t);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return v;
        }
    }
}
