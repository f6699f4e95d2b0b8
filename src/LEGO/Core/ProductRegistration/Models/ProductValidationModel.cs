namespace LEGO.Core.ProductRegistration.Models
{
	/// <summary>
	/// Outcome of validating or redeeming a code or product number.
	/// </summary>
	public class ProductValidationModel
	{
	}
}
