namespace LEGO.Core.GameEvents.Models
{
	/// <summary>
	/// One game event to upload.
	/// </summary>
	public class GameEventModel
	{
	}
}
