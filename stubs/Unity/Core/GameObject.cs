// Stand-in for UnityEngine.GameObject, LayerMask and SendMessageOptions (engine stand-in, not Unity).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed class GameObject : Object
    {
        /// <summary>The project's tags; assigning any other throws UnityException as in Unity.</summary>
        internal static readonly string[] Tags = { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController" };

        [NonSerialized] internal readonly List<Component> ComponentList = new List<Component>();
        [NonSerialized] internal SceneData owner;
        [NonSerialized] private bool active = true;
        [NonSerialized] private string tagName = "Untagged";
        [NonSerialized] private int layerIndex;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            SetName(name);
            Lifecycle.Suspend();
            try
            {
                Lifecycle.Attach(this, new Transform());
                SceneRegistry.AddNewRoot(this);
                foreach (Type t in components)
                {
                    AddComponent(t);
                }
            }
            finally
            {
                Lifecycle.Resume();
            }
        }

        /// <summary>Made by the cloner: no Transform yet, placed by the caller.</summary>
        internal GameObject(string name, bool bare)
        {
            SetName(name);
        }

        public Transform transform => ComponentList.Count > 0 ? (Transform)ComponentList[0] : null;

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.ParentRaw)
                {
                    if (!t.gameObject.active)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public bool isStatic { get; set; }

        public string tag
        {
            get => tagName;
            set
            {
                if (Array.IndexOf(Tags, value) < 0)
                {
                    throw new UnityException("Tag: " + value + " is not defined.");
                }
                tagName = value;
            }
        }

        public int layer
        {
            get => layerIndex;
            set
            {
                if (value < 0 || value > 31)
                {
                    Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]");
                    return;
                }
                layerIndex = value;
            }
        }

        public Scene scene => SceneRegistry.SceneOf(this);

        public bool CompareTag(string tag) => tagName == tag;

        internal void SetActiveRaw(bool value) => active = value;

        internal void CopyStateFrom(GameObject o)
        {
            active = o.active;
            tagName = o.tagName;
            layerIndex = o.layerIndex;
        }

        public void SetActive(bool value)
        {
            if (active == value || destroyed)
            {
                return;
            }
            active = value;
            Lifecycle.RefreshHierarchy(this);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (destroyed)
            {
                throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(transform is RectTransform))
                {
                    RectTransform rt = new RectTransform();
                    rt.TakeOver(transform);
                    ComponentList[0] = rt;
                    rt.AttachTo(this);
                    return rt;
                }
                return transform;
            }
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), false) && GetComponent(componentType) != null)
            {
                Debug.LogWarning("Can't add component '" + componentType.Name + "' to " + name + " because it disallows multiple components of that type.");
                return null;
            }
            Lifecycle.Suspend();
            try
            {
                foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>())
                {
                    foreach (Type need in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    {
                        if (need != null && GetComponent(need) == null)
                        {
                            AddComponent(need);
                        }
                    }
                }
                Component c = (Component)Activator.CreateInstance(componentType, true);
                Lifecycle.Attach(this, c);
                return c;
            }
            finally
            {
                Lifecycle.Resume();
            }
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in ComponentList)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(string type) => ComponentList.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => ComponentList.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public Component[] GetComponents(Type type) => ComponentList.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();

        internal IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            foreach (Component c in ComponentList)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    yield return c;
                }
            }
            foreach (Transform child in transform.ChildList.ToArray())
            {
                foreach (Component c in child.gameObject.InChildren(type, includeInactive))
                {
                    yield return c;
                }
            }
        }

        internal IEnumerable<Component> InParent(Type type, bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.ParentRaw)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in t.gameObject.ComponentList)
                {
                    if (type.IsInstanceOfType(c) && !c.destroyed)
                    {
                        yield return c;
                    }
                }
            }
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)InChildren(typeof(T), includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); result.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)InParent(typeof(T), includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => InParent(typeof(T), includeInactive).Cast<T>().ToArray();

        // ---- messages ----

        /// <summary>Calls the named method on every MonoBehaviour of this object (disabled ones too, as trigger messages are).</summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (Component c in ComponentList.ToArray())
            {
                if (c is MonoBehaviour && !c.destroyed)
                {
                    received |= Lifecycle.CallMessage(c, methodName, value);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        // ---- static search ----

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.TrimStart('/').Split('/');
                foreach (GameObject root in SceneRegistry.AllObjects(false).Where(g => g.transform.ParentRaw == null && g.name == parts[0]))
                {
                    Transform t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy)
                    {
                        return t.gameObject;
                    }
                }
                return null;
            }
            return SceneRegistry.AllObjects(false).FirstOrDefault(g => g.name == name);
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            if (Array.IndexOf(Tags, tag) < 0)
            {
                throw new UnityException("Tag: " + tag + " is not defined.");
            }
            return SceneRegistry.AllObjects(false).Where(g => g.tagName == tag).ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString());
    }

    public enum PrimitiveType
    {
        Sphere,
        Capsule,
        Cylinder,
        Cube,
        Plane,
        Quad
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", "LocalPlayer", "RemotePlayer" };

        public int value;

        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);

        public static string LayerToName(int layer) => layer >= 0 && layer < Names.Length ? Names[layer] ?? "" : "";

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int i = NameToLayer(n);
                if (i >= 0)
                {
                    mask |= 1 << i;
                }
            }
            return mask;
        }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };
    }
}
