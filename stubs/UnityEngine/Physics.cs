// Stand-in for the Unity engine (UnityEngine): rigid bodies, colliders, wheels and queries, as a plain model.
// Each fixed step a body falls by gravity, its grounded wheels drive it (a bicycle model: motor torque pushes along the heading,
// brakes and rolling resistance slow it, steer turns it at speed*tan(steer)/wheelbase, sideways grip kills skidding), drag
// slows it, it moves, and its wheels hold it on the collider below them. Then box shapes that overlap are pushed apart with a
// bouncy impulse (bodies only turn about the vertical, collisions do not spin them) and OnCollisionEnter / OnTriggerEnter are
// sent when a pair starts to touch. Boxes are tested on their six face axes; a sphere counts as the box around it. Queries
// (RaycastNonAlloc, SweepTestAll) test the same shapes and skip triggers and shapes that contain the ray's start.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, ForceMode has no VelocityChange. Only the Enter messages are sent, never Stay
    /// or Exit. Every solid contact bounces back a fifth of its closing speed, where Unity's
    /// default material gives no bounce.
    /// </summary>
    public enum ForceMode { Force = 0, Impulse = 1, Acceleration = 5 }

    [Serializable]
    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }
        /// <summary>
        /// Unity also converts LayerMask back to int implicitly; this stub has only the
        /// int-to-LayerMask direction, so read value instead.
        /// </summary>
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        /// <summary>Built-in layers as in Unity; any other name gets the next free user layer (8 and up).</summary>
        public static int NameToLayer(string layerName)
        {
            lock (names)
            {
                int i = names.IndexOf(layerName);
                // Unity returns -1 for any name not set up as a layer; here -1 comes only for a
                // null or empty name or a full table of 32 layers.
                if (i < 0 && names.Count < 32 && !string.IsNullOrEmpty(layerName)) { names.Add(layerName); i = names.Count - 1; }
                return i;
            }
        }

        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        /// <summary>
        /// Only stored. Nothing in this stub reads it, so unlike Unity it does not change how the
        /// body moves or turns.
        /// </summary>
        public Vector3 centerOfMass { get; set; }

        static Vector3 Change(Vector3 v, ForceMode mode, float mass)
        {
            float dt = Time.fixedDeltaTime;
            return mode == ForceMode.Force ? v * dt / mass : mode == ForceMode.Acceleration ? v * dt : mode == ForceMode.Impulse ? v / mass : v;
        }

        /// <summary>
        /// The velocity changes at once. Unity collects forces and applies them in the next physics
        /// step, so reading velocity right after AddForce gives a different result there.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!isKinematic) velocity += Change(force, mode, mass); }

        /// <summary>Hits of the body's shapes moved along the direction (tested every 0.1 m up to maxDistance, at most 100 m).</summary>
        public RaycastHit[] SweepTestAll(Vector3 direction, float maxDistance = Mathf.Infinity)
        {
            var all = Physics.Shapes();
            var own = all.Where(s => s.body == this && !s.c.isTrigger).ToList();
            var hits = new Dictionary<Collider, RaycastHit>();
            float end = Mathf.Min(maxDistance, 100f);
            // The distance reported is the first 0.1 m step that overlaps, not Unity's exact
            // contact distance. The point is the hit box's nearest point to the moving shape's
            // centre, not a true contact point.
            for (float d = Mathf.Min(0.1f, end); d <= end + 1e-4f; d += 0.1f)
                foreach (var a in own)
                    foreach (var b in all)
                        if (b.body != this && !b.c.isTrigger && !hits.ContainsKey(b.c) && Physics.Overlap(a.Moved(direction.normalized * d), b, out var n, out _))
                            hits[b.c] = new RaycastHit { collider = b.c, distance = d, normal = -n, point = b.Closest(a.center) };
            return hits.Values.ToArray();
        }

        [NonSerialized] WheelCollider[] wheels;

        internal void Tick(float dt, List<Physics.Shape> shapes)
        {
            if (isKinematic) return;
            wheels = wheels ?? GetComponentsInChildren<WheelCollider>();
            if (useGravity) velocity += Physics.gravity * dt;
            if (wheels.Length > 0) WheelCollider.Drive(this, wheels, dt);
            velocity *= Mathf.Clamp01(1f - drag * dt);
            angularVelocity = new Vector3(0f, angularVelocity.y * Mathf.Clamp01(1f - angularDrag * dt), 0f);
            transform.position += velocity * dt;
            if (angularVelocity.y != 0f) transform.rotation = Quaternion.AngleAxis(angularVelocity.y * dt * Mathf.Rad2Deg, Vector3.up) * transform.rotation;
            if (wheels.Length > 0) WheelCollider.Hold(this, wheels, shapes);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
    }

    [Serializable]
    public struct WheelFrictionCurve
    {
        public float extremumSlip { get; set; }
        public float extremumValue { get; set; }
        public float asymptoteSlip { get; set; }
        public float asymptoteValue { get; set; }
        public float stiffness { get; set; }
    }

    /// <summary>A ray down from the wheel's centre: grounded when it meets a collider within radius + suspensionDistance.</summary>
    public sealed class WheelCollider : Collider
    {
        const float RollingResistance = 0.5f;

        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float suspensionDistance { get; set; } = 0.3f;
        /// <summary>
        /// Only extremumValue times stiffness is read from these curves; the slip values do not
        /// shape the grip as they do in Unity.
        /// </summary>
        public WheelFrictionCurve forwardFriction { get; set; } = new WheelFrictionCurve { extremumSlip = 0.4f, extremumValue = 1f, asymptoteSlip = 0.8f, asymptoteValue = 0.5f, stiffness = 1f };
        public WheelFrictionCurve sidewaysFriction { get; set; } = new WheelFrictionCurve { extremumSlip = 0.2f, extremumValue = 1f, asymptoteSlip = 0.5f, asymptoteValue = 0.75f, stiffness = 1f };
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }
        public bool isGrounded { get; private set; }
        public float rpm { get; private set; }

        /// <summary>The grounded wheels push the body along its heading, brake it, turn it and stop it skidding sideways.</summary>
        internal static void Drive(Rigidbody body, WheelCollider[] wheels, float dt)
        {
            var t = body.transform;
            float force = 0f, brake = 0f, steer = 0f, gripF = 0f, gripS = 0f, zMin = float.MaxValue, zMax = float.MinValue;
            int steering = 0;
            foreach (var w in wheels)
            {
                float z = t.InverseTransformPoint(w.transform.TransformPoint(w.center)).z;
                zMin = Mathf.Min(zMin, z);
                zMax = Mathf.Max(zMax, z);
                if (!w.isGrounded) continue;
                force += w.motorTorque / w.radius;
                brake += Mathf.Abs(w.brakeTorque) / w.radius;
                gripF += w.forwardFriction.extremumValue * w.forwardFriction.stiffness;
                gripS += w.sidewaysFriction.extremumValue * w.sidewaysFriction.stiffness;
                if (w.steerAngle != 0f) { steer += w.steerAngle; steering++; }
            }
            if (gripF <= 0f && gripS <= 0f) return;
            float g = -Physics.gravity.y, maxF = g * gripF / wheels.Length, maxS = g * gripS / wheels.Length;
            var forward = new Vector3(t.forward.x, 0f, t.forward.z).normalized;
            var side = Vector3.Cross(Vector3.up, forward);
            var v = body.velocity;
            float vf = Vector3.Dot(v, forward), vs = Vector3.Dot(v, side);
            vf += Mathf.Clamp(force / body.mass, -maxF, maxF) * dt;
            vf = Mathf.MoveTowards(vf, 0f, (Mathf.Min(brake / body.mass, maxF) + RollingResistance) * dt);
            vs = Mathf.MoveTowards(vs, 0f, maxS * dt);
            float yaw = steering > 0 ? vf * Mathf.Tan(steer / steering * Mathf.Deg2Rad) / Mathf.Max(zMax - zMin, 0.5f) : 0f;
            yaw = Mathf.Clamp(yaw, -maxS / Mathf.Max(Mathf.Abs(vf), 0.5f), maxS / Mathf.Max(Mathf.Abs(vf), 0.5f));
            body.angularVelocity = new Vector3(0f, yaw, 0f);
            body.velocity = Quaternion.AngleAxis(yaw * dt * Mathf.Rad2Deg, Vector3.up) * (forward * vf + side * vs) + Vector3.up * v.y;
            // Every wheel gets the same rpm, taken from the body's forward speed, whether grounded
            // or braking or not; Unity gives each wheel its own spin.
            foreach (var w in wheels) w.rpm = vf / (2f * Mathf.PI * w.radius) * 60f;
        }

        /// <summary>Suspension: grounded wheels keep the body at half the suspension travel above the ground and stop its fall.</summary>
        internal static void Hold(Rigidbody body, WheelCollider[] wheels, List<Physics.Shape> shapes)
        {
            float lift = 0f;
            int grounded = 0;
            foreach (var w in wheels)
            {
                var top = w.transform.TransformPoint(w.center) + Vector3.up * w.radius;
                w.isGrounded = Physics.Cast(shapes, top, Vector3.down, 2f * w.radius + w.suspensionDistance, -1, body, out var h);
                if (!w.isGrounded) continue;
                lift += 2f * w.radius + w.suspensionDistance * 0.5f - h.distance;
                grounded++;
            }
            if (grounded == 0) return;
            // There is no spring or damper as in Unity's suspension: the body is moved straight to
            // the resting height in one step.
            body.transform.position += Vector3.up * (lift / grounded);
            if (body.velocity.y < 0f) body.velocity = new Vector3(body.velocity.x, 0f, body.velocity.z);
        }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider thisCollider { get; internal set; }
        public Collider otherCollider { get; internal set; }
    }

    public class Collision
    {
        public Vector3 relativeVelocity { get; internal set; }
        public Collider collider { get; internal set; }
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        /// <summary>Share of the closing speed kept after a collision.</summary>
        const float Bounce = 0.2f;
        /// <summary>A touching pair stays in contact (no new OnCollisionEnter) while this close.</summary>
        const float Slop = 0.05f;
        /// <summary>Contacts are solved in several passes, so a car pinned between a wall and another car is not pushed into the wall.</summary>
        const int SolverPasses = 4;

        /// <summary>Every live collider; GameObject adds them, the physics step drops destroyed ones.</summary>
        internal static readonly List<Collider> colliders = new List<Collider>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>A collider as an oriented box in world space (wheels have no shape).</summary>
        internal struct Shape
        {
            public Collider c;
            public Rigidbody body;
            public Vector3 center, half, x, y, z;
            public Quaternion rot;
            public float reach;

            public Vector3 Axis(int i) { return i == 0 ? x : i == 1 ? y : z; }
            public Shape Moved(Vector3 by) { var s = this; s.center += by; return s; }

            public Vector3 Closest(Vector3 p)
            {
                var l = Quaternion.Inverse(rot) * (p - center);
                return center + rot * new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
            }
        }

        internal static List<Shape> Shapes()
        {
            var r = new List<Shape>();
            foreach (var c in colliders)
                if (!c.destroyed && c.enabled && !(c is WheelCollider) && c.gameObject.activeInHierarchy) r.Add(Make(c));
            return r;
        }

        static Shape Make(Collider c)
        {
            var t = c.transform;
            var scale = t.lossyScale;
            Vector3 center, half;
            if (c is BoxCollider b) { center = b.center; half = Vector3.Scale(b.size, scale) * 0.5f; }
            else { var s = (SphereCollider)c; center = s.center; half = Vector3.one * s.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)); }
            half = new Vector3(Mathf.Abs(half.x), Mathf.Abs(half.y), Mathf.Abs(half.z));
            var rot = t.rotation;
            return new Shape { c = c, body = Body(t), center = t.TransformPoint(center), half = half, rot = rot, reach = half.magnitude,
                x = rot * Vector3.right, y = rot * Vector3.up, z = rot * Vector3.forward };
        }

        static Rigidbody Body(Transform t)
        {
            for (; t != null; t = t.parent)
                if (t.gameObject.GetComponent<Rigidbody>() is Rigidbody b) return b;
            return null;
        }

        /// <summary>Separating axis test on the boxes' face axes (boxes apart by less than slop count); the normal points from b to a.</summary>
        internal static bool Overlap(Shape a, Shape b, out Vector3 normal, out float depth, float slop = 0f)
        {
            normal = Vector3.up;
            depth = float.MaxValue;
            var d = a.center - b.center;
            if (d.sqrMagnitude > (a.reach + b.reach + slop) * (a.reach + b.reach + slop)) return false;
            for (int i = 0; i < 6; i++)
            {
                var axis = i < 3 ? a.Axis(i) : b.Axis(i - 3);
                float pen = Radius(a, axis) + Radius(b, axis) - Mathf.Abs(Vector3.Dot(d, axis));
                if (pen <= -slop) return false;
                if (pen < depth) { depth = pen; normal = Vector3.Dot(d, axis) < 0f ? -axis : axis; }
            }
            return true;
        }

        static float Radius(Shape s, Vector3 axis)
        {
            return Mathf.Abs(Vector3.Dot(s.Axis(0), axis)) * s.half.x + Mathf.Abs(Vector3.Dot(s.Axis(1), axis)) * s.half.y + Mathf.Abs(Vector3.Dot(s.Axis(2), axis)) * s.half.z;
        }

        /// <summary>Ray against a box (slab test in its space); no hit when the ray starts inside.</summary>
        static bool Ray(Shape s, Vector3 origin, Vector3 dir, out float dist, out Vector3 normal)
        {
            var inv = Quaternion.Inverse(s.rot);
            Vector3 o = inv * (origin - s.center), d = inv * dir;
            float tMin = float.MinValue, tMax = float.MaxValue;
            int face = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f) { if (Mathf.Abs(o[i]) > s.half[i]) { dist = 0f; normal = default; return false; } continue; }
                float t1 = (-s.half[i] - o[i]) / d[i], t2 = (s.half[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tMin) { tMin = t1; face = i; }
                tMax = Mathf.Min(tMax, t2);
            }
            var n = Vector3.zero;
            n[face] = -Mathf.Sign(d[face]);
            dist = tMin;
            normal = s.rot * n;
            return tMin >= 0f && tMin <= tMax;
        }

        /// <summary>Whether the ray passes within the sphere around the shape.</summary>
        static bool Near(Shape s, Vector3 origin, Vector3 dir, float maxDistance)
        {
            var toCenter = s.center - origin;
            return (toCenter - dir * Mathf.Clamp(Vector3.Dot(toCenter, dir), 0f, maxDistance)).sqrMagnitude <= s.reach * s.reach;
        }

        /// <summary>
        /// Triggers are never hit, unlike Unity, whose default queriesHitTriggers setting lets
        /// raycasts hit them.
        /// </summary>
        static List<RaycastHit> CastAll(List<Shape> shapes, Vector3 origin, Vector3 direction, float maxDistance, int layerMask, Rigidbody skip = null)
        {
            var dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var s in shapes)
                if (Near(s, origin, dir, maxDistance) && !s.c.isTrigger && (layerMask & (1 << s.c.gameObject.layer)) != 0 && (skip == null || s.body != skip)
                    && Ray(s, origin, dir, out float dist, out var n) && dist <= maxDistance)
                    hits.Add(new RaycastHit { collider = s.c, distance = dist, point = origin + dir * dist, normal = n });
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        internal static bool Cast(List<Shape> shapes, Vector3 origin, Vector3 direction, float maxDistance, int layerMask, Rigidbody skip, out RaycastHit hitInfo)
        {
            var hits = CastAll(shapes, origin, direction, maxDistance, layerMask, skip);
            hitInfo = hits.FirstOrDefault();
            return hits.Count > 0;
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = CastAll(Shapes(), origin, direction, maxDistance, layerMask);
            int n = Mathf.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, n);
            return n;
        }

        /// <summary>Moves the bodies, then separates overlapping shapes and sends the messages of pairs that start to touch.</summary>
        internal static void Tick(float dt)
        {
            colliders.RemoveAll(c => c.destroyed);
            var ground = Shapes();
            foreach (var b in EngineHost.bodies.ToArray())
                if (!b.destroyed && b.gameObject.activeInHierarchy) b.Tick(dt, ground);

            var now = new HashSet<(Collider, Collider)>();
            var messages = new List<(Shape a, Shape b, Vector3 normal, Vector3 relative)>();
            var shapes = ground;
            for (int pass = 0, moved = 1; pass < SolverPasses && moved > 0; pass++)
            {
                moved = 0;
                for (int k = 0; k < shapes.Count; k++)
                    if (shapes[k].body != null) shapes[k] = Make(shapes[k].c);
                for (int i = 0; i < shapes.Count; i++)
                    for (int j = i + 1; j < shapes.Count; j++)
                    {
                        Shape a = shapes[i], b = shapes[j];
                        bool aMoves = Moves(a.body), bMoves = Moves(b.body);
                        // Pairs with no non-kinematic body are skipped. As a result, a kinematic
                        // body's trigger gets no OnTriggerEnter against static or kinematic
                        // colliders, which Unity would send.
                        if (!aMoves && !bMoves || a.body == b.body && a.body != null) continue;
                        if (!Overlap(a, b, out var n, out float depth, Slop)) continue;
                        bool was = touching.Contains((a.c, b.c));
                        if (depth <= 0f && !was) continue;
                        var relative = (a.body != null ? a.body.velocity : Vector3.zero) - (b.body != null ? b.body.velocity : Vector3.zero);
                        if (depth > 0f && !a.c.isTrigger && !b.c.isTrigger) { Separate(a.body, aMoves, b.body, bMoves, n, depth, relative); moved++; }
                        if (pass == 0 && now.Add((a.c, b.c)) && !was) messages.Add((a, b, n, relative));
                    }
            }
            touching = now;
            foreach (var (a, b, n, relative) in messages)
            {
                if (a.c.isTrigger || b.c.isTrigger)
                {
                    Send(a, "OnTriggerEnter", b.c);
                    Send(b, "OnTriggerEnter", a.c);
                    continue;
                }
                // Unity can report several contact points; here there is always exactly one,
                // midway between the two boxes' closest points.
                var point = (a.Closest(b.center) + b.Closest(a.center)) * 0.5f;
                Send(a, "OnCollisionEnter", new Collision { collider = b.c, relativeVelocity = relative,
                    contacts = new[] { new ContactPoint { point = point, normal = n, thisCollider = a.c, otherCollider = b.c } } });
                Send(b, "OnCollisionEnter", new Collision { collider = a.c, relativeVelocity = -relative,
                    contacts = new[] { new ContactPoint { point = point, normal = -n, thisCollider = b.c, otherCollider = a.c } } });
            }
        }

        static bool Moves(Rigidbody body) { return body != null && !body.isKinematic; }

        static void Separate(Rigidbody a, bool aMoves, Rigidbody b, bool bMoves, Vector3 n, float depth, Vector3 relative)
        {
            float ia = aMoves ? 1f / a.mass : 0f, ib = bMoves ? 1f / b.mass : 0f;
            if (aMoves) a.transform.position += n * (depth * ia / (ia + ib));
            if (bMoves) b.transform.position -= n * (depth * ib / (ia + ib));
            float closing = Vector3.Dot(relative, n);
            if (closing >= 0f) return;
            float j = -(1f + Bounce) * closing / (ia + ib);
            if (aMoves) a.velocity += n * (j * ia);
            if (bMoves) b.velocity -= n * (j * ib);
        }

        /// <summary>Unity sends the message to the collider's object and to its rigidbody's object.</summary>
        static void Send(Shape s, string message, object arg)
        {
            var targets = new List<GameObject> { s.c.gameObject };
            if (s.body != null && s.body.gameObject != s.c.gameObject) targets.Add(s.body.gameObject);
            foreach (var go in targets)
                foreach (var m in go.GetComponents<MonoBehaviour>())
                    if (m.awoken && !m.destroyed) m.Send(message, new[] { arg });
        }
    }
}
