using System.Linq;
using UnityEngine;

namespace LEGO.Base.Assets
{
    /// <summary>
    /// A brick's geometry: the prefab of its part and the normal map of its shell, read from its bundle.
    /// </summary>
    public class BrickGeometryAsset : BundleAsset
    {
        /// <summary>
        /// How far decoration surfaces are pushed out along their facing, so they show above the shell.
        /// </summary>
        private const float DecorationSurfaceOffset = 0.001f;

        /// <summary>
        /// The scale given to bricks when ScaleDownBricks is set, leaving a seam between neighbours.
        /// </summary>
        private const float ScaledDownBrickScale = 0.995f;

        public static bool OffsetDecorationSurfaces { get; set; }
        public static bool ScaleDownBricks { get; set; }

        public GameObject FbxGeom { get; set; }
        public Texture2D ShellNormalMap { get; set; }

        /// <summary>
        /// Wraps geometry that is already loaded, such as a sticker's; it is found by its object's name.
        /// </summary>
        public BrickGeometryAsset(GameObject go) : base(new AssetArgs { ID = go?.name ?? "" })
        {
            FbxGeom = go;
            EntityStatus = EntityStatus.Complete;
        }

        public BrickGeometryAsset(AssetArgs args, AssetBundle ab = null) : base(args, ab)
        {
            if (ab != null) OnFinishedSuccessful();
        }

        /// <summary>
        /// The bundle must hold the part's prefab; the normal map is optional.
        /// </summary>
        public override bool OnFinishedSuccessful()
        {
            if (!ReadBundle())
                return false;

            FbxGeom = Bundle.LoadAllAssets<GameObject>().FirstOrDefault();
            ShellNormalMap = Bundle.LoadAllAssets<Texture2D>().FirstOrDefault();
            UnloadAssetBundle();
            if (FbxGeom == null)
            {
                Tracking?.RecordWrongAssetError(GetType(), Args);
                return false;
            }

            if (OffsetDecorationSurfaces)
            {
                var surfaces = FbxGeom.transform.Find("DecorationSurfaces");
                if (surfaces != null)
                {
                    foreach (Transform surface in surfaces)
                        surface.localPosition += surface.localRotation * Vector3.forward * DecorationSurfaceOffset;
                }
            }
            if (ScaleDownBricks)
                FbxGeom.transform.localScale *= ScaledDownBrickScale;
            return true;
        }

        public override void UnloadResources()
        {
            base.UnloadResources();
            FbxGeom = null;
            ShellNormalMap = null;
        }
    }
}
