namespace LEGO.DBIX
{
	/// <summary>
	/// Where a curve tween leaves its object when it is ended early.
	/// </summary>
	public enum EndCurveTweenType
	{
		/// <summary>
		/// Stays where the tween has brought it so far.
		/// </summary>
		CURRENT,
	}
}
