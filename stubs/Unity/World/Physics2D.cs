// Stand-in for UnityEngine 2D physics: bodies move by velocity, box/circle bounds raise trigger messages (engine stand-in, not Unity; no forces or contacts).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType { get; set; }
        public Vector2 linearVelocity { get; set; }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }

        /// <summary>The Rigidbody2D on this object or its nearest parent.</summary>
        internal Rigidbody2D Body
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var rb = t.GetComponent<Rigidbody2D>();
                    if (rb != null)
                    {
                        return rb;
                    }
                }
                return null;
            }
        }

        /// <summary>Half the size, around the object's position.</summary>
        internal abstract Vector2 Extent { get; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1, 1);
        internal override Vector2 Extent => size / 2f;
    }

    /// <summary>
    /// Each frame: moves bodies by their velocity, then sends OnTriggerEnter2D/OnTriggerExit2D(Collider2D) to the
    /// MonoBehaviours of both objects when the bounds of a trigger and another collider (one of them with a
    /// Rigidbody2D) start or stop overlapping.
    /// </summary>
    internal static class Physics2D
    {
        private static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        internal static void Step(float dt)
        {
            List<GameObject> objects = EngineHost.AllObjects(false).ToList();
            foreach (var rb in objects.SelectMany(go => go.GetComponents<Rigidbody2D>()))
            {
                rb.transform.position += (Vector3)(rb.linearVelocity * dt);
            }
            var colliders = objects.SelectMany(go => go.GetComponents<Collider2D>()).Where(c => c.enabled).ToList();
            var bodies = colliders.Select(c => c.Body).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D ra = bodies[i], rb = bodies[j];
                    if ((a.isTrigger || b.isTrigger) && (ra != null || rb != null) && ra != rb && Overlap(a, b))
                    {
                        now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                    }
                }
            }
            foreach (var (a, b) in now.Except(touching))
            {
                Send("OnTriggerEnter2D", a, b);
            }
            foreach (var (a, b) in touching.Except(now))
            {
                Send("OnTriggerExit2D", a, b);
            }
            touching = now;
        }

        private static bool Overlap(Collider2D a, Collider2D b)
        {
            Vector2 d = a.transform.position - b.transform.position, e = a.Extent + b.Extent;
            return Mathf.Abs(d.x) < e.x && Mathf.Abs(d.y) < e.y;
        }

        private static void Send(string message, Collider2D a, Collider2D b)
        {
            Lifecycle.Send(new[] { a.gameObject }, message, b);
            Lifecycle.Send(new[] { b.gameObject }, message, a);
        }
    }
}
