namespace LEGO.Base
{
	// A generic asset configuration used by the EntryPoint_Standalone scene / or the testers
	public class AppConfig
	{
		public bool ForceOfflineSKUAssets = false; // we will not bother with internet

		/// <summary>
		/// Passed down to the scheduler so one failing task cancels its siblings.
		/// </summary>
		public bool InterruptProgressOnFail = true; // any failing task will interrupt all the other tasks
		/// <summary>
		/// 0 means no override.
		/// </summary>
		public int OverrideMemorySize = 0;

		public int TargetFramerate; // the framerate that the project targets
		public bool UseBrickRevisioning = true;

		public bool StandaloneMode = true;
		public bool HasChoosePath = true; // can choose different paths at the end of each story
		public LEGOLogger.LogCategory LogTarget = LEGOLogger.LogCategory.Verbose; // Define how much we want to print in the logs
	}
}
