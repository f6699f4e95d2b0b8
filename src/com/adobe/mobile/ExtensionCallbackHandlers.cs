/*
 * Callback signatures for audience and target responses, plus one that returns an ad identifier
 * string.
 */
namespace com.adobe.mobile
{
    //============== Base callback handles ====================
    public delegate void AdobeAudienceManagerCallback(string response);
    public delegate void AdobeTargetCallback(string content);
    public delegate string SubmitAdIdCallable();
}
