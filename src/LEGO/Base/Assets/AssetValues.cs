/*
 * Enums naming response body formats and web operation verbs for asset requests.
 */
namespace LEGO.Base.Assets
{
	public enum ResponseRequestType
	{
		NONE,
		XML,
		JSON
	}
	
	public enum WebOperationType
	{
		GET,
		POST,
		DELETE
	}
}
