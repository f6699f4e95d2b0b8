/*
 * Enumerates the backend environments the app can target, two of them offline.
 */
namespace LEGO.Base
{
    public enum BackendEnv { OFFLINE, DEV, QA, LIVE, OFFLINE_STREAMING }
}
