// Stand-in for UnityEngine.Transform and RectTransform: position, rotation and the parent/child tree (engine stand-in, not Unity; no scale).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private Transform parentTransform;
        internal readonly List<Transform> ChildList = new List<Transform>();

        internal Transform ParentRaw => parentTransform;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            // World position here combines only the parent's position and rotation. There is no
            // scale, unlike Unity, where the parent's scale also stretches localPosition.
            get => parentTransform == null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition;
            set => localPosition = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;

        // ---- hierarchy ----

        public Transform parent => parentTransform;

        public Transform root => parentTransform == null ? this : parentTransform.root;

        public int childCount => ChildList.Count;

        public Transform GetChild(int index) => ChildList[index];

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentTransform)
            {
                return;
            }
            Vector3 p = position;
            Quaternion r = rotation;
            bool wasLive = Lifecycle.IsLive(gameObject);
            SceneData sceneBefore = SceneRegistry.OwnerOf(gameObject);
            if (parentTransform == null)
            {
                SceneRegistry.RemoveRoot(gameObject);
            }
            LinkParent(parent);
            if (parent == null)
            {
                SceneRegistry.AddRootTo(gameObject, sceneBefore);
            }
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
            }
            if (wasLive != Lifecycle.IsLive(gameObject))
            {
                Lifecycle.RefreshHierarchy(gameObject);
            }
        }

        /// <summary>Relinks without keeping world values or touching the scene root list (for the engine's own use).</summary>
        internal void LinkParent(Transform p)
        {
            parentTransform?.ChildList.Remove(this);
            parentTransform = p;
            p?.ChildList.Add(this);
        }

        /// <summary>A direct child by name.</summary>
        public Transform Find(string n) => ChildList.FirstOrDefault(c => c.name == n);

        public IEnumerator GetEnumerator() => ChildList.ToArray().GetEnumerator();

        /// <summary>Used when a RectTransform replaces a plain Transform.</summary>
        internal void TakeOver(Transform old)
        {
            localPosition = old.localPosition;
            localRotation = old.localRotation;
            parentTransform = old.parentTransform;
            if (parentTransform != null)
            {
                parentTransform.ChildList[parentTransform.ChildList.IndexOf(old)] = this;
            }
            foreach (Transform c in old.ChildList)
            {
                c.parentTransform = this;
                ChildList.Add(c);
            }
            old.ChildList.Clear();
            old.destroyed = true;
        }
    }

    /// <summary>Layout values only; nothing is laid out.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        /// <summary>
        /// All layout values default to zero here, unlike Unity, where a new RectTransform has a
        /// centred pivot and anchors of (0.5, 0.5).
        /// </summary>
        public Vector2 pivot { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }
    }
}
