/*
 * Builds and caches derived Unity materials from template materials: flashing, ghost, physical,
 * paint and decoration variants. Each Construct method first looks up a composed identifier in
 * AssetCache. It builds a new material only when nothing is cached under that identifier, and
 * normally registers the result under it, so repeated calls with the same identifier return the
 * same instance. The instance methods are reached through the static Instance, which is set in
 * Awake, so they are usable only after the component has awoken.
 */
using LEGO.Base;
using LEGO.Base.Assets;
using LEGO.DBIX.Storage;
using UnityEngine;
using UnityEngine.Rendering;

namespace LEGO.DBIX.Model
{
    public class MaterialFactory : MonoBehaviour
    {
        /// <summary>
        /// Template whose shader and properties ConstructDecorationMaterial copies, so it must be
        /// assigned before that method is called.
        /// </summary>
        public Material DecoCutoutMaterial;
        /// <summary>
        /// Template whose shader and properties ConstructGhostMaterial copies before overlaying the
        /// original's textures and colour.
        /// </summary>
        public Material GhostMaterial;
        public Material DepthMaterial;
        /// <summary>
        /// Matches the order of the rendering-mode float of Unity's Standard shader (0 Opaque, 1
        /// Cutout, 2 Fade, 3 Transparent), because ConstructABSMaterial casts that float straight
        /// to this enum.
        /// </summary>
        public enum BlendMode
        {
            Opaque,
            Cutout,
            Fade,
            Transparent
        }

        #region MonoBehaviour implementation

        void Awake()
        {
            // If several components exist, whichever awoke last becomes Instance.
            Instance = this;
        }


        #endregion MonoBehaviour implementation

        #region Singleton implementation

        public static MaterialFactory Instance { get; private set; }

        /// <summary>
        /// Returns the cached material for id. When it is absent, it logs a warning and returns the
        /// material cached under "1" instead.
        /// </summary>
        public static Material GetMaterialResource(string id)
        {
            var material = AssetCache.GetResourceEntity<Material>(id);
            if(material == null)
            {
                LEGOLogger.LogWarning("Couldn't find material {0}", id);
                return AssetCache.GetResourceEntity<Material>("1");
            }
            else
            {
                return material;
            }
        }

        /// <summary>
        /// Clones original with _Flashing set to 1 and caches the clone under identifier. A later
        /// call with the same identifier returns that cached clone even if a different original is
        /// passed.
        /// </summary>
        public Material ConstructFlashingMaterial(Material original, string identifier)
        {
            Material mat = AssetCache.GetResourceEntity<Material>(identifier);
            if (mat == null)
            {
                mat = new Material(original);
                mat.SetFloat("_Flashing", 1.0f);
                mat.name = identifier;

                AssetCache.AddResourceEntity(mat);
            }
            return mat;
        }

        /// <summary>
        /// Constructs a ghost material with the properties of the original material.
        /// </summary>
        public Material ConstructGhostMaterial(Material original, string identifier)
        {
            // A cache hit returns the existing ghost without looking at original.
            Material mat = AssetCache.GetResourceEntity<Material>(identifier);
            if (mat == null) 
            {
                // Create the material from the shader and copy properties 
                mat = new Material(GhostMaterial.shader);

                // copy standard properties
                mat.CopyPropertiesFromMaterial(GhostMaterial);

                // copy original textures
				CopyTextureProperty(original, mat, Constants.SHADER_MAIN_TEX, TextureWrapMode.Clamp);
                CopyTextureProperty(original, mat, Constants.SHADER_BUMP_MAP, TextureWrapMode.Repeat);
                CopyTextureProperty(original, mat, Constants.SHADER_PAINT_MAP, TextureWrapMode.Clamp);

                // ghost alpha overwrites alpha of color
				if (original.HasProperty(Constants.SHADER_COLOR))
                {
					Color color = original.GetColor(Constants.SHADER_COLOR);
                    // The ghost keeps the original's RGB but always takes the fixed ghost alpha.
                    color.a = Constants.N_GHOST_ALPHA;
					mat.SetColor(Constants.SHADER_COLOR, color);
                }

                // ghost offset to bring the texture to origin
				mat.SetInt(Constants.SHADER_OFFSET, -1);

                // Copy glitter from original - important for dither and paint
				if(original.HasProperty(Constants.SHADER_NOISE_SIZE) && original.HasProperty(Constants.SHADER_NOISE_DENSITY))
                {
					float noise_size = original.GetFloat(Constants.SHADER_NOISE_SIZE);
					float noise_density = original.GetFloat(Constants.SHADER_NOISE_DENSITY);
					// The glitter keyword and values are copied only when the original defines
					// both noise properties. Otherwise the ghost keeps whatever GhostMaterial
					// itself provides.
					mat.EnableKeyword(Constants.KW_GLITTER);
					mat.SetFloat(Constants.SHADER_NOISE_SIZE, noise_size);
					mat.SetFloat(Constants.SHADER_NOISE_DENSITY, noise_density);
                }

                mat.name = identifier;

                AssetCache.AddResourceEntity(mat);
            }

            return mat;
        }

        /// <summary>
        /// Builds a material from the physical-shader template named after shader, coloured like
        /// the base material matID. Key example: matID "21", shader printing "X" and tag "t" give
        /// "21_X_t" with a normal map, or "21_X" without one, so tag only separates variants that
        /// carry a normal map.
        /// </summary>
        public Material ConstructABSMaterial(string matID, DBILib.SurfaceDescription.Shader shader, string tag, Texture2D normalMap)
        {
            Material resultMaterial = null;
            string id = normalMap != null ? matID + "_" + shader.ToString() + "_" + tag : matID + "_" + shader.ToString();

            // Is there a version of the material with this normal map?
            resultMaterial = AssetCache.GetResourceEntity<Material>(id);

            if (resultMaterial == null)
            {
                // Going through GetMaterialResource means a missing matID falls back to material
                // "1" for the colour and blend mode.
                resultMaterial = GetMaterialResource(matID);

                // Templates are looked up under the application's name followed by "/Materials/"
                // and the shader name.
                Material templateMaterial = AssetCache.GetLazyLoadResourceEntity<Material>(LEGOApplication.Active.AppName + "/Materials/" + shader.ToString());

                if (templateMaterial != null)
                {
                    // Create the material from the shader and copy properties from the template.
                    Material material = new Material(templateMaterial.shader);
                    // ReSharper disable once SpecifyACultureInStringConversionExplicitly
                    material.CopyPropertiesFromMaterial(templateMaterial);

                    // The blend mode comes from the base material, not the template. Both Fade and
                    // Transparent are given the same Fade setup (mode 2) below.
                    BlendMode mode = (BlendMode)resultMaterial.GetFloat(Constants.SHADER_MODE);

                    // set correct render properties for Fading or Transparency as in https://docs.unity3d.com/Manual/StandardShaderMaterialParameterRenderingMode.html
                    if (templateMaterial.shader.name.Contains("Standard"))
                    {
                        if (mode == BlendMode.Fade || mode == BlendMode.Transparent)
                        {
                            material.SetFloat(Constants.SHADER_MODE, 2);
                            material.SetInt(Constants.SHADER_SRC_BLEND, (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                            material.SetInt(Constants.SHADER_DST_BLEND, (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                            material.SetInt(Constants.SHADER_Z_WRITE, 0);
                            material.DisableKeyword(Constants.KW_ALPHATEST_ON);
                            material.EnableKeyword(Constants.KW_ALPHABLEND_ON);
                            material.EnableKeyword(Constants.KW_NORMALMAP);
                            material.DisableKeyword(Constants.KW_ALPHAPREMULTIPLY_ON);
                            // 3000 is Unity's Transparent render queue, so these materials draw
                            // after opaque geometry.
                            material.renderQueue = 3000;
                        }
                    }

                    // Only the base material's colour is carried over; every other property comes
                    // from the template.
                    material.color = resultMaterial.color;
                    resultMaterial = material;

                    if (normalMap != null)
                    {
                        resultMaterial.EnableKeyword(Constants.KW_NORMALMAP);
                        normalMap.wrapMode = TextureWrapMode.Repeat;
                        resultMaterial.SetTexture(Constants.SHADER_BUMP_MAP, normalMap);
                    }

                    resultMaterial.name = id;
                    AssetCache.AddResourceEntity(resultMaterial);
                }
                else
                {
                    LEGOLogger.LogWarning("Can't find physical material '{0}'", shader.ToString());
                    // Without a template, the result is a plain copy of the base material that is
                    // not added to the cache, so a later call repeats the lookup and the copy.
                    resultMaterial = new Material(resultMaterial);
                }
            }

            return resultMaterial;
        }

        public Material CostructPaintMaterial(string matId, Texture2D paintTex, bool copyTexture = false)
        {
            Material resultMaterial = null;
            // The key combines matId, the paint prefix and the texture's name, so two textures
            // with the same name share one material.
            string id = matId + Constants.MP_PAINT + paintTex.name;

            // Is there a version of the material with this paint texture?
            resultMaterial = AssetCache.GetResourceEntity<Material>(id);

            if (resultMaterial == null)
            {
                // Unlike ConstructABSMaterial, the template is read directly from AssetCache
                // rather than through GetMaterialResource.
                Material templateMaterial = AssetCache.GetResourceEntity<Material>(matId);

                // Create the material from the shader and copy properties from the template.
                Material material = new Material(templateMaterial.shader);
                // ReSharper disable once SpecifyACultureInStringConversionExplicitly
                material.CopyPropertiesFromMaterial(templateMaterial);

                if (paintTex != null)
                {
                    // Clamp to edge instead of repeat so paint won't bleed on the other side
                    paintTex.wrapMode = TextureWrapMode.Clamp;
                    paintTex.filterMode = FilterMode.Bilinear;
                    // Wrap and filter modes are set on the caller's texture before any copy is
                    // taken, so the caller's texture is changed either way.
                    if (copyTexture)
                    {
                        paintTex = paintTex.CopyTexture();
                    }
                    material.SetTexture(Constants.SHADER_PAINT_MAP, paintTex);
                }

                resultMaterial = material;
                resultMaterial.name = id;
                AssetCache.AddResourceEntity(resultMaterial);
            }

            return resultMaterial;
        }

        public Material ConstructDecorationMaterial(Texture2D decoTex, bool copyTexture = false)
        {
            Material resultMaterial = null;
            // A null decoTex maps to the shared key, so all untextured decorations use one
            // material.
            string id = Constants.MP_DECORATION + (decoTex != null ? decoTex.name : Constants.MP_SHARED);

            resultMaterial = AssetCache.GetResourceEntity<Material>(id);

            if (resultMaterial == null)
            {
                // Create the material from the shader and copy properties from the template.
                Material material = new Material(DecoCutoutMaterial.shader);
                material.CopyPropertiesFromMaterial(DecoCutoutMaterial);

                if (decoTex != null)
                {
                    // Clamp to edge instead of repeat so decorations won't bleed on the other side
                    decoTex.wrapMode = TextureWrapMode.Clamp;
                    decoTex.filterMode = FilterMode.Bilinear;
                    if (copyTexture)
                    {
                        decoTex = decoTex.CopyTexture();
                    }
                    material.SetTexture(Constants.SHADER_MAIN_TEX, decoTex);

                    // Specular highlights are turned off only for decorations that have a texture.
                    material.EnableKeyword(Constants.KW_SPECULARHIGHLIGHTS_OFF);
                    material.SetFloat(Constants.SHADER_SPECULAR_HIGHLIGHTS, 0f);
                }

                resultMaterial = material;
                resultMaterial.name = id;
                AssetCache.AddResourceEntity(resultMaterial);
            }

            return resultMaterial;
        }
        #endregion Singleton implementation


        /// <summary>
        /// Does nothing when the source lacks the property or has no texture, leaving the target's
        /// template texture in place. Because the texture object is assigned rather than
        /// duplicated, the new wrap mode also applies wherever the source uses it.
        /// </summary>
        void CopyTextureProperty(Material source, Material target, int textureId, TextureWrapMode wrapMode)
        {
            if (source.HasProperty(textureId))
            {
				Texture texture = source.GetTexture(textureId);
                if (texture != null)
                {
                    texture.wrapMode = wrapMode;
                    target.SetTexture(textureId, texture);
                }
            }
        }
    }

}
