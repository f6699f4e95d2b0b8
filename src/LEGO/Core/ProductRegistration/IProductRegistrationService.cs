/*
 * Validates a code or a product number and redeems a code, each asynchronously resolving to a
 * ProductValidationModel.
 */
using LEGO.Core.ProductRegistration.Models;
using RSG;

namespace LEGO.Core.ProductRegistration
{
    public interface IProductRegistrationService
    {
        IPromise<ProductValidationModel> ValidateCode(string code);
        IPromise<ProductValidationModel> ValidateProductNumber(string productNumber);
        IPromise<ProductValidationModel> RedeemCode(string code);
    }
}
