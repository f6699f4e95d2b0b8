using LEGO.DBILib;
using Shader = LEGO.DBILib.SurfaceDescription.Shader;
using LEGO.DBIX.Model;
using LEGO.DBIX.Vuforia;
using LEGO.DBIX.Vuforia.Markers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// Registers itself and the bag scene objects with the shared OpenBagData, then gives the bag's
    /// model pieces and burst effect the colours of the bricks in a bag.
    /// </summary>
    public class ColorBagContents : MonoBehaviour
    {
        List<GameObject> bricksList = new List<GameObject>();
        List<GameObject> explodingBricksList = new List<GameObject>();

        [SerializeField]
        private OpenBagData openBagData = null;

        [SerializeField]
        private GameObject bagOpenInstance = null;

        [SerializeField]
        private GameObject bagOpenFXInstance = null;

        [SerializeField]
        public SkinnedMeshRenderer bagRenderer = null;

        void Awake()
        {
            // These links are set in Awake, so anything reading OpenBagData before this object
            // wakes sees the old values.
            openBagData.colorBagContents = this;
            openBagData.bagOpenInstance = this.bagOpenInstance;
            openBagData.bagOpenFXInstance = this.bagOpenFXInstance;
            openBagData.bagRenderer = this.bagRenderer;

            // The scan runs once, so pieces added under this object later are never recoloured.
            FindBricks(gameObject);
        }

        /// <summary>
        /// Checks the gameObject and its childrens and adds them to a collection if they have a Mesh Renderer.
        /// This is to keep track of the objects that will get a new material color to match the brick elements that comprise a bag
        /// </summary>
        void FindBricks(GameObject go)
        {
            if (go.GetComponent<MeshRenderer>() != null)
            {
                bricksList.Add(go);
            }

            // A node can land in both lists if it has a MeshRenderer and its name contains
            // "LegoPieces".
            if (go.name.Contains("LegoPieces"))
            {
                explodingBricksList.Add(go);
            }

            for (int i = 0; i < go.transform.childCount; i++)
            {
                FindBricks(go.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Determines the colors of the various bricks and determines the approximate propotion that make up the bag.
        ///  Brick/element data is emtirely stored in memory at this point.
        ///  We extract the Brick element data and apply some formula that would show us how the brick colors should be represented on the 3D model
        ///  as well as the VFX Exploding bricks by setting new material color
        /// </summary>
        public void ColorBricks(uint bagNumber)
        {
            Elements bagElements = DbixApplication.Instance.BiPlayer.GetBricksForBag(bagNumber);
            int totalBagBricks = 0;

            Dictionary<Material, int> colorDict = new Dictionary<Material, int>();

            for (int index = 0; index < bagElements.Bricks.Count; index++)
            {
                // Sticker, flex and variant bricks are left out of both the count and the colours.
                if (!bagElements.Bricks[index].IsStickerBrick() && !bagElements.Bricks[index].IsFlexBrick() && !bagElements.Bricks[index].IsVariantBrick())
                {
                    List<Tuple<int, Shader>> colorID_ShaderIDList = new List<Tuple<int, Shader>>();


                    for (int j = 0; j < bagElements.Bricks[index].Parts.Count; j++)
                    {
                        List<SurfaceDescription> surfaceDescription = new List<SurfaceDescription>(bagElements.Bricks[index].Parts[j].Surfaces);
                        for (int k = 0; k < surfaceDescription.Count; k++)
                        {
                            int colorID = surfaceDescription[k].ColorId;
                            Shader shaderID = surfaceDescription[k].ShaderId;
                            Tuple<int, Shader> tuple = new Tuple<int, Shader>(colorID, shaderID);
                            // Each colour and shader pair counts once per brick, however many
                            // parts or surfaces repeat it.
                            if (!colorID_ShaderIDList.Contains(tuple))
                            {
                                colorID_ShaderIDList.Add(tuple);
                            }
                        }
                    }
                    for (int j = 0; j < colorID_ShaderIDList.Count; j++)
                    {
                        Material material;
                        material = MaterialFactory.Instance.ConstructABSMaterial(colorID_ShaderIDList[j].Item1.ToString(), colorID_ShaderIDList[j].Item2, bagElements.Bricks[index].ItemNos + Constants.MP_BAG, null);
                        // The total counts brick and colour pairs, not bricks, so a two-colour
                        // brick adds two.
                        totalBagBricks++;
                        if (colorDict.ContainsKey(material))
                        {
                            colorDict[material]++;
                        }
                        else
                        {
                            colorDict.Add(material, 1);
                        }
                    }
                }
            }

            // Most common colours come first, so they claim the first pieces and the burst effect
            // slots.
            IOrderedEnumerable<KeyValuePair<Material, int>> sortedDict = from entry in colorDict orderby entry.Value descending select entry;
            int currentBricksIndex = 0;
            int explodingBricksListCurrentIndex = 0;
            foreach (KeyValuePair<Material, int> materialCountPair in sortedDict)
            {
                // Worked example: 3 of 10 pairs share a material and there are 7 pieces, giving
                // 2.1 pieces, rounded up to 3.
                float percentage = (float)materialCountPair.Value / totalBagBricks;
                float elementCount = (bricksList.Count * percentage);
                for (int i = 0; i < Mathf.CeilToInt(elementCount); i++)
                {
                    // Rounding up can hand out more slots than there are pieces; the extra ones
                    // are skipped, so the rarest colours may get no piece.
                    if (i + currentBricksIndex < bricksList.Count)
                    {
                        bricksList[i + currentBricksIndex].GetComponent<MeshRenderer>().material = materialCountPair.Key;
                    }
                }
                currentBricksIndex += Mathf.CeilToInt(elementCount);

                // Each burst effect renderer gets one colour in frequency order; colours beyond
                // the count of effects are dropped.
                if (explodingBricksListCurrentIndex < explodingBricksList.Count)
                {
                    explodingBricksList[explodingBricksListCurrentIndex].GetComponent<ParticleSystemRenderer>().material = materialCountPair.Key;
                    explodingBricksListCurrentIndex++;
                }

            }
        }
    }

}
