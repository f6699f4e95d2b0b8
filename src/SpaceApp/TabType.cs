namespace SpaceApp
{
	/// <summary>
	/// The app's tabs, in the order of TabSwitcher's panels.
	/// </summary>
	public enum TabType
	{
		Missions,
		LEGOChannel,
		Settings
	}
}
