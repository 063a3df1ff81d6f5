// Stand-in for the Unity engine (UnityEngine): physics on axis-aligned boxes. Rigidbodies integrate
// forces, gravity and damping and are pushed out of static boxes; collision and trigger messages,
// raycasts, sphere casts and the ConfigurableJoint position drive that the game's scripts use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    public enum RotationDriveMode { Slerp }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public Collider collider;
        /// <summary>
        /// Unlike Unity, where this gives the transform of the hit collider's Rigidbody when there
        /// is one, this stub always gives the collider's own transform.
        /// </summary>
        public Transform transform => collider?.transform;
    }

    public class Collision
    {
        public GameObject gameObject;
        public Vector3 relativeVelocity;
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal Vector3 Min => transform.TransformPoint(center) - HalfSize;
        internal Vector3 Max => transform.TransformPoint(center) + HalfSize;

        Vector3 HalfSize
        {
            get
            {
                Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
                return new Vector3(MathF.Abs(s.x), MathF.Abs(s.y), MathF.Abs(s.z));
            }
        }

        /// <summary>The body that moves this box: on its object or an ancestor.</summary>
        internal Rigidbody Body
        {
            get
            {
                for (Transform t = transform; !(t is null); t = t.parent)
                    if (t.TryGetComponent(out Rigidbody rb)) return rb;
                return null;
            }
        }
    }

    /// <summary>Only its velocity is read, and nothing here moves one.</summary>
    public class CharacterController : Collider
    {
        /// <summary>
        /// This stub always gives zero, while Unity's CharacterController reports the velocity it
        /// actually moved with.
        /// </summary>
        public Vector3 velocity => Vector3.zero;
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float linearDamping;
        public bool useGravity = true;
        public bool isKinematic;
        /// <summary>
        /// This is ignored here, and so is rotation in general: bodies in this stub never turn,
        /// while Unity rotates them unless this is set.
        /// </summary>
        public bool freezeRotation;
        [NonSerialized] Vector3 velocity, acceleration, velocityChange;
        [NonSerialized] internal Vector3 stepVelocity;

        public Vector3 linearVelocity { get => velocity; set => velocity = value; }
        public Vector3 position { get => transform.position; set => transform.position = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: acceleration += force / mass; break;
                case ForceMode.Acceleration: acceleration += force; break;
                case ForceMode.Impulse: velocityChange += force / mass; break;
                case ForceMode.VelocityChange: velocityChange += force; break;
            }
        }

        internal bool Moving => !isKinematic;

        internal void Integrate(float dt)
        {
            Vector3 a = acceleration, dv = velocityChange;
            acceleration = velocityChange = Vector3.zero;
            if (isKinematic)
            {
                stepVelocity = Vector3.zero;
                return;
            }
            if (useGravity) a += Physics.gravity;
            velocity = (velocity + dv + a * dt) * (1f / (1f + dt * linearDamping));
            ConfigurableJoint joint = GetComponent<ConfigurableJoint>();
            if (joint != null && joint.connectedBody == null)
            {
                // Implicit (backward Euler) spring-damper toward connectedAnchor, stable for stiff drives.
                float k = joint.xDrive.positionSpring / mass, c = joint.xDrive.positionDamper / mass;
                Vector3 offset = joint.connectedAnchor - transform.TransformPoint(joint.anchor);
                // Only xDrive's spring and damper are read, and they act on all three axes, with
                // maximumForce ignored. With connectedBody set, nothing happens at all. Unity
                // drives each axis with its own drive, caps the force and links the body to the
                // connected one.
                velocity = (velocity + offset * (k * dt)) / (1f + c * dt + k * dt * dt);
            }
            stepVelocity = velocity;
            transform.position += velocity * dt;
        }

        /// <summary>Moves the body out of a box along the axis of least overlap and drops its velocity into it.</summary>
        internal void PushOut(Vector3 min, Vector3 max, Vector3 otherMin, Vector3 otherMax)
        {
            float best = float.MaxValue;
            Vector3 push = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                float down = Get(max, axis) - Get(otherMin, axis), up = Get(otherMax, axis) - Get(min, axis);
                if (down < best) { best = down; push = Axis(axis, -down); }
                if (up < best) { best = up; push = Axis(axis, up); }
            }
            transform.position += push;
            Vector3 normal = push.normalized;
            float into = Vector3.Dot(velocity, normal);
            if (into < 0f) velocity -= normal * into;
        }

        internal static float Get(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;
        internal static Vector3 Axis(int axis, float value) =>
            axis == 0 ? new Vector3(value, 0, 0) : axis == 1 ? new Vector3(0, value, 0) : new Vector3(0, 0, value);
    }

    public struct JointDrive
    {
        public float positionSpring, positionDamper, maximumForce;
    }

    /// <summary>With no connected body, pulls its body's anchor toward connectedAnchor (world space) with the xDrive.</summary>
    public class ConfigurableJoint : Component
    {
        public Rigidbody connectedBody;
        public bool autoConfigureConnectedAnchor = true;
        public Vector3 anchor, connectedAnchor;
        public JointDrive xDrive, yDrive, zDrive, slerpDrive;
        public RotationDriveMode rotationDriveMode;
    }

    public static class Physics
    {
        internal static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
        const float ContactMargin = 0.01f;
        static HashSet<(BoxCollider, BoxCollider)> contacts = new HashSet<(BoxCollider, BoxCollider)>();
        static HashSet<(BoxCollider, BoxCollider)> triggers = new HashSet<(BoxCollider, BoxCollider)>();

        internal static void Clear()
        {
            contacts.Clear();
            triggers.Clear();
        }

        static BoxCollider[] Boxes() => Engine.Objects.Where(go => go.activeInHierarchy && !go.destroyed)
            .SelectMany(go => go.components.OfType<BoxCollider>()).ToArray();

        static bool Overlap(BoxCollider a, BoxCollider b, float margin)
        {
            Vector3 aMin = a.Min, aMax = a.Max, bMin = b.Min, bMax = b.Max;
            return aMin.x < bMax.x + margin && bMin.x < aMax.x + margin
                && aMin.y < bMax.y + margin && bMin.y < aMax.y + margin
                && aMin.z < bMax.z + margin && bMin.z < aMax.z + margin;
        }

        internal static void Step(float dt)
        {
            BoxCollider[] boxes = Boxes();
            foreach (Rigidbody rb in Engine.Objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<Rigidbody>()).ToArray())
            {
                rb.Integrate(dt);
                if (!rb.Moving) continue;
                // Static boxes are those of objects without a moving body.
                BoxCollider[] own = boxes.Where(b => !b.isTrigger && b.Body == rb).ToArray();
                for (int pass = 0; pass < 3; pass++)
                    foreach (BoxCollider other in boxes)
                        if (!other.isTrigger && !(other.Body?.Moving ?? false))
                            foreach (BoxCollider mine in own)
                                if (Overlap(mine, other, 0f)) rb.PushOut(mine.Min, mine.Max, other.Min, other.Max);
            }

            var nowContacts = new HashSet<(BoxCollider, BoxCollider)>();
            var nowTriggers = new HashSet<(BoxCollider, BoxCollider)>();
            var messages = new List<Action>();
            // Triggers only get enter and stay messages, and collisions only get OnCollisionEnter.
            // Unity also sends OnTriggerExit, OnCollisionStay and OnCollisionExit.
            for (int i = 0; i < boxes.Length; i++)
                for (int j = i + 1; j < boxes.Length; j++)
                {
                    BoxCollider a = boxes[i], b = boxes[j];
                    Rigidbody ra = a.Body, rb = b.Body;
                    if ((ra == null && rb == null) || (ra != null && ra == rb)) continue;
                    var pair = (a, b);
                    if (a.isTrigger || b.isTrigger)
                    {
                        if (!Overlap(a, b, 0f)) continue;
                        nowTriggers.Add(pair);
                        string message = triggers.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter";
                        messages.Add(() => { Engine.Send(a.gameObject, message, b); Engine.Send(b.gameObject, message, a); });
                    }
                    else if (Overlap(a, b, ContactMargin))
                    {
                        nowContacts.Add(pair);
                        if (contacts.Contains(pair)) continue;
                        Vector3 va = ra?.stepVelocity ?? Vector3.zero, vb = rb?.stepVelocity ?? Vector3.zero;
                        messages.Add(() =>
                        {
                            Engine.Send(a.gameObject, "OnCollisionEnter", new Collision { gameObject = b.gameObject, relativeVelocity = va - vb });
                            Engine.Send(b.gameObject, "OnCollisionEnter", new Collision { gameObject = a.gameObject, relativeVelocity = vb - va });
                        });
                    }
                }
            contacts = nowContacts;
            triggers = nowTriggers;
            foreach (Action send in messages) send();
        }

        // ----- Queries -----

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) =>
            Cast(origin, 0f, direction, out _, maxDistance, ~0, QueryTriggerInteraction.UseGlobal);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(ray.origin, 0f, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(origin, radius, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>The nearest box along the ray, each grown by the radius; boxes that hold the start are skipped.</summary>
        static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance,
            int layerMask, QueryTriggerInteraction query)
        {
            hit = default;
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            bool found = false;
            // Sphere casts here test against boxes grown by the radius, so a box's corners can
            // count as hits that Unity's round sphere would miss.
            var grow = new Vector3(radius, radius, radius);
            foreach (BoxCollider box in Boxes())
            {
                if ((box.isTrigger && query == QueryTriggerInteraction.Ignore) || (layerMask & (1 << box.gameObject.layer)) == 0)
                    continue;
                Vector3 min = box.Min - grow, max = box.Max + grow;
                float enter = float.MinValue, exit = float.MaxValue;
                int enterAxis = 0;
                bool inside = true, miss = false;
                for (int axis = 0; axis < 3 && !miss; axis++)
                {
                    float o = Rigidbody.Get(origin, axis), d = Rigidbody.Get(dir, axis);
                    float lo = Rigidbody.Get(min, axis), hi = Rigidbody.Get(max, axis);
                    if (o < lo || o > hi) inside = false;
                    if (MathF.Abs(d) < 1e-8f)
                    {
                        miss = o < lo || o > hi;
                        continue;
                    }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > enter) { enter = t1; enterAxis = axis; }
                    exit = MathF.Min(exit, t2);
                }
                if (inside || miss || enter > exit || enter < 0f || enter > best) continue;
                best = enter;
                found = true;
                Vector3 normal = Rigidbody.Axis(enterAxis, -MathF.Sign(Rigidbody.Get(dir, enterAxis)));
                hit = new RaycastHit { normal = normal, point = origin + dir * enter - normal * radius, collider = box };
            }
            return found;
        }
    }
}
