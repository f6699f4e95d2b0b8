using UnityEngine;

namespace LEGO.Core.UI
{
	/// <summary>
	/// Decides which of the IUIState show, hide, expand and collapse methods an element must
	/// implement.
	/// </summary>
	public enum NavigationMode
	{
		/// <summary>
		/// NavigationMode requires the Hide and Show methods to be implemented.
		/// </summary>
		ShowHide,
		/// <summary>
		/// NavigationMode requires the Expand, Collapse and Show methods to be implemented.
		/// This mode allows for use of an ExpandedView and a ReducedView. This can be used for navigation containers where there is a door panel.
		/// </summary>
		ExpandCollapse
	}
	/// <summary>
	/// Shared lifecycle for hub UI elements: Setup first, then show, hide, expand or collapse, and
	/// Dispose at the end.
	/// </summary>
	public interface IUIState
	{
		/// <summary>
		/// In a case where mutiple UIStates are attached to the same parent. Priority dictates which controller should go first in hierarchy for session state in relation to all other controllers in the current scene / view.
		/// </summary>
		/// <value>The priority.</value>
		int Priority { get; }
		/// <summary>
		/// Setup(RectTransform parent, RectTransform detail) e.g. parentTransform = Canvas & detailViewTransform = null
		/// </summary>
		/// <param name="parent">The Transform this UI should be a child of.</param>
		/// <param name="detail">The Transform parent used if this UI has a detail view, for crafting this is the detail panel.</param>
		void Setup(RectTransform parent, RectTransform detail = null);
		/// <summary>
		/// Should be called on old UIState objects that are no longer needed as this will tell the state object to destroy itself, but wont actually destory the UIStateController as they are monobehaviours.
		/// </summary>
		void Dispose();
		/// <summary>
		/// Brings this element back into view from a hidden state.
		/// </summary>
		void Show();
		/// <summary>
		/// Hides this element from view.
		/// </summary>
		void Hide();
		/// <summary>
		/// Expands the element to reach it's full potential size. This can be used for expanding a button into a container, such as minigames or settings menu.
		/// </summary>
		void Expand();
		/// <summary>
		/// Collapses this element into a smaller visual state which can still be useful, such as button to return to lobby.
		/// </summary>
		void Collapse();
	}
}
