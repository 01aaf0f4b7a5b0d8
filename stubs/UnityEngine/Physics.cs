// A plain stand-in for the Unity engine: ray casts on box and sphere colliders and a character
// controller that only stands on box tops. No other physics is simulated.
using System;

namespace UnityEngine
{
    public struct Ray
    {
        internal readonly Vector3 origin;
        internal readonly Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0.0f, -9.81f, 0.0f);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            Collider nearest = Cast(ray, maxDistance, false, out _);
            hitInfo = new RaycastHit { collider = nearest };
            return nearest != null;
        }

        /// <summary>
        /// The nearest box (or, unless boxesOnly, sphere) collider of a live object that the ray
        /// enters within maxDistance. A collider the ray starts inside is not hit.
        /// </summary>
        internal static Collider Cast(Ray ray, float maxDistance, bool boxesOnly, out float distance)
        {
            Collider nearest = null;
            distance = maxDistance;
            foreach (GameObject item in GameObject.live)
            {
                foreach (Component component in item.components)
                {
                    if (!(component is Collider collider) || collider == null || !collider.enabled)
                    {
                        continue;
                    }

                    // In the unit shape's own space the ray keeps its parameter, so the entry
                    // distance found there is the world distance.
                    Transform t = collider.transform;
                    Vector3 origin = t.LocalPoint(ray.origin);
                    Vector3 direction = t.LocalPoint(ray.origin + ray.direction) - origin;
                    float entry = collider is BoxCollider ? EnterBox(origin, direction)
                        : (collider is SphereCollider && !boxesOnly ? EnterSphere(origin, direction) : float.NaN);
                    if (entry >= 0.0f && entry <= distance)
                    {
                        distance = entry;
                        nearest = collider;
                    }
                }
            }
            return nearest;
        }

        private static float EnterBox(Vector3 origin, Vector3 direction)
        {
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            float[] o = { origin.x, origin.y, origin.z };
            float[] d = { direction.x, direction.y, direction.z };
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(d[axis]) < 1e-9f)
                {
                    if (Math.Abs(o[axis]) > 0.5f)
                    {
                        return float.NaN;
                    }
                    continue;
                }
                float t1 = (-0.5f - o[axis]) / d[axis];
                float t2 = (0.5f - o[axis]) / d[axis];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far ? near : float.NaN;
        }

        private static float EnterSphere(Vector3 origin, Vector3 direction)
        {
            float a = Vector3.Dot(direction, direction);
            float b = Vector3.Dot(origin, direction);
            float c = Vector3.Dot(origin, origin) - 0.25f;
            float discriminant = b * b - a * c;
            return discriminant < 0.0f ? float.NaN : (-b - MathF.Sqrt(discriminant)) / a;
        }
    }

    /// <summary>
    /// Moves by the delta and stands on the top of a box collider under its feet, stepping up
    /// onto one at most stepOffset above them; it collides with nothing else.
    /// </summary>
    public sealed class CharacterController : Collider
    {
        public float height = 2.0f;
        public float radius = 0.5f;
        public Vector3 center = Vector3.zero;
        public float stepOffset = 0.3f;

        public bool isGrounded { get; private set; }

        public void Move(Vector3 motion)
        {
            Vector3 next = transform.position + motion;
            float feet = transform.position.y + center.y - height * 0.5f;
            float reach = feet + stepOffset;
            float nextFeet = feet + motion.y;
            Ray down = new Ray(new Vector3(next.x, reach, next.z), Vector3.up * -1.0f);
            isGrounded = Physics.Cast(down, reach - nextFeet, true, out float drop) != null;
            if (isGrounded)
            {
                next.y += reach - drop - nextFeet;
            }
            transform.position = next;
        }
    }
}
