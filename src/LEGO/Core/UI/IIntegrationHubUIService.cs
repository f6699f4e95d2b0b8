using System;
using LEGO.Core.ProductRegistration.Models;

namespace LEGO.Core.UI
{
	/// <summary>
	/// Controls the hub button, its window and the panels opened from it.
	/// </summary>
	public interface IIntegrationHubUIService
	{
        /// <summary>
        /// Creates and shows the ImageButton that contains access to all integration hub features.
        /// Clicking the button will open the WindowPanel.
        /// </summary>
        void ShowButton();

        /// <summary>
        /// Hides the ImageButton from playable view.
		/// This is only a temporary hide and can be reversed by calling ShowButton().
        /// </summary>
        void HideButton();

        /// <summary>
        /// Hides and destroys the ImageButton.
        /// To show the button again, create a new one by calling ShowButton().
        /// </summary>
        void DestroyButton();

        /// <summary>
        /// Creates and shows the Integration Hub Window panel in playable view.
        /// </summary>
        void ShowWindow();

        /// <summary>
        /// Hides the Integration Hub Window panel in playable view.
		/// This is only a temporary hide and can be reversed by calling ShowWindow().
        /// </summary>
        void HideWindow();

        /// <summary>
        /// Hides and destroys the Integration Hub Window panel.
        /// To show the button again, create a new one by calling ShowWindow().
        /// </summary>
        void DestroyWindow();

        /// <summary>
		/// Opens the small FriendsList panel inside the IntegrationHub interface.
		/// IntSearchText is a search term that automatically filters list when the panel is opened.
        /// </summary>
		/// <param name="searchText">Search text.</param>
        void OpenFriendsWindow(string searchText = null);

        /// <summary>
		/// Opens the small PolicyList panel inside the IntegrationHub interface.
        /// </summary>
        void OpenPolicyPanel();

        /// <summary>
        /// Shows a Parental Gate.
        /// </summary>
		void ShowParentalGate(Action<Result> resultCallback);

        /// <summary>
        /// Shows a product registration window in the IntegrationHub UI.
        /// </summary>
        /// <param name="OnRegisterCompleted">On register completed.</param>
        /// <param name="OnRegisterFailed">On register failed.</param>
		void ShowProductRegistrationWindow(Action<ProductValidationModel> OnRegisterCompleted, Action OnRegisterFailed);

		/// <summary>
        /// Shows a product registration view in the IntegrationHub UI (for China).
        /// </summary>
        /// <param name="OnRegisterCompleted">On register completed.</param>
        /// <param name="OnRegisterFailed">On register failed.</param>
		void ShowProductRegistrationWindowChina(string appGUID, Action<ProductInfoModel> OnRegisterCompleted, Action OnRegisterFailed);

		/// <summary>
		/// Set the button's idle
		/// </summary>
		void SetButtonIdle(bool value);

		/// <summary>
		/// Is invoked when one of the windows opens
		/// </summary>
		event Action WindowOpen;

		/// <summary>
		/// Is invoked when the last window closes
		/// </summary>
		event Action WindowClosed;
	}
}
