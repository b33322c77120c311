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
        None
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

        internal virtual string GetName() => objectName ?? "";

        internal virtual void SetName(string value) => objectName = value;

        public int GetInstanceID() => instanceId;

        public override int GetHashCode() => instanceId;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";

        private static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object x, Object y) => ReferenceEquals(x, y) || (IsNull(x) && IsNull(y));

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        // ---- Instantiate (GameObjects: the only originals the game clones) ----

        public static T Instantiate<T>(T original) where T : Object => (T)(Object)Cloner.Clone(original as GameObject, null, null, null);
        /// <summary>
        /// An original that is not a GameObject reaches Cloner as null here. Unity also clones a
        /// Component, copying its whole GameObject and returning the copy's component, and it
        /// clones a ScriptableObject.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)(Object)Cloner.Clone(original as GameObject, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)(Object)Cloner.Clone(original as GameObject, null, position, rotation);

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
            // allowDestroyingAssets is ignored here, so an asset object is destroyed like any
            // other. Unity refuses to destroy an asset unless the flag is true.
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

        private static IEnumerable<T> Live<T>(bool includeInactive) => SceneRegistry.AllObjects(includeInactive).SelectMany(go => go.GetComponents<T>());

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => Live<T>(includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Live<T>(false).ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => FindObjectOfType<T>(findObjectsInactive == FindObjectsInactive.Include);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            return Live<T>(findObjectsInactive == FindObjectsInactive.Include).ToArray();
        }
    }
}
