// Stand-in for the platform's DUCK.SceneManagement namespace: the settings window imports it and uses no type from it.
namespace DUCK.SceneManagement
{
    internal static class NamespaceMarker
    {
    }
}
