// Helper of the engine stand-in's components (no engine counterpart): moves points between a transform's space and the world through its parents.
namespace UnityEngine
{
    internal static class LocalSpace
    {
        internal static Vector3 ToWorld(Transform t, Vector3 p)
        {
            for (; t != null; t = t.parent)
            {
                Vector3 s = t.localScale;
                p = t.localRotation * new Vector3(p.x * s.x, p.y * s.y, p.z * s.z) + t.localPosition;
            }
            return p;
        }

        internal static Vector3 ToLocal(Transform t, Vector3 p)
        {
            if (t.parent != null)
            {
                p = ToLocal(t.parent, p);
            }
            Vector3 s = t.localScale;
            p = Quaternion.Inverse(t.localRotation) * (p - t.localPosition);
            return new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
        }

        // The largest scale factor from the transform's space to the world.
        internal static float MaxScale(Transform t)
        {
            Vector3 s = Vector3.one;
            for (; t != null; t = t.parent)
            {
                Vector3 l = t.localScale;
                s = new Vector3(s.x * l.x, s.y * l.y, s.z * l.z);
            }
            return Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
        }

        // The world box around a box in the transform's space.
        internal static Bounds ToWorld(Transform t, Bounds local)
        {
            Vector3 c = local.center;
            Vector3 e = local.extents;
            var world = new Bounds(ToWorld(t, c), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                world.Encapsulate(ToWorld(t, c + corner));
            }
            return world;
        }
    }
}
