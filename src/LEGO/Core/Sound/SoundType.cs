/*
 * The two categories under which audio sources are registered: effects and music.
 */
namespace LEGO.Core.Sound
{
	public enum SoundType
	{
		Sfx, Music
	}
}
