/*
 * Validates a code or a product number and redeems a code, each resolving to product info;
 * redeeming also takes an appGUID string.
 */
using LEGO.Core.ProductRegistration.Models;
using RSG;

namespace LEGO.Core.ProductRegistration
{
    public interface IProductRegistrationChinaService
    {
        IPromise<ProductInfoModel> ValidateCode(string code);
        IPromise<ProductInfoModel> ValidateProductNumber(string productNumber);
        IPromise<ProductInfoModel> RedeemCode(string code, string appGUID);
    }
}
