// Stand-in for the Unity engine (UnityEngine): plain physics. Bodies move by their velocity on a flat
// ground plane at y = 0, downward rays hit only that plane, and trigger boxes send enter/exit.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        private static HashSet<(Rigidbody body, BoxCollider box)> inside = new HashSet<(Rigidbody, BoxCollider)>();

        /// <summary>Only the ground plane y = 0 is ever hit, by a downward ray that reaches it.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -5)
        {
            var d = direction.normalized;
            // layerMask is ignored here; Unity skips colliders on layers outside the mask.
            return d.y < 0 && origin.y >= 0 && origin.y / -d.y <= maxDistance;
        }

        /// <summary>
        /// After each FixedUpdate: moves the bodies, stops them on the ground, then sends trigger
        /// enter/exit for each body whose position entered or left a trigger box.
        /// </summary>
        internal static void Step(float dt)
        {
            var bodies = new HashSet<Rigidbody>();
            var boxes = new HashSet<BoxCollider>();
            foreach (var go in Engine.objects.ToArray())
            {
                if (!go.Live)
                    continue;
                foreach (var component in go.components)
                {
                    if (component is Rigidbody body)
                        bodies.Add(body);
                    else if (component is BoxCollider box && box.enabled && box.isTrigger)
                        boxes.Add(box);
                }
            }
            foreach (var body in bodies)
            {
                if (body.isKinematic)
                    continue;
                if (body.useGravity)
                    body.velocity += gravity * dt;
                var p = body.transform.position + body.velocity * dt;
                if (p.y < 0)
                {
                    p.y = 0;
                    if (body.velocity.y < 0)
                        body.velocity = new Vector3(body.velocity.x, 0, body.velocity.z);
                }
                body.transform.position = p;
            }
            var now = new HashSet<(Rigidbody, BoxCollider)>();
            var events = new List<(string, Rigidbody, BoxCollider)>();
            foreach (var body in bodies)
            {
                if (body.GetComponent<Collider>() is null)
                    continue;
                foreach (var box in boxes)
                {
                    if (IsUnder(box.transform, body.transform) || !Contains(box, body.transform.position))
                        continue;
                    now.Add((body, box));
                    if (!inside.Contains((body, box)))
                        events.Add(("OnTriggerEnter", body, box));
                }
            }
            foreach (var (body, box) in inside)
                if (!now.Contains((body, box)) && bodies.Contains(body) && boxes.Contains(box))
                    events.Add(("OnTriggerExit", body, box));
            inside = now;
            foreach (var (message, body, box) in events)
            {
                Engine.SendAll(box.gameObject, message, body.GetComponent<Collider>());
                Engine.SendAll(body.gameObject, message, box);
            }
        }

        private static bool IsUnder(Transform t, Transform root)
        {
            for (; !(t is null); t = t.parent)
                if (ReferenceEquals(t, root))
                    return true;
            return false;
        }

        /// <summary>Axis-aligned box at the trigger's position, center and size scaled by lossyScale.</summary>
        private static bool Contains(BoxCollider box, Vector3 p)
        {
            var scale = box.transform.lossyScale;
            var c = box.transform.position + Vector3.Scale(box.center, scale);
            var half = Vector3.Scale(box.size, scale) / 2;
            return System.Math.Abs(p.x - c.x) <= System.Math.Abs(half.x)
                && System.Math.Abs(p.y - c.y) <= System.Math.Abs(half.y)
                && System.Math.Abs(p.z - c.z) <= System.Math.Abs(half.z);
        }
    }

    public struct LayerMask
    {
        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        Continuous
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }

        public bool useGravity { get; set; } = true;

        public bool isKinematic { get; set; }

        public CollisionDetectionMode collisionDetectionMode { get; set; }

        /// <summary>
        /// Changes the velocity at once, every body weighing one; a kinematic body ignores forces.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
                return;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration)
                velocity += force * Time.fixedDeltaTime;
            else
                velocity += force;
        }

        /// <summary>
        /// The transform is set at once in this stub; Unity moves the body to the position during
        /// the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;

        public void MoveRotation(Quaternion rot) => transform.rotation = rot;

        /// <summary>
        /// This stub has no sleeping bodies, so the body is empty; Unity wakes a sleeping rigidbody
        /// here.
        /// </summary>
        public void WakeUp()
        {
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;
    }

    public class CapsuleCollider : Collider
    {
        public float height { get; set; } = 2f;
    }
}
