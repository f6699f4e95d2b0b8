namespace LEGO.Core.Boost.Models
{
	/// <summary>
	/// A list of backend projects.
	/// </summary>
	public class ProjectsListModel
	{
	}
}
