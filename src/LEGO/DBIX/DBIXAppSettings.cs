using UnityEngine;

namespace LEGO.DBIX
{
	/// <summary>
	/// How a host app runs DBIX: what it loads, what it shows and how it leaves. One asset per host app.
	/// </summary>
	[CreateAssetMenu(menuName = "DATA/DBIX App Settings")]
	public class DBIXAppSettings : ScriptableObject
	{
		/// <summary>
		/// Load the configuration, bundle manifest, exception list and sticker rotations before the SKU.
		/// </summary>
		[Header("LOADING")]
		public bool UseConfigurationAsset = true;
		/// <summary>
		/// Show the loading screen while the SKU loads.
		/// </summary>
		public bool ShowLoadingScreen = true;
		public bool LoadSubmodelCover = true;
		public bool LoadPathCover = true;

		/// <summary>
		/// Load the DBIX scenes next to the host's scenes instead of replacing them.
		/// </summary>
		[Header("SCENES")]
		public bool LoadScenesAdditively = false;
		public bool HasChooseYourPath = true;
		public bool HasOnboarding = true;
		/// <summary>
		/// Instantiated under the DbixUI when the main scene is set up.
		/// </summary>
		public GameObject StepPanelUIPrefab;

		/// <summary>
		/// Unload the SKU's resources and clear the brick store and asset cache when leaving DBIX.
		/// </summary>
		[Header("EXIT")]
		public bool CleanupOnExit = true;
	}
}
