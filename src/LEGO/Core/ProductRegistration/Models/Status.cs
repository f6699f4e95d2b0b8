/*
 * Outcome of a validation: accepted, or the code or number was invalid.
 */
namespace LEGO.Core.ProductRegistration.Models
{
	public enum Status
	{
		Ok,
		InvalidCodeOrNumber
	}
}
