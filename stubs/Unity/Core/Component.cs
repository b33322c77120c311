// Stand-in for UnityEngine.Component, Behaviour, MonoBehaviour and ScriptableObject (engine stand-in, not Unity).
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] private GameObject go;

        // Lifecycle state kept by the engine stand-in.
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool enabledNow;
        [NonSerialized] internal bool started;

        public GameObject gameObject => go;

        public Transform transform => go?.transform;

        internal override string GetName() => go is not null ? go.name : base.GetName();

        internal override void SetName(string value)
        {
            if (go is not null)
            {
                go.name = value;
            }
            else
            {
                base.SetName(value);
            }
        }

        internal void AttachTo(GameObject owner) => go = owner;

        public bool CompareTag(string tag) => go.CompareTag(tag);

        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool m_Enabled = true;

        /// <summary>Setting it runs OnEnable/OnDisable at once when the object is active.</summary>
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled != value)
                {
                    m_Enabled = value;
                    Lifecycle.Refresh(this);
                }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate) => Invoker.Add(this, methodName, time, repeatRate);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs here. Unity's CreateInstance also calls Awake and OnEnable on
        /// the new instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }
}
