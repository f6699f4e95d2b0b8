/*
 * Promise-based service for Boost projects: listing one's own and shared projects, uploading or
 * updating from a folder or an archive, deleting, downloading to a save path, and changing which
 * friends a project is shared with.
 */
using LEGO.Core.Boost.Models;
using LEGO.Core.Services;
using RSG;

namespace LEGO.Core.Boost
{
	public interface IBoostService
	{
		IPromise<ProjectsListModel> GetMyProjectList();
		IPromise<ProjectsListModel> GetProjectsSharedWithMe();
		/// <summary>
		/// Upload methods take a caller-supplied ID; update methods take an existing project code
		/// ID and a flag about the original file name.
		/// </summary>
		IPromise<ProjectModel> UploadFolderAsBSTFile(string folderPath, string category, string buildName, string ID, string projectName = "" );
		IPromise<ProjectModel> UploadProject(string archivePath, string category, string buildName, string ID, string projectName = "");
		IPromise<ProjectModel> UpdateProjectWithFolder(string folderPath, string category, string buildName, string projectCodeId, bool updateOriginalFileName, string projectName = "");
		IPromise<ProjectModel> UpdateProject(string archivePath, string category, string buildName, string projectCodeId, bool updateOriginalFileName, string projectName = "");
		IPromise<bool> DeleteProject(string projectID);
		IPromise<string> DownloadProject(string projectCodeID, string archiveSavePath);
		IPromise<bool> UpdatePermissions(string projectCodeID, string[] friendsToAdd, string[] friendsToRemove);
		/// <summary>
		/// Paging values are strings: numberOfFriends defaults to "10" and nextPage to empty.
		/// </summary>
		IPromise<FriendShareListModel> GetSharedWith(string projectCodeID, string numberOfFriends = "10", string nextPage = "");
	}
}
