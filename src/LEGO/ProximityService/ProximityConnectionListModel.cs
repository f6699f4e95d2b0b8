namespace LEGO.ProximityService
{
	/// <summary>
	/// A batch of proximity connections with the reference to the next batch.
	/// </summary>
	public class ProximityConnectionListModel
	{
	}
}
