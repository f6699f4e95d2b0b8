using LEGO.Base;
using LEGO.DBIX.Model;

namespace LEGO.DBIX
{
	/// <summary>
	/// Data container holding DBIX progress resource for one SKU.
	/// </summary>
	public class BiProgressTracker
	{
		SkuProgress currentSku;
		string _skuPath;

		/// <summary>
		/// The progress key is per SKU, e.g. SKU "1234" is saved under "DBIX_BIPROGRESS_SKU_1234".
		/// </summary>
		public void LoadSkuProgress(SkuDraft skuDraft)
		{
			_skuPath = $"DBIX_BIPROGRESS_SKU_{skuDraft.SkuId}";

			currentSku = PlayerPrefsSerializer.Load<SkuProgress>(_skuPath);

			// A new progress record is not saved until a later change; stored data is validated
			// against the draft and saved at once.
			if (currentSku == null)
			{
				currentSku = new SkuProgress(skuDraft);
				return;
			}

			currentSku.ValidateData(skuDraft);
			SaveSkuProgress();
		}

		/// <summary>
		/// Save SKU progress to PlayerPrefs.
		/// </summary>
		public void SaveSkuProgress()
		{
			// Does nothing before LoadSkuProgress has set the key.
			if (!string.IsNullOrEmpty(_skuPath))
				PlayerPrefsSerializer.Save<SkuProgress>(_skuPath, currentSku);
		}

		/// <summary>
		/// Gets the selected variable from current SkuProgress.
		/// </summary>
		public SubmodelProgress GetSubmodelProgress(Submodel submodel)
		{
			return currentSku.GetSubmodel(submodel);
		}

		/// <summary>
		/// Gets submodel by current submodel variable and path from current and returns path progress data.
		/// </summary>
		public PathProgress GetPathProgress(Submodel submodel, Submodel.Path path)
		{
			SubmodelProgress currentSub = currentSku.GetSubmodel(submodel);
			return currentSub.GetPath(path);
		}

		/// <summary>
		/// Checks with current bag opened status.
		/// </summary>
		public bool IsBagOpened(int bagNo)
		{
			return currentSku.IsBagOpened(bagNo);
		}

		/// <summary>
		/// Changes the current bag opened status.
		/// </summary>
		public void BagOpened(int bagId)
		{
			currentSku.BagOpened(bagId);
			SaveSkuProgress();
		}
	}
}
