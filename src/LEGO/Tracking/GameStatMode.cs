/*
 * Two stat tracking modes: at launch or per level.
 */
namespace LEGO.Tracking
{
	public enum GameStatMode
	{
		Launch,
		Level
	}
}
