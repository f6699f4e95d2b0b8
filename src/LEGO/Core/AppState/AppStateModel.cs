namespace LEGO.Core.AppState
{
	/// <summary>
	/// A named app state as downloaded for the user or a friend.
	/// </summary>
	public class AppStateModel
	{
	}
}
