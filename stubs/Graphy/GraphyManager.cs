// Stand-in for Tayx Graphy's GraphyManager: src only names its two nested enums.
namespace Tayx.Graphy
{
    public class GraphyManager
    {
        public enum ModuleState
        {
        }

        public enum ModulePosition
        {
        }
    }
}
