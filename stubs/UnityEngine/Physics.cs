// Stands in for Unity's 2D physics: circle and box colliders (bounds from transform, offset and scale),
// CircleCast and OverlapArea queries by layer, and OnCollisionEnter2D for newly touching pairs where
// one side has a Rigidbody2D.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>
        /// Only Default is named from the start, unlike Unity, which also names its built-in layers
        /// such as Ignore Raycast, Water and UI; any other name gives -1 until the host calls
        /// SetName.
        /// </summary>
        static readonly Dictionary<string, int> layers = new Dictionary<string, int> { { "Default", 0 } };

        // Host: names a layer, as the project's tag manager does.
        public static void SetName(int layer, string layerName) => layers[layerName] = layer;

        public static int NameToLayer(string layerName) => layers.TryGetValue(layerName, out int layer) ? layer : -1;
    }

    public class Rigidbody2D : Component
    {
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;

        public abstract Bounds bounds { get; }

        internal Vector2 Center
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return transform.position + new Vector3(offset.x * s.x, offset.y * s.y, 0f);
            }
        }

        // Distance from a point to this shape (0 inside it).
        internal abstract float Distance(Vector2 p);

        internal bool Overlaps(Collider2D other)
        {
            if (this is CircleCollider2D a && other is CircleCollider2D b)
            {
                return (a.Center - b.Center).magnitude < a.WorldRadius + b.WorldRadius;
            }
            if (other is CircleCollider2D c)
            {
                return Distance(c.Center) < c.WorldRadius;
            }
            if (this is CircleCollider2D d)
            {
                return other.Distance(d.Center) < d.WorldRadius;
            }
            return OverlapsBox(other.bounds.min, other.bounds.max);
        }

        internal bool OverlapsBox(Vector2 min, Vector2 max)
        {
            if (this is CircleCollider2D c)
            {
                Vector2 p = c.Center;
                var nearest = new Vector2(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y));
                return (p - nearest).magnitude < c.WorldRadius;
            }
            Bounds b = bounds;
            return b.min.x < max.x && b.max.x > min.x && b.min.y < max.y && b.max.y > min.y;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal float WorldRadius => radius * Math.Max(Math.Abs(transform.lossyScale.x), Math.Abs(transform.lossyScale.y));

        public override Bounds bounds => new Bounds(Center, Vector3.one * (2f * WorldRadius));

        internal override float Distance(Vector2 p) => Math.Max(0f, (p - Center).magnitude - WorldRadius);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(Center, new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0f));
            }
        }

        internal override float Distance(Vector2 p)
        {
            Bounds b = bounds;
            var nearest = new Vector2(Mathf.Clamp(p.x, b.min.x, b.max.x), Mathf.Clamp(p.y, b.min.y, b.max.y));
            return (p - nearest).magnitude;
        }
    }

    public class Collision2D
    {
        public Collider2D collider;
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Transform transform => collider == null ? null : collider.transform;
    }

    public static class Physics2D
    {
        internal static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        static IEnumerable<Collider2D> InLayers(int layerMask) =>
            Engine.LiveColliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0);

        // The first collider that a circle moved from origin along direction for distance touches.
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            // The path is sampled every quarter radius instead of being swept exactly as in Unity,
            // and the hit carries only the collider, with no point, normal or distance.
            List<Collider2D> candidates = InLayers(layerMask).ToList();
            Vector2 dir = direction.normalized;
            for (float t = 0f; t <= distance; t += radius * 0.25f)
            {
                Vector2 p = origin + dir * t;
                Collider2D hit = candidates.Where(c => c.Distance(p) < radius).OrderBy(c => (c.Center - p).magnitude).FirstOrDefault();
                if (hit != null)
                {
                    return new RaycastHit2D { collider = hit };
                }
            }
            return default;
        }

        public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask) =>
            OverlapAreaAll(pointA, pointB, layerMask).FirstOrDefault();

        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask)
        {
            var min = new Vector2(Math.Min(pointA.x, pointB.x), Math.Min(pointA.y, pointB.y));
            var max = new Vector2(Math.Max(pointA.x, pointB.x), Math.Max(pointA.y, pointB.y));
            return InLayers(layerMask).Where(c => c.OverlapsBox(min, max)).ToArray();
        }

        // Calls OnCollisionEnter2D on both sides of each pair that starts touching this frame.
        internal static void Step(List<Collider2D> colliders)
        {
            // Only enter events are sent, so OnCollisionStay2D and OnCollisionExit2D, which Unity
            // also calls, never fire here.
            var now = new HashSet<(Collider2D, Collider2D)>();
            foreach (Collider2D a in colliders.Where(c => c.GetComponent<Rigidbody2D>() != null))
            {
                foreach (Collider2D b in colliders)
                {
                    if (b.gameObject != a.gameObject && a.Overlaps(b))
                    {
                        now.Add(a.id < b.id ? (a, b) : (b, a));
                    }
                }
            }
            foreach ((Collider2D a, Collider2D b) in now.Where(p => !touching.Contains(p)).ToList())
            {
                if (!a.destroyed && !b.destroyed)
                {
                    Engine.SendMessage(a.gameObject, "OnCollisionEnter2D", new Collision2D { collider = b });
                    Engine.SendMessage(b.gameObject, "OnCollisionEnter2D", new Collision2D { collider = a });
                }
            }
            touching.Clear();
            touching.UnionWith(now);
        }
    }
}
