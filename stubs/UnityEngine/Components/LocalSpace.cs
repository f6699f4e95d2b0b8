// Helper of the engine stand-in's components (no engine counterpart): moves points into a transform's space and boxes out of it.
namespace UnityEngine
{
    internal static class LocalSpace
    {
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

        // The world box around a box in the transform's space.
        internal static Bounds ToWorld(Transform t, Bounds local)
        {
            Vector3 c = local.center;
            Vector3 e = local.extents;
            var world = new Bounds(t.ToWorld(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                world.Encapsulate(t.ToWorld(c + corner));
            }
            return world;
        }
    }
}
