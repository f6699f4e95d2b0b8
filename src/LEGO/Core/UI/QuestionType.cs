/*
 * Arithmetic question kinds: multiplication or division.
 */
namespace LEGO.Core.UI
{
	public enum QuestionType
	{
		Multiplication,
		Division
	}
}
