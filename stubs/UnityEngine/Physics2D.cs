// Stands in for the engine's 2D physics: rigid bodies with velocity, mass, drag and impulses;
// circle colliders colliding with each other and with static boxes; triggers; distance joints;
// layers with ignored pairs. Stepped by the Engine after every FixedUpdate.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public class PhysicsMaterial2D : Object
    {
        public float bounciness;
        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { this.name = name; }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1f;
        public float drag;
        [NonSerialized] internal Vector2 force;

        /// <summary>The transform's position; setting it moves the transform.</summary>
        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse) velocity += f / mass; else force += f;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public PhysicsMaterial2D sharedMaterial;

        public Rigidbody2D attachedRigidbody { get { return go.GetComponentInParent<Rigidbody2D>(); } }

        internal Vector2 Center { get { return transform.TransformPoint(offset); } }

        public abstract bool OverlapPoint(Vector2 point);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal float WorldRadius
        {
            get { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); }
        }

        public override bool OverlapPoint(Vector2 point) { return (point - Center).sqrMagnitude <= WorldRadius * WorldRadius; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal Vector2 WorldHalf
        {
            get { var s = transform.lossyScale; return new Vector2(Math.Abs(size.x * s.x) / 2, Math.Abs(size.y * s.y) / 2); }
        }

        internal Vector2 ToLocal(Vector2 p) { return Quaternion.Inverse(transform.rotation) * (Vector3)(p - Center); }

        public override bool OverlapPoint(Vector2 point)
        {
            var q = ToLocal(point);
            var h = WorldHalf;
            return Math.Abs(q.x) <= h.x && Math.Abs(q.y) <= h.y;
        }
    }

    /// <summary>Keeps its body at distance from connectedAnchor (world space), or within it when maxDistanceOnly.</summary>
    public class DistanceJoint2D : Behaviour
    {
        /// <summary>
        /// enableCollision is never read, and the joint has no connected body, so it only ties its
        /// own body to a fixed world point. In Unity, connectedAnchor is in the connected body's
        /// local space when a connected body is set.
        /// </summary>
        public bool enableCollision;
        public Vector2 connectedAnchor;
        public float distance = 1f;
        public bool maxDistanceOnly;
    }

    public struct LayerMask
    {
        static readonly string[] defaults = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        static string[] names = new string[32];

        /// <summary>Host side: names a user layer (8..31), as the project's tag and layer settings do.</summary>
        public static void DefineLayer(int layer, string name) { names[layer] = name; }

        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }

        internal static void Reset() { names = new string[32]; defaults.CopyTo(names, 0); }
        static LayerMask() { Reset(); }
    }

    public static class Physics2D
    {
        /// <summary>Relative speeds below this bounce without restitution.</summary>
        const float velocityThreshold = 1f;
        static bool[,] ignored = new bool[32, 32];
        static readonly Dictionary<(Collider2D, Collider2D), bool> touching = new Dictionary<(Collider2D, Collider2D), bool>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            ignored[layer1, layer2] = ignored[layer2, layer1] = ignore;
        }

        internal static void Reset() { ignored = new bool[32, 32]; touching.Clear(); }

        class Body
        {
            public Rigidbody2D rb;
            public Vector2 pos, start, v;
            public float invMass;
        }

        class Shape
        {
            public Collider2D col;
            public Body body;
            public Vector2 center; // relative to body.pos, or world when static
            public float radius;
            public Vector2 half;
            public Quaternion rot;
            public float bounce;
            public Vector2 Center { get { return body == null ? center : body.pos + center; } }
        }

        internal static void Step(float dt)
        {
            var bodies = new Dictionary<Rigidbody2D, Body>();
            foreach (var rb in Engine.Active<Rigidbody2D>())
            {
                var b = new Body { rb = rb, pos = rb.position, v = rb.velocity, invMass = rb.mass <= 0 ? 0 : 1f / rb.mass };
                b.start = b.pos;
                // No gravity is added here. In Unity, each dynamic body also gains
                // Physics2D.gravity times its gravityScale every step, which pulls it downward by
                // default.
                if (b.invMass > 0)
                {
                    if (rb.force.x != 0 || rb.force.y != 0) b.v += rb.force * (b.invMass * dt);
                    if (rb.drag > 0) b.v *= 1f / (1f + dt * rb.drag);
                }
                rb.force = Vector2.zero;
                bodies[rb] = b;
            }
            var shapes = new List<Shape>();
            foreach (var col in Engine.Active<Collider2D>())
            {
                var rb = col.attachedRigidbody;
                var s = new Shape { col = col, body = rb != null && bodies.TryGetValue(rb, out var b) ? b : null, center = col.Center, rot = col.transform.rotation };
                if (s.body != null) s.center -= s.body.pos;
                if (col is CircleCollider2D cc) s.radius = cc.WorldRadius;
                else if (col is BoxCollider2D bc) s.half = bc.WorldHalf;
                else continue;
                s.bounce = col.sharedMaterial != null ? col.sharedMaterial.bounciness : 0f;
                shapes.Add(s);
            }
            var joints = Engine.Active<DistanceJoint2D>().Where(j => j.GetComponent<Rigidbody2D>() != null && bodies.ContainsKey(j.GetComponent<Rigidbody2D>())).ToList();

            // Sub-steps keep a moving ball from passing through another ball or a cushion in one step.
            float maxMove = 0f, minRadius = float.MaxValue;
            foreach (var b in bodies.Values) maxMove = Math.Max(maxMove, b.v.magnitude * dt);
            foreach (var s in shapes) if (s.body != null && s.radius > 0) minRadius = Math.Min(minRadius, s.radius);
            int steps = minRadius == float.MaxValue ? 1 : Mathf.Clamp((int)Math.Ceiling(maxMove / (0.5f * minRadius)), 1, 32);
            float h = dt / steps;
            var solid = shapes.Where(s => !s.col.isTrigger).ToList();
            for (int step = 0; step < steps; step++)
            {
                foreach (var b in bodies.Values) if (b.v.x != 0 || b.v.y != 0) b.pos += b.v * h;
                foreach (var j in joints) SolveJoint(j, bodies[j.GetComponent<Rigidbody2D>()]);
                for (int i = 0; i < solid.Count; i++)
                    for (int k = i + 1; k < solid.Count; k++)
                        Collide(solid[i], solid[k]);
            }
            foreach (var b in bodies.Values)
            {
                if (b.pos.x != b.start.x || b.pos.y != b.start.y) b.rb.position = b.pos;
                b.rb.velocity = b.v;
            }
            // Only trigger messages are sent. Unlike Unity, solid colliders that touch never
            // receive OnCollisionEnter2D, OnCollisionStay2D or OnCollisionExit2D.
            Triggers(shapes);
        }

        static bool Pairs(Shape a, Shape b)
        {
            if (a.body != null && a.body == b.body) return false;
            return !ignored[a.col.go.layer, b.col.go.layer];
        }

        static void SolveJoint(DistanceJoint2D j, Body b)
        {
            if (b.invMass == 0) return;
            var anchor = j.connectedAnchor;
            var d = b.pos - anchor;
            float len = d.magnitude;
            if (len < 1e-6f || (j.maxDistanceOnly ? len <= j.distance : Math.Abs(len - j.distance) < 1e-6f)) return;
            var n = d / len;
            b.pos = anchor + n * j.distance;
            float vr = Vector2.Dot(b.v, n);
            if (!j.maxDistanceOnly || vr > 0) b.v -= n * vr;
        }

        /// <summary>Penetration depth and the normal pointing from a to b; false when apart.</summary>
        static bool Contact(Shape a, Shape b, out Vector2 normal, out float depth)
        {
            normal = Vector2.zero; depth = 0;
            if (a.radius > 0 && b.radius > 0)
            {
                var d = b.Center - a.Center;
                float dist = d.magnitude;
                depth = a.radius + b.radius - dist;
                normal = dist > 1e-6f ? d / dist : Vector2.right;
                return depth > 0;
            }
            if (a.radius > 0) return CircleBox(a, b, out normal, out depth);
            if (b.radius > 0)
            {
                bool hit = CircleBox(b, a, out normal, out depth);
                normal = -normal;
                return hit;
            }
            var ca = a.Center; var cb = b.Center; // boxes: axis-aligned overlap
            float ox = a.half.x + b.half.x - Math.Abs(cb.x - ca.x), oy = a.half.y + b.half.y - Math.Abs(cb.y - ca.y);
            depth = Math.Min(ox, oy);
            return ox > 0 && oy > 0;
        }

        /// <summary>Normal from the circle towards the box.</summary>
        static bool CircleBox(Shape c, Shape box, out Vector2 normal, out float depth)
        {
            var inv = Quaternion.Inverse(box.rot);
            Vector2 q = inv * (Vector3)(c.Center - box.Center);
            var h = box.half;
            var cl = new Vector2(Mathf.Clamp(q.x, -h.x, h.x), Mathf.Clamp(q.y, -h.y, h.y));
            Vector2 outward; // from box towards circle, box space
            float dist;
            if (cl.x == q.x && cl.y == q.y)
            {
                float dx = h.x - Math.Abs(q.x), dy = h.y - Math.Abs(q.y);
                outward = dx < dy ? new Vector2(Math.Sign(q.x) == 0 ? 1 : Math.Sign(q.x), 0) : new Vector2(0, Math.Sign(q.y) == 0 ? 1 : Math.Sign(q.y));
                dist = -Math.Min(dx, dy);
            }
            else
            {
                var diff = q - cl;
                dist = diff.magnitude;
                outward = diff / dist;
            }
            depth = c.radius - dist;
            normal = -(Vector2)(box.rot * (Vector3)outward);
            return depth > 0;
        }

        /// <summary>
        /// Contacts here change velocity only along the normal. There is no friction and no spin,
        /// whereas Unity's solver also applies friction and angular response.
        /// </summary>
        static void Collide(Shape a, Shape b)
        {
            float ia = a.body?.invMass ?? 0, ib = b.body?.invMass ?? 0;
            if (ia + ib == 0 || !Pairs(a, b) || !Contact(a, b, out var n, out var depth)) return;
            var va = a.body?.v ?? Vector2.zero;
            var vb = b.body?.v ?? Vector2.zero;
            float vn = Vector2.Dot(vb - va, n);
            if (vn < 0)
            {
                float e = -vn < velocityThreshold ? 0f : Math.Max(a.bounce, b.bounce);
                float j = -(1 + e) * vn / (ia + ib);
                if (ia > 0) a.body.v -= n * (j * ia);
                if (ib > 0) b.body.v += n * (j * ib);
            }
            float corr = depth / (ia + ib);
            if (ia > 0) a.body.pos -= n * (corr * ia);
            if (ib > 0) b.body.pos += n * (corr * ib);
        }

        static void Triggers(List<Shape> shapes)
        {
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < shapes.Count; i++)
                for (int k = i + 1; k < shapes.Count; k++)
                {
                    Shape a = shapes[i], b = shapes[k];
                    if (!a.col.isTrigger && !b.col.isTrigger) continue;
                    if (a.body == null && b.body == null) continue;
                    if (!Pairs(a, b) || !Contact(a, b, out _, out _)) continue;
                    now.Add(a.col.instanceId < b.col.instanceId ? (a.col, b.col) : (b.col, a.col));
                }
            foreach (var pair in now)
                Notify(pair, touching.ContainsKey(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
            foreach (var pair in touching.Keys.ToArray())
            {
                if (now.Contains(pair)) continue;
                touching.Remove(pair);
                if (!pair.Item1.destroyed && !pair.Item2.destroyed) Notify(pair, "OnTriggerExit2D");
            }
            foreach (var pair in now) touching[pair] = true;
        }

        static void Notify((Collider2D, Collider2D) pair, string message)
        {
            Send(pair.Item1, message, pair.Item2);
            Send(pair.Item2, message, pair.Item1);
        }

        static void Send(Collider2D to, string message, Collider2D other)
        {
            if (to.destroyed) return;
            foreach (var c in to.go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) Engine.Send(mb, message, other);
        }
    }
}
