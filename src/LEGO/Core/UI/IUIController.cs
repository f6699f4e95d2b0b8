using UnityEngine;

namespace LEGO.Core.UI
{
	/// <summary>
	/// A UI element attached under a parent transform and torn down through Dispose.
	/// </summary>
	public interface IUIController
	{
		/// <summary>
		/// Takes in a parent transform and will single setup this UI as a child from that parent.
		/// </summary>
		/// <param name="parent">Parent.</param>
        void Show(RectTransform parent);

        /// <summary>
        /// Removes all events and references from the UI controller, hides it and calls destroy next frame to allow hide/shows animations to complete on the GObject root.
        /// </summary>
        void Dispose();
	}
}
