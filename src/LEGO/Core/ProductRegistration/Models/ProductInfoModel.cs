namespace LEGO.Core.ProductRegistration.Models
{
	/// <summary>
	/// The product a code or product number names, for the China registration.
	/// </summary>
	public class ProductInfoModel
	{
	}
}
