/// <summary>
/// States of a gesture recognizer: possible, began, failed or ended, recognized while still
/// recognizing, and recognized.
/// </summary>
public enum TKGestureRecognizerState
{
	Possible,
	Began,
	FailedOrEnded,
	RecognizedAndStillRecognizing,
	Recognized
}
