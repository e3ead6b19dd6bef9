// Stand-in for Unity's 2D physics: Rigidbody2D velocity moves non-static bodies each fixed step,
// box colliders raise OnCollisionEnter2D/OnCollisionExit2D when they start or stop touching, and
// Physics2D answers point, ray and circle queries over the enabled colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public Vector2 velocity;
        public bool simulated = true;
        [NonSerialized] internal Vector2? moveTarget;
        /// Moves the body to the position at the next physics step (a dynamic body is stopped by colliders in its way).
        public void MovePosition(Vector2 position) => moveTarget = position;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        internal virtual Rect WorldRect() => new Rect(transform.position.x, transform.position.y, 0, 0);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        /// <summary>
        /// The box stays axis-aligned: rotation only moves the offset, so a rotated collider keeps
        /// an upright box, whereas Unity's BoxCollider2D turns with its transform.
        /// </summary>
        internal override Rect WorldRect()
        {
            var s = transform.lossyScale;
            var c = transform.TransformPoint(new Vector3(offset.x, offset.y, 0));
            float w = Math.Abs(size.x * s.x), h = Math.Abs(size.y * s.y);
            return new Rect(c.x - w / 2, c.y - h / 2, w, h);
        }
    }

    public class Collision2D
    {
        public GameObject gameObject { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider?.transform;
        public static implicit operator bool(RaycastHit2D h) => h.collider != null;
    }

    public static class Physics2D
    {
        static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        const float Skin = 0.01f;

        static List<Collider2D> Colliders() => Engine.AllComponents(false).OfType<Collider2D>().Where(c => c.enabled).ToList();

        static bool Touch(Rect a, Rect b) =>
            a.x <= b.x + b.width + Skin && b.x <= a.x + a.width + Skin && a.y <= b.y + b.height + Skin && b.y <= a.y + a.height + Skin;

        /// <summary>
        /// Velocity is applied with no gravity and no collision response, so a dynamic body moving
        /// by velocity passes through other colliders; in Unity gravity pulls it and the solver
        /// stops it.
        /// </summary>
        internal static void Step(float dt)
        {
            foreach (var rb in Engine.AllComponents(false).OfType<Rigidbody2D>().ToList())
                if (rb.moveTarget is Vector2 target) { rb.moveTarget = null; if (rb.simulated) MoveBody(rb, target); }
                else if (rb.bodyType != RigidbodyType2D.Static && rb.simulated && rb.velocity != Vector2.zero)
                    rb.transform.position = rb.transform.position + (Vector3)(rb.velocity * dt);

            // Triggers are dropped here, and this stub sends no OnTriggerEnter2D, OnTriggerExit2D
            // or OnCollisionStay2D, all of which Unity sends.
            var cols = Colliders().Where(c => !c.isTrigger).ToList();
            var rects = cols.Select(c => c.WorldRect()).ToList();
            var bodies = cols.Select(c => c.attachedRigidbody).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    var bi = bodies[i]; var bj = bodies[j];
                    if (bi == null && bj == null) continue;
                    if (bi != null && bj != null && bi == bj) continue;
                    // Any non-static body counts, so a kinematic body touching static colliders or
                    // other kinematic bodies gets collision messages, which Unity sends for such
                    // pairs only when full kinematic contacts are on.
                    bool moving = (bi != null && bi.bodyType != RigidbodyType2D.Static) || (bj != null && bj.bodyType != RigidbodyType2D.Static);
                    if (!moving) continue;
                    if (Touch(rects[i], rects[j])) now.Add(Key(cols[i], cols[j]));
                }
            foreach (var p in now.Where(p => !touching.Contains(p)).ToList()) Raise(p, "OnCollisionEnter2D");
            foreach (var p in touching.Where(p => !now.Contains(p)).ToList()) Raise(p, "OnCollisionExit2D");
            touching.Clear();
            touching.UnionWith(now);
        }

        /// MovePosition: a dynamic body slides toward the target along x, then y, each stopped where its
        /// box would run into another solid collider; other bodies go straight there.
        static void MoveBody(Rigidbody2D rb, Vector2 target)
        {
            var p = rb.transform.position;
            float dx = target.x - p.x, dy = target.y - p.y;
            var own = Colliders().Where(c => !c.isTrigger && c.attachedRigidbody == rb).Select(c => c.WorldRect()).ToList();
            if (rb.bodyType == RigidbodyType2D.Dynamic && own.Count > 0)
            {
                var others = Colliders().Where(c => !c.isTrigger && c.attachedRigidbody != rb).Select(c => c.WorldRect()).ToList();
                float x0 = own.Min(r => r.x), x1 = own.Max(r => r.x + r.width), y0 = own.Min(r => r.y), y1 = own.Max(r => r.y + r.height);
                dx = Limit(dx, x0, x1, y0, y1, others.Select(r => (r.x, r.x + r.width, r.y, r.y + r.height)));
                dy = Limit(dy, y0, y1, x0 + dx, x1 + dx, others.Select(r => (r.y, r.y + r.height, r.x, r.x + r.width)));
            }
            rb.transform.position = new Vector3(p.x + dx, p.y + dy, p.z);
        }

        /// How far a box spanning lo..hi (across: cLo..cHi) may move by d before it meets one of the others.
        static float Limit(float d, float lo, float hi, float cLo, float cHi, IEnumerable<(float lo, float hi, float cLo, float cHi)> others)
        {
            const float eps = 1e-4f;
            foreach (var o in others)
            {
                if (Math.Min(cHi, o.cHi) - Math.Max(cLo, o.cLo) <= eps) continue;
                if (d > 0 && o.lo >= hi - eps) d = Math.Min(d, Math.Max(0, o.lo - hi));
                else if (d < 0 && o.hi <= lo + eps) d = Math.Max(d, Math.Min(0, o.hi - lo));
            }
            return d;
        }

        static (Collider2D, Collider2D) Key(Collider2D a, Collider2D b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

        static void Raise((Collider2D a, Collider2D b) p, string msg)
        {
            if (p.a && p.a.gameObject) Engine.SendMessage(p.a.gameObject, msg, new Collision2D { gameObject = p.b ? p.b.gameObject : null, collider = p.b });
            if (p.b && p.b.gameObject) Engine.SendMessage(p.b.gameObject, msg, new Collision2D { gameObject = p.a ? p.a.gameObject : null, collider = p.a });
        }

        static RaycastHit2D Hit(Collider2D c, Vector2 p, float d) => new RaycastHit2D { collider = c, point = p, distance = d };

        static float DistanceTo(Rect r, Vector2 p)
        {
            float dx = Math.Max(Math.Max(r.x - p.x, 0), p.x - (r.x + r.width));
            float dy = Math.Max(Math.Max(r.y - p.y, 0), p.y - (r.y + r.height));
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        /// Colliders met along the ray, nearest first; a zero direction asks at the origin point.
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            var hits = new List<RaycastHit2D>();
            if (direction.sqrMagnitude < 1e-8f)
            {
                foreach (var c in Colliders()) if (c.WorldRect().Contains(origin)) hits.Add(Hit(c, origin, 0));
                return hits.ToArray();
            }
            var d = direction.normalized;
            foreach (var c in Colliders())
            {
                var r = c.WorldRect();
                float t0 = 0, t1 = distance;
                if (!Slab(origin.x, d.x, r.x, r.x + r.width, ref t0, ref t1) || !Slab(origin.y, d.y, r.y, r.y + r.height, ref t0, ref t1)) continue;
                hits.Add(Hit(c, origin + d * t0, t0));
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static bool Slab(float o, float d, float min, float max, ref float t0, ref float t1)
        {
            if (Math.Abs(d) < 1e-8f) return o >= min && o <= max;
            float a = (min - o) / d, b = (max - o) / d;
            if (a > b) { var t = a; a = b; b = t; }
            t0 = Math.Max(t0, a); t1 = Math.Min(t1, b);
            return t0 <= t1;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity) =>
            RaycastAll(origin, direction, distance).FirstOrDefault();

        /// A circle swept along the direction; a zero direction asks what the circle at the origin touches.
        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity)
        {
            if (direction.sqrMagnitude < 1e-8f || float.IsInfinity(distance) && direction.sqrMagnitude < 1e-8f)
                return Colliders().Select(c => (c, d: DistanceTo(c.WorldRect(), origin))).Where(x => x.d <= radius).OrderBy(x => x.d).Select(x => Hit(x.c, origin, x.d)).ToArray();
            var d = direction.normalized;
            return Colliders().Select(c =>
            {
                var r = c.WorldRect();
                // Growing the box by the radius keeps square corners, so a circle passing near a
                // corner counts as a hit where Unity's exact cast misses; the hit point is the
                // circle's centre at contact, while Unity gives the point on the collider.
                var grown = new Rect(r.x - radius, r.y - radius, r.width + 2 * radius, r.height + 2 * radius);
                float t0 = 0, t1 = distance;
                bool hit = Slab(origin.x, d.x, grown.x, grown.x + grown.width, ref t0, ref t1) && Slab(origin.y, d.y, grown.y, grown.y + grown.height, ref t0, ref t1);
                return (c, hit, t0);
            }).Where(x => x.hit).OrderBy(x => x.t0).Select(x => Hit(x.c, origin + d * x.t0, x.t0)).ToArray();
        }
    }
}
