// Stand-in for the Unity engine: plain axis-aligned physics. Colliders are boxes in world space;
// characters are stopped by every solid collider; bodies fall, are pushed out of colliders that
// have no Rigidbody, and get collision and trigger messages.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger;
        public abstract Bounds bounds { get; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);

        public Vector3 ClosestPoint(Vector3 point)
        {
            Bounds b = bounds;
            return new Vector3(Mathf.Clamp(point.x, b.min.x, b.max.x), Mathf.Clamp(point.y, b.min.y, b.max.y), Mathf.Clamp(point.z, b.min.z, b.max.z));
        }

        internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(center + new Vector3(
                        (i & 1) == 0 ? -size.x : size.x, (i & 2) == 0 ? -size.y : size.y, (i & 4) == 0 ? -size.z : size.z) * 0.5f));
                return b;
            }
        }
    }

    public class CharacterController : Collider
    {
        public float height = 2f, radius = 0.5f;
        public Vector3 center;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }

        public override Bounds bounds =>
            new Bounds(transform.TransformPoint(center), new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f));

        public void Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            transform.position += motion;
            isGrounded = false;
            foreach (Collider other in Physics.Solids(this))
            {
                Vector3 push = Physics.PushOut(bounds, other.bounds);
                transform.position += push;
                if (push.y > 0f) isGrounded = true;
            }
            velocity = Time.deltaTime > 0f ? (transform.position - start) / Time.deltaTime : Vector3.zero;
        }
    }

    public class Rigidbody : Component
    {
        Vector3 pendingVelocity;
        public float mass = 1f;
        public Vector3 velocity, angularVelocity;
        public bool useGravity = true, isKinematic, detectCollisions = true;
        public RigidbodyInterpolation interpolation;
        public Vector3 worldCenterOfMass => transform.position;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            float dt = Time.fixedDeltaTime;
            pendingVelocity += mode == ForceMode.Force ? force * (dt / mass)
                : mode == ForceMode.Acceleration ? force * dt
                : mode == ForceMode.Impulse ? force / mass : force;
        }

        internal void Integrate(float dt)
        {
            velocity += pendingVelocity + (useGravity ? Physics.gravity * dt : Vector3.zero);
            pendingVelocity = Vector3.zero;
            transform.position += velocity * dt;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public struct ContactPoint
    {
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        internal ContactPoint contact;
        public Collider collider { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        public int contactCount => 1;
        public ContactPoint GetContact(int index) => contact;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static Dictionary<(Collider, Collider), Collision> contacts = new Dictionary<(Collider, Collider), Collision>();
        static HashSet<(Collider, Collider)> triggers = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> All() => Object.FindObjectsOfType<Collider>().Where(c => c.enabled);

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); }
            else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
        }

        // Colliders that stop `self`: solid and not ignored with it. A character is stopped by bodies
        // too; a body is pushed out only of colliders without a Rigidbody.
        internal static IEnumerable<Collider> Solids(Collider self) =>
            All().Where(c => c != self && !c.isTrigger && (self is CharacterController || c.attachedRigidbody == null) && !ignored.Contains((self, c)));

        static bool Overlap(Bounds a, Bounds b) =>
            a.min.x < b.max.x && a.max.x > b.min.x && a.min.y < b.max.y && a.max.y > b.min.y && a.min.z < b.max.z && a.max.z > b.min.z;

        // The shortest move along one axis that takes box a out of box b, or zero.
        internal static Vector3 PushOut(Bounds a, Bounds b)
        {
            if (!Overlap(a, b)) return Vector3.zero;
            Vector3 push = Vector3.zero;
            float best = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float up = b.max[axis] - a.min[axis], down = a.max[axis] - b.min[axis];
                float depth = Mathf.Min(up, down);
                if (depth >= best) continue;
                best = depth;
                push = Vector3.zero;
                push[axis] = up < down ? up : -down;
            }
            return push;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            direction = direction.normalized;
            float nearest = maxDistance;
            foreach (Collider c in Query(layerMask, queryTriggerInteraction))
            {
                Bounds b = c.bounds;
                float enter = float.MinValue, exit = float.MaxValue;
                for (int axis = 0; axis < 3; axis++)
                {
                    if (Mathf.Abs(direction[axis]) < 1e-8f)
                    {
                        if (origin[axis] < b.min[axis] || origin[axis] > b.max[axis]) exit = float.MinValue;
                        continue;
                    }
                    float t1 = (b.min[axis] - origin[axis]) / direction[axis], t2 = (b.max[axis] - origin[axis]) / direction[axis];
                    enter = Mathf.Max(enter, Mathf.Min(t1, t2));
                    exit = Mathf.Min(exit, Mathf.Max(t1, t2));
                }
                if (enter < 0f || enter > exit || enter > nearest) continue;
                nearest = enter;
                hitInfo = new RaycastHit { collider = c, distance = enter };
            }
            return hitInfo.collider != null;
        }

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            var capsule = new Bounds(point0, Vector3.one * radius * 2f);
            capsule.Encapsulate(new Bounds(point1, Vector3.one * radius * 2f));
            int count = 0;
            foreach (Collider c in Query(layerMask, queryTriggerInteraction))
                if (count < results.Length && Overlap(capsule, c.bounds)) results[count++] = c;
            return count;
        }

        static IEnumerable<Collider> Query(int layerMask, QueryTriggerInteraction triggers) =>
            All().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && triggers == QueryTriggerInteraction.Ignore));

        // One fixed step: bodies move and are pushed out of solids, then collision and trigger
        // messages go to both objects of each pair that begins, lasts or ends.
        internal static void Step(float dt)
        {
            var now = new Dictionary<(Collider, Collider), Collision>();
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>().Where(b => !b.isKinematic))
            {
                body.Integrate(dt);
                if (!body.detectCollisions) continue;
                foreach (Collider own in body.GetComponentsInChildren<Collider>().Where(c => c.enabled && !c.isTrigger))
                    foreach (Collider other in Solids(own))
                    {
                        Vector3 push = PushOut(own.bounds, other.bounds);
                        if (push == Vector3.zero) continue;
                        Vector3 normal = push.normalized;
                        now[(own, other)] = new Collision { collider = other, relativeVelocity = -body.velocity, contact = new ContactPoint { normal = normal } };
                        body.transform.position += push;
                        float into = Vector3.Dot(body.velocity, normal);
                        if (into < 0f) body.velocity -= normal * into;
                        // Resting on a surface, the body slides to a stop.
                        if (normal.y > 0.35f) body.velocity = Vector3.MoveTowards(body.velocity, new Vector3(0f, body.velocity.y, 0f), 5f * dt);
                    }
            }
            foreach (var pair in now)
            {
                string message = contacts.ContainsKey(pair.Key) ? "OnCollisionStay" : "OnCollisionEnter";
                Send(pair.Key.Item1, message, pair.Value);
                Send(pair.Key.Item2, message, new Collision { collider = pair.Key.Item1, relativeVelocity = -pair.Value.relativeVelocity,
                    contact = new ContactPoint { normal = -pair.Value.contact.normal } });
            }
            foreach (var pair in contacts.Where(p => !now.ContainsKey(p.Key) && p.Key.Item1.Live && p.Key.Item2.Live))
            {
                Send(pair.Key.Item1, "OnCollisionExit", new Collision { collider = pair.Key.Item2 });
                Send(pair.Key.Item2, "OnCollisionExit", new Collision { collider = pair.Key.Item1 });
            }
            contacts = now;

            var touching = new HashSet<(Collider, Collider)>();
            Collider[] all = All().ToArray();
            foreach (Collider trigger in all.Where(c => c.isTrigger))
                foreach (Collider other in all.Where(c => !c.isTrigger && (c is CharacterController || c.attachedRigidbody != null)))
                    if (other.gameObject != trigger.gameObject && Overlap(trigger.bounds, other.bounds)) touching.Add((trigger, other));
            foreach (var pair in touching)
            {
                if (!pair.Item1.Live || !pair.Item2.Live) continue;
                string message = triggers.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter";
                Send(pair.Item1, message, pair.Item2);
                Send(pair.Item2, message, pair.Item1);
            }
            foreach (var pair in triggers.Where(p => !touching.Contains(p) && p.Item1.Live && p.Item2.Live))
            {
                Send(pair.Item1, "OnTriggerExit", pair.Item2);
                Send(pair.Item2, "OnTriggerExit", pair.Item1);
            }
            triggers = touching;
        }

        static void Send(Collider target, string message, object argument)
        {
            if (!target.Live) return;
            foreach (MonoBehaviour b in target.GetComponents<MonoBehaviour>())
                if (!b.destroyed && b.awoken) b.Call(message, argument);
        }
    }
}
