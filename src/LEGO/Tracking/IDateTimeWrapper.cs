/*
 * Supplies a DateTime through a property, so callers can swap its source.
 */
using System;

namespace LEGO.Tracking
{
	public interface IDateTimeWrapper
	{
		DateTime GetDateTime { get; }
	}
}
