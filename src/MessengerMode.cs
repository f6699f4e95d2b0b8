/// <summary>
/// Chooses whether a messenger dispatch requires a listener or may go ahead without one.
/// </summary>
public enum MessengerMode
{
	DONT_REQUIRE_LISTENER,
	REQUIRE_LISTENER,
}
