// Stand-in for UnityEngine.Object: names, Unity null semantics, Instantiate, Destroy and the Find functions (engine stand-in, not Unity).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsInactive
    {
        Exclude,
        Include
    }

    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        private static int nextId;

        [NonSerialized] private string objectName;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] private readonly int instanceId = System.Threading.Interlocked.Increment(ref nextId);

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        public HideFlags hideFlags { get; set; }

        internal virtual string GetName() => objectName ?? "";

        internal virtual void SetName(string value) => objectName = value;

        public int GetInstanceID() => instanceId;

        public override int GetHashCode() => instanceId;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";

        private static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object x, Object y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            bool xn = IsNull(x), yn = IsNull(y);
            return xn && yn;
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        // ---- Instantiate ----

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, true, position, rotation);

        // ---- Destroy ----

        /// <summary>Destroys the object at the end of the frame (or after <paramref name="t"/> seconds).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj)
            {
                Lifecycle.ScheduleDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (obj)
            {
                Lifecycle.DestroyNow(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go)
            {
                SceneRegistry.MoveToDontDestroyOnLoad(go.transform.root.gameObject);
            }
        }

        // ---- Find ----

        private static IEnumerable<Object> Live(Type type, bool includeInactive)
        {
            foreach (GameObject go in SceneRegistry.AllObjects(includeInactive))
            {
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.ComponentList)
                {
                    if (type.IsInstanceOfType(c) && c)
                    {
                        yield return c;
                    }
                }
            }
        }

        public static T FindObjectOfType<T>() where T : Object => (T)Live(typeof(T), false).FirstOrDefault();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)Live(typeof(T), includeInactive).FirstOrDefault();
        public static Object FindObjectOfType(Type type) => Live(type, false).FirstOrDefault();
        public static Object FindObjectOfType(Type type, bool includeInactive) => Live(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Live(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Live(typeof(T), includeInactive).Cast<T>().ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => FindObjectOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => FindObjectOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            return FindObjectsOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
        }
    }
}
