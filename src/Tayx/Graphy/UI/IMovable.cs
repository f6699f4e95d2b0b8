/*
 * Lets a module be moved to one of the manager's positions.
 */
namespace Tayx.Graphy.UI 
{
	public interface IMovable
	{
		void SetPosition( GraphyManager.ModulePosition newModulePosition );
	}
}
