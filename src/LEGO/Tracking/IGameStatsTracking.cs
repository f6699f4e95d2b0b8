namespace LEGO.Tracking 
{	
	/// <summary>
	/// Stats are counted per event number, with the count as the number of times.
	/// </summary>
	public interface IGameStatsTracking
	{
		/// <summary>
		/// Adds the stat level complete flag.
		/// </summary>
		void LevelComplete();
		
		/// <summary>
		/// Add key event to be tracked
		/// </summary>
		/// <param name="eventNumber">the number of the key event to track</param>
		/// <param name="count">the number of times this key event should be tracked </param>
		void AddStat(int eventNumber, int count);
	}
}
