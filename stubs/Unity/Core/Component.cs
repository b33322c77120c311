// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (engine stand-in, not Unity).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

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

        public string tag
        {
            get => go.tag;
            set => go.tag = value;
        }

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

        public Component GetComponent(Type type) => go.GetComponent(type);
        public T GetComponent<T>() => go.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => go.GetComponents(results);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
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
        public bool useGUILayout { get; set; } = true;

        public static void print(object message) => Debug.Log(message);

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            object r = Lifecycle.FindMethod(GetType(), methodName, value == null ? 0 : 1)?.Invoke(this, value == null ? null : new[] { value });
            return r is IEnumerator e ? StartCoroutine(e) : null;
        }

        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, routine, null);
        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, null, routine);
        public void StopAllCoroutines() => Coroutines.StopAll(this);

        // ---- Invoke ----

        public void Invoke(string methodName, float time) => Invoker.Add(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Invoker.Add(this, methodName, time, repeatRate);
        public void CancelInvoke() => Invoker.Cancel(this, null);
        public void CancelInvoke(string methodName) => Invoker.Cancel(this, methodName);
        public bool IsInvoking() => Invoker.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => Invoker.IsInvoking(this, methodName);
    }

    public class ScriptableObject : Object
    {
        /// <summary>Runs Awake and OnEnable, as Unity does for a new instance.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Lifecycle.CallMessage(so, "Awake", null);
            Lifecycle.CallMessage(so, "OnEnable", null);
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }
}
