// Stand-in for the Unity engine's Renderer, MeshRenderer, SkinnedMeshRenderer, SpriteRenderer, ParticleSystemRenderer, MeshFilter and Mesh (UnityEngine): only the members this project calls.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MotionVectorGenerationMode
    {
        ForceNoMotion = 2
    }

    // As in the engine, reading material or materials gives this renderer its own copy ("NAME (Instance)")
    // of each slot it does not own yet; sharedMaterial reads the slot as it is.
    public partial class Renderer : Component
    {
        private Material[] _materials = new Material[0];

        public bool receiveShadows { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; }
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; }
        public LightProbeUsage lightProbeUsage { get; set; }
        public ReflectionProbeUsage reflectionProbeUsage { get; set; }

        public Material sharedMaterial
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set
            {
                if (_materials.Length == 0)
                {
                    _materials = new Material[1];
                }
                _materials[0] = value;
            }
        }

        public Material material
        {
            get { return _materials.Length > 0 ? Own(0) : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < _materials.Length; i++)
                {
                    Own(i);
                }
                return (Material[])_materials.Clone();
            }
            set { _materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        private Material Own(int slot)
        {
            Material m = _materials[slot];
            if ((object)m != null && !ReferenceEquals(m.instanceOwner, this))
            {
                m = new Material(m);
                m.name += " (Instance)";
                m.instanceOwner = this;
                _materials[slot] = m;
            }
            return m;
        }

        // The world box of the shape in this object's space, or an empty box at the object's position.
        public Bounds bounds
        {
            get
            {
                Bounds local;
                return LocalBounds(out local) ? LocalSpace.ToWorld(transform, local) : new Bounds(transform.position, Vector3.zero);
            }
        }

        internal virtual bool LocalBounds(out Bounds local)
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            local = mesh != null ? mesh.bounds : default(Bounds);
            return mesh != null;
        }
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
        public bool updateWhenOffscreen { get; set; }
    }

    public partial class ParticleSystemRenderer : Renderer
    {
    }

    // Its bounds are a flat box of size around the object's position.
    public partial class SpriteRenderer : Renderer
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override bool LocalBounds(out Bounds local)
        {
            local = new Bounds(Vector3.zero, new Vector3(size.x, size.y, 0f));
            return true;
        }
    }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        // An empty mesh is made when there is none.
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null)
                {
                    sharedMesh = new Mesh();
                }
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }

    public partial class Mesh : Object
    {
        public Bounds bounds { get; set; }

        public void RecalculateTangents()
        {
        }
    }
}
