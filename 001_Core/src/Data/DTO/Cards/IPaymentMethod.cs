/*
 * Gives one view of a stored payment method from any provider, with id and active state both
 * nullable.
 */
using Core.Data.DTO.Accounts;

namespace Core.Data.DTO.Cards
{
    public interface IPaymentMethod
    {
        int? GetId();
        bool? IsActive();
        string GetTypeCard();
        string GetNumber();
        string GetValidate();
        void SetActive(bool active);
        CardProviders GetProvider();
    }
}
