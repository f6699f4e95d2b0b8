namespace SpaceApp.Utils {
	public static class Constants {

		/// <summary>
		/// Seconds that windows and buttons take to fade or slide in and out.
		/// </summary>
		public const float WINDOW_ANIM_DURATION = 0.3f;
	}
}
