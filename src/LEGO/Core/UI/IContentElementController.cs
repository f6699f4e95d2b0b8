/*
 * A UI state that also reports expand and full-size button clicks and its current view mode.
 */
using System;

namespace LEGO.Core.UI
{
	public interface IContentElementController : IUIState
	{
		event Action ExpandButtonClicked;
		event Action FullSizeButtonClicked;

		bool IsFullScreen { get; }
		bool IsInDetail { get; }
	}
}
