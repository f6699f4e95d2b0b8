namespace LEGO.Core.Boost.Models
{
	/// <summary>
	/// One uploaded project.
	/// </summary>
	public class ProjectModel
	{
	}
}
