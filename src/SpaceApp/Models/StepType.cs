/*
 * Kinds of step: video, image with or without text, photo capture, badge, photo preview.
 */
namespace SpaceApp.Models
{
	public enum StepType
	{
		VIDEO,
		IMAGE_NO_TEXT,
		TAKE_PHOTO,
		IMAGE_WITH_TEXT,
		BADGE,
		PHOTO_PREVIEW
	}
}
