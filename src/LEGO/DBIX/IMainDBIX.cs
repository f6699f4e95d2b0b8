/*
 * Extends the common main interface with getters for three XML strings, plus state, custom
 * tracking and exit callbacks.
 */
using LEGO.Base;

namespace LEGO.DBIX
{
	public interface IMainDBIX : IMainCommon
	{
		string GetDBIXConfigurationXml();
		string GetBundleManifestXml();
		string GetDBIXSKUExceptionXml();
		void OnStateTracked(string state);
		void OnCustomTracked(string state, string[] keys, string[] values);
		void OnDBIXExit();
	}
}
