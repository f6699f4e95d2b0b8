/*
 * Shared entity types: keys for curve tween parameters, a bit-flag status set and a result
 * callback delegate.
 */
namespace LEGO.Base
{
	public enum CurveTweenParameters
	{
		STARTPOSITION,
		TARGETPOSITION,
		STARTROTATION,
		TARGETROTATION,
		TARGETSEGMENTPOSITION,
		TARGETSEGMENTROTATION,
		ROTATETYPE,
		LOCALPOS,
		TARGETTRANSFORM,
		MOVETYPEX,
		MOVETYPEY,
		MOVETYPEZ,
		MOVETYPE,
		ONCOMPLETE,
		ONSTART,
		DURATION,
		DELAY,
	}

	[System.Flags]
	public enum EntityStatus
	{
		None = 0,
		Init = 1,
		Scheduled = 2,
		Progress = 4,
		Partial = 8,
		FailedNetwork = 16,
		FailedData = 32,
		Cancelled = 64,
		Complete = 128,
		/// <summary>
		/// All is 127, the OR of Init through Cancelled (1+2+4+8+16+32+64), so it leaves out
		/// Complete (128).
		/// </summary>
		All = 127,
	}

	public delegate void OnEntityResult(EntityStatus status, Entity caller = null);
}
