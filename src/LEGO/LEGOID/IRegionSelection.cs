using System;

namespace LEGO.LEGOID
{
	/// <summary>
	/// A region selection flow signalled only through confirm, back and completed events.
	/// </summary>
	public interface IRegionSelection
	{
		event Action OnConfirm;
		event Action OnBack;
		event Action OnCompleted;
	}
}
