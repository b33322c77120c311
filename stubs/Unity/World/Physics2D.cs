// Stand-in for UnityEngine 2D physics: bodies move by velocity, box/circle bounds raise trigger messages (engine stand-in, not Unity; no forces or contacts).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public class Rigidbody2D : Component
    {
        internal Vector2? movePosition;

        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;
        public Vector2 linearVelocity { get; set; }
        public Vector2 velocity { get => linearVelocity; set => linearVelocity = value; }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>Moves the body to <paramref name="position"/> at the next physics step.</summary>
        public void MovePosition(Vector2 position) => movePosition = position;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        /// <summary>The Rigidbody2D on this object or its nearest parent.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var rb = t.GetComponent<Rigidbody2D>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        public Bounds bounds
        {
            get
            {
                var p = transform.position;
                return new Bounds(new Vector3(p.x + offset.x, p.y + offset.y, p.z), Extent() * 2f);
            }
        }

        internal abstract Vector3 Extent();
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector3 Extent() => new Vector3(size.x / 2f, size.y / 2f, 0f);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override Vector3 Extent() => new Vector3(radius, radius, 0f);
    }

    /// <summary>
    /// Runs on EngineHost.PhysicsStep: moves non-static bodies by their velocity, then sends
    /// OnTriggerEnter2D/OnTriggerExit2D(Collider2D) to all MonoBehaviours of both objects when the
    /// bounds of a trigger and another collider (one of them with a Rigidbody2D) start or stop overlapping.
    /// </summary>
    public static class Physics2D
    {
        private static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>(new PairComparer());

#pragma warning disable CA2255 // the stand-in hooks itself into EngineHost when loaded
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Hook() => EngineHost.PhysicsStep += Step;

        private static void Step(float dt)
        {
            var colliders = new List<Collider2D>();
            foreach (var go in EngineHost.AllObjects(false))
            {
                foreach (var rb in go.GetComponents<Rigidbody2D>())
                {
                    if (rb.bodyType == RigidbodyType2D.Static) continue;
                    if (rb.movePosition.HasValue) rb.position = rb.movePosition.Value;
                    else if (rb.linearVelocity != Vector2.zero) rb.position += rb.linearVelocity * dt;
                    rb.movePosition = null;
                }
                foreach (var c in go.GetComponents<Collider2D>())
                {
                    if (c.enabled) colliders.Add(c);
                }
            }

            var now = new HashSet<(Collider2D, Collider2D)>(new PairComparer());
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    var ra = a.attachedRigidbody;
                    var rb = b.attachedRigidbody;
                    if (ra == null && rb == null || ra != null && ReferenceEquals(ra, rb)) continue;
                    if (Overlap(a.bounds, b.bounds)) now.Add(Order(a, b));
                }
            }

            foreach (var pair in now)
            {
                if (!touching.Contains(pair)) Send("OnTriggerEnter2D", pair.Item1, pair.Item2);
            }
            foreach (var pair in touching)
            {
                if (!now.Contains(pair)) Send("OnTriggerExit2D", pair.Item1, pair.Item2);
            }
            touching.Clear();
            touching.UnionWith(now);
        }

        private static bool Overlap(Bounds a, Bounds b) =>
            a.min.x < b.max.x && a.max.x > b.min.x && a.min.y < b.max.y && a.max.y > b.min.y;

        private static (Collider2D, Collider2D) Order(Collider2D a, Collider2D b) =>
            a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

        private static void Send(string message, Collider2D a, Collider2D b)
        {
            if (a) a.gameObject.SendMessage(message, b, SendMessageOptions.DontRequireReceiver);
            if (b) b.gameObject.SendMessage(message, a, SendMessageOptions.DontRequireReceiver);
        }

        private class PairComparer : IEqualityComparer<(Collider2D, Collider2D)>
        {
            public bool Equals((Collider2D, Collider2D) x, (Collider2D, Collider2D) y) =>
                ReferenceEquals(x.Item1, y.Item1) && ReferenceEquals(x.Item2, y.Item2);

            public int GetHashCode((Collider2D, Collider2D) p) =>
                HashCode.Combine(RuntimeHelpers.GetHashCode(p.Item1), RuntimeHelpers.GetHashCode(p.Item2));
        }
    }
}
