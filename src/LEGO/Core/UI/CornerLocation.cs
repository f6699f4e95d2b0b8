namespace LEGO.Core.UI
{
	/// <summary>
	/// Screen corner used to anchor a UI element.
	/// </summary>
	public enum CornerLocation
	{
		/// <summary>
		/// Positions the element in the Bottom Left Corner of the screen area.
		/// </summary>
		LowerLeft,
		/// <summary>
		/// Positions the element in the Bottom Right Corner of the screen area.
		/// </summary>
		LowerRight,
		/// <summary>
		/// Positions the element in the Top Left Corner of the screen area.
		/// </summary>
		UpperLeft,
		/// <summary>
		/// Positions the element in the Top Right Corner of the screen area.
		/// </summary>
		UpperRight
	}
}
