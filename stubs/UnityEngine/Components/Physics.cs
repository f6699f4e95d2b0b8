// Stand-in for the Unity engine's colliders, Rigidbody, Physics.Raycast, RaycastHit and LayerMask (UnityEngine): only the members this project calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // Distance along the ray to where it enters the shape, if it does in front of the origin.
        internal virtual bool Hit(Ray ray, out float distance)
        {
            distance = 0f;
            return false;
        }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        // Slab test in the object's space, where the ray keeps its parameter.
        internal override bool Hit(Ray ray, out float distance)
        {
            Vector3 lo = LocalSpace.ToLocal(transform, ray.origin);
            Vector3 ld = LocalSpace.ToLocal(transform, ray.origin + ray.direction) - lo;
            Vector3 c = center;
            Vector3 h = size * 0.5f;
            float[] o = { lo.x - c.x, lo.y - c.y, lo.z - c.z };
            float[] d = { ld.x, ld.y, ld.z };
            float[] e = { Mathf.Abs(h.x), Mathf.Abs(h.y), Mathf.Abs(h.z) };
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (d[i] == 0f)
                {
                    if (Mathf.Abs(o[i]) > e[i])
                    {
                        near = float.PositiveInfinity;
                    }
                    continue;
                }
                float t1 = (-e[i] - o[i]) / d[i];
                float t2 = (e[i] - o[i]) / d[i];
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            distance = near;
            return near <= far && near >= 0f;
        }
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override bool Hit(Ray ray, out float distance)
        {
            Vector3 c = transform.ToWorld(center);
            Vector3 s = transform.LossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            Vector3 d = ray.direction.normalized;
            Vector3 oc = ray.origin - c;
            float b = oc.x * d.x + oc.y * d.y + oc.z * d.z;
            float disc = b * b - (oc.x * oc.x + oc.y * oc.y + oc.z * oc.z - r * r);
            distance = disc >= 0f ? -b - Mathf.Sqrt(disc) : 0f;
            return disc >= 0f && distance >= 0f;
        }
    }

    public partial class Collider2D : Behaviour
    {
    }

    public partial class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    public partial class Collision2D
    {
    }

    public partial class Rigidbody : Component
    {
        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public void MovePosition(Vector3 position)
        {
            // This moves the transform at once, unlike Unity, where MovePosition takes effect at
            // the next physics step.
            this.position = position;
        }
    }

    public partial struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public static partial class Physics
    {
        // The nearest enabled collider of an active object on a layer of layerMask that the ray enters
        // within maxDistance, skipping the Ignore Raycast layer.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (GameObject go in EngineHost.AllObjects)
            {
                // Layer 2 (Ignore Raycast) is skipped even when layerMask includes it, unlike
                // Unity, which leaves it out only through its default mask.
                if (!go.activeInHierarchy || go.layer == 2 || (layerMask & (1 << go.layer)) == 0)
                {
                    continue;
                }
                foreach (Collider c in go.GetComponents<Collider>())
                {
                    if (c.enabled && c.Hit(ray, out float d) && d <= maxDistance && (!found || d < hitInfo.distance))
                    {
                        found = true;
                        hitInfo = new RaycastHit { collider = c, distance = d };
                    }
                }
            }
            return found;
        }
    }

    // Layer names past the engine's own get the free user layers (8 to 31) in the order they are asked for.
    public partial struct LayerMask
    {
        private static readonly List<string> Names = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", ""
        };

        public int value { get; set; }

        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        /// <summary>
        /// Unity returns -1 for a name with no layer set up in the project. Here an unknown
        /// non-empty name takes the next free slot: the first new name gets 8, the next 9, and so
        /// on up to 31, after which the result is -1.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            lock (Names)
            {
                int layer = string.IsNullOrEmpty(layerName) ? -1 : Names.IndexOf(layerName);
                if (layer < 0 && !string.IsNullOrEmpty(layerName) && Names.Count < 32)
                {
                    Names.Add(layerName);
                    layer = Names.Count - 1;
                }
                return layer;
            }
        }
    }
}
