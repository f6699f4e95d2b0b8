/*
 * Reads a SKU's recipe XML into Submodel records, then requests the assets each submodel needs.
 * These are its model file plus, depending on the app config, its cover image and its path cover
 * images. The recipe asset is the only base entity. ReadRecipe parses it into Submodels, and
 * PopulateDataEntities fills in the asset fields of those records, so it must run after
 * ReadRecipe.
 */
using LEGO.Base;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using LEGO.Base.Assets;

namespace LEGO.DBIX.Model
{   
    /// <summary>
    /// Record of one model entry in the SKU recipe. The URL and metadata fields come from XML
    /// attributes, and the asset fields are set once the assets are requested.
    /// </summary>
    public class Submodel
    {
        public class Path
        {
            public string PathName;
            public string CoverURL;
            public TextureAsset CoverAsset;
        }

        public List<Path> Paths;
        public string LxfmlURL;
        public string CoverURL;
        public string VXID;
        public string LastModifiedDate;
        public string Revision;
        public string Name;
        /// <summary>
        /// Zero-based position of the model node among its siblings, in document order.
        /// </summary>
        public int Index;
        public XmlAsset LxfmlAsset;
        public TextureAsset CoverAsset;

    }

    public class SkuDraft : CompoundEntity
    {
        readonly string _skuID;
        bool _loadSubmodelCovers;
        bool _loadPathCovers;
        public List<Submodel> Submodels { get; private set; }

        public string SkuId => _skuID;

        public SkuDraft(string ID) : base(DbixApplication.InterruptProgressOnFail)
        {
            _skuID = ID;
            // Both cover flags are read once, at construction.
            _loadSubmodelCovers = DbixApplication.Instance.DbixAppConfig.LoadSubmodelCover;
            _loadPathCovers = DbixApplication.Instance.DbixAppConfig.LoadPathCover;
            Submodels = new List<Submodel>();
        }

        #region CompoundXMLAsset implementation
        protected override void PopulateBaseEntities()
        {
            _baseEntities = new[] { DbixApplication.Instance.Provider.SkuRecipeAsset(_skuID) };
        }

        protected override void ReadRecipe()
        {
            // Expects sku/models. Each child of models is read as a model, and each child of a
            // model as a path.
            var modelsNode = (_baseEntities[0] as XmlAsset).XmlText.GetXmlDocument().SelectSingleNode("sku").SelectSingleNode("models");
            int index = 0;
            foreach (XmlNode modelNode in modelsNode.ChildNodes)
            {
                List<Submodel.Path> paths = new List<Submodel.Path>();

				string imageUrl = null;
				// imageUrl is optional, but name, biUrl and vxId are read without a null check, so
				// a node lacking any of them throws.
				if (modelNode.Attributes["imageUrl"] != null) {
					imageUrl = modelNode.Attributes["imageUrl"].Value;
				}

				var model = new Submodel
                {
                    Name = modelNode.Attributes["name"].Value,
                    Index = index++,
					CoverURL = imageUrl,
                    LxfmlURL = modelNode.Attributes["biUrl"].Value,
                    VXID = modelNode.Attributes["vxId"].Value.ToUpperInvariant(),
					LastModifiedDate = modelNode.Attributes["lastModifiedDate"] != null ? modelNode.Attributes["lastModifiedDate"].Value : "Missing!",
					Revision = modelNode.Attributes["revision"] != null ? modelNode.Attributes["revision"].Value : "Missing!",
                    Paths = paths
                };

                foreach (XmlNode pathNode in modelNode.ChildNodes)
                {
                    paths.Add(new Submodel.Path
                    {
                        PathName = pathNode.Attributes["name"].Value,
                        CoverURL = pathNode.Attributes["imageUrl"].Value
                    });
                }
                Submodels.Add(model);
            }
        }

        protected override void PopulateDataEntities()
        {
            var dataAssets = new List<Asset>();
            foreach (var submodel in Submodels)
            {
                Asset lxfmlAsset;
                // IAPP-6681
                if (DbixApplication.Instance.Provider._environment == BackendEnv.OFFLINE_STREAMING)
                {
                    // In offline streaming, the file name is built from the SKU and submodel name,
                    // e.g. SKU "6" and name "Main" give "6_Main.lxfml", instead of using biUrl.
                    lxfmlAsset = DbixApplication.Instance.Provider.SubmodelAsset(_skuID + "_" + submodel.Name + ".lxfml", _skuID);
                }
                else
                {
                    lxfmlAsset = DbixApplication.Instance.Provider.SubmodelAsset(submodel.LxfmlURL, _skuID);
                }
                submodel.LxfmlAsset = lxfmlAsset as XmlAsset;
                dataAssets.Add(lxfmlAsset);

                // A submodel cover is requested only when the flag is set and a URL exists.
                if (_loadSubmodelCovers && !string.IsNullOrEmpty(submodel.CoverURL))
                {
                    Asset imageAsset = DbixApplication.Instance.Provider.SkuTextureAsset(submodel.CoverURL, _skuID);
                    submodel.CoverAsset = imageAsset as TextureAsset;
                    dataAssets.Add(imageAsset);
                }

                if (_loadPathCovers)
                {
                    // Path covers are requested for every path whenever the flag is set, using
                    // each path's URL as is.
                    foreach (var path in submodel.Paths)
                    {
                        Asset imageAsset = DbixApplication.Instance.Provider.PathTextureAsset(path.CoverURL, _skuID);
                        path.CoverAsset = imageAsset as TextureAsset;
                        dataAssets.Add(imageAsset);
                    }
                }
            }
            // Distinct keeps each asset object once, even if the provider returned it for several
            // entries.
            _dataEntities = dataAssets.Distinct().ToArray();
        }
        #endregion

        #region LoadingManager inherited interface
        public override float Progress()
        {
            return RequestOperator.GetNormalizedEntityProgress(_dataEntities);
        }
        #endregion
    }
}
