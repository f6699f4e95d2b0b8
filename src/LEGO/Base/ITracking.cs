/*
 * Tracking contract that records missing or wrong-type asset errors with the requested type and
 * args.
 */
using System;
using LEGO.Base.Assets;

namespace LEGO.Base
{
	public interface ITracking
	{
		void RecordMissingAssetError(Type type, AssetArgs args);
		void RecordWrongAssetError(Type type, AssetArgs args);
	}
}
