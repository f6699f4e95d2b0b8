// Stand-in for the Unity engine's Material and Shader (UnityEngine): only the members this project calls.
using System.Collections.Generic;

namespace UnityEngine
{
    // Holds the properties set on it; HasProperty answers for the properties it holds. Keywords are not kept.
    public partial class Material : Object
    {
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

        private readonly Dictionary<int, object> _properties = new Dictionary<int, object>();

        // The renderer this material is the own copy of, if any.
        internal Renderer instanceOwner;

        // A blank placeholder material on the default shader.
        internal Material() : this(Shader.Find("Standard"))
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Color color
        {
            get { return GetColor(ColorId); }
            set { SetColor(ColorId, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(MainTexId); }
            set { SetTexture(MainTexId, value); }
        }

        public bool HasProperty(int nameID) => _properties.ContainsKey(nameID);

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);

        public void SetFloat(int nameID, float value) => _properties[nameID] = value;

        public void SetInt(int nameID, int value) => SetFloat(nameID, value);

        public void SetColor(int nameID, Color value) => _properties[nameID] = value;

        public void SetTexture(int nameID, Texture value) => _properties[nameID] = value;

        public float GetFloat(int nameID) => Get<float>(nameID);

        public Color GetColor(int nameID) => Get<Color>(nameID);

        public Texture GetTexture(int nameID) => Get<Texture>(nameID);

        private T Get<T>(int nameID)
        {
            return _properties.TryGetValue(nameID, out object v) && v is T t ? t : default(T);
        }

        public void EnableKeyword(string keyword)
        {
        }

        public void DisableKeyword(string keyword)
        {
        }

        // Takes the properties and render queue of MAT; the shader stays.
        public void CopyPropertiesFromMaterial(Material mat)
        {
            _properties.Clear();
            foreach (KeyValuePair<int, object> p in mat._properties)
            {
                _properties[p.Key] = p.Value;
            }
            renderQueue = mat.renderQueue;
        }
    }

    // A shader is a named placeholder; Find gives one per name.
    public partial class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Found = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        public static Shader Find(string name)
        {
            lock (Found)
            {
                if (!Found.TryGetValue(name, out Shader shader) || shader == null)
                {
                    Found[name] = shader = new Shader { name = name };
                }
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                if (!Ids.TryGetValue(name, out int id))
                {
                    Ids[name] = id = Ids.Count + 1;
                }
                return id;
            }
        }
    }
}
