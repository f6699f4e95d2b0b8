/*
 * Single-method contract for sending a REST request tagged with a GUID, URL, request type and
 * body.
 */
namespace LEGO.Base
{
	public interface IMainCommon
	{
		void SendRESTRequest(string guid, string url, string requestType, string postData);
	}
}
