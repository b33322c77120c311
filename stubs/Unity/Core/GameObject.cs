// Stand-in for UnityEngine.GameObject, LayerMask and UnityException (engine stand-in, not Unity).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        /// <summary>The project's tags; assigning any other throws UnityException as in Unity.</summary>
        private static readonly string[] Tags = { "Untagged", "MainCamera", "Player" };

        [NonSerialized] internal readonly List<Component> ComponentList = new List<Component>();
        [NonSerialized] internal SceneData owner;
        [NonSerialized] private bool active = true;
        [NonSerialized] private string tagName = "Untagged";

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

        /// <summary>Made by the cloner: no Transform yet, placed by the caller; active flag, tag and layer copied.</summary>
        internal GameObject(GameObject source)
        {
            SetName(source.name);
            active = source.active;
            tagName = source.tagName;
            layer = source.layer;
        }

        public Transform transform => ComponentList.Count > 0 ? (Transform)ComponentList[0] : null;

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

        public string tag
        {
            get => tagName;
            set => tagName = DefinedTag(value);
        }

        public int layer { get; set; }

        public Scene scene => SceneRegistry.SceneOf(this);

        /// <summary>
        /// An undefined tag simply gives false here. Unity reports such a tag as not defined.
        /// </summary>
        public bool CompareTag(string tag) => tagName == tag;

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

        /// <summary>A RectTransform replaces the plain Transform; [RequireComponent] types are added first.</summary>
        private Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(transform is RectTransform))
                {
                    RectTransform rt = new RectTransform();
                    rt.TakeOver(transform);
                    ComponentList[0] = rt;
                    rt.AttachTo(this);
                }
                return transform;
            }
            Lifecycle.Suspend();
            try
            {
                foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                {
                    if (GetComponent(r.m_Type0) == null)
                    {
                        AddComponent(r.m_Type0);
                    }
                }
                // [DisallowMultipleComponent] is not checked here, so a second component of that
                // type is added. Unity refuses to add it.
                Component c = (Component)Activator.CreateInstance(componentType);
                Lifecycle.Attach(this, c);
                return c;
            }
            finally
            {
                Lifecycle.Resume();
            }
        }

        private Component GetComponent(Type type) => ComponentList.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public T[] GetComponents<T>() => ComponentList.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

        private IEnumerable<T> InChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return Enumerable.Empty<T>();
            }
            return GetComponents<T>().Concat(transform.ChildList.ToArray().SelectMany(c => c.gameObject.InChildren<T>(includeInactive)));
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => InChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren<T>(includeInactive).ToArray();

        // ---- static search ----

        public static GameObject Find(string name) => SceneRegistry.AllObjects(false).FirstOrDefault(g => g.name == name);

        public static GameObject FindGameObjectWithTag(string tag)
        {
            DefinedTag(tag);
            return SceneRegistry.AllObjects(false).FirstOrDefault(g => g.tagName == tag);
        }

        /// <summary>
        /// Only Untagged, MainCamera and Player pass this check. Unity's other built-in tags,
        /// Respawn, Finish, EditorOnly and GameController, throw here although Unity accepts them.
        /// </summary>
        private static string DefinedTag(string tag) => Array.IndexOf(Tags, tag) >= 0 ? tag : throw new UnityException("Tag: " + tag + " is not defined.");
    }

    public struct LayerMask
    {
        private static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", "LocalPlayer", "RemotePlayer" };

        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
