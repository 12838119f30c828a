using System;
using Core.Data.DTO.Accounts;
using Core.Extensions;

namespace Core.Data.DTO.Cards
{
    /// <summary>
    /// A card typed in by the member for Viva native checkout; it is never sent as it is, only
    /// turned into a charge token.
    /// </summary>
    public class VivaNativeCard : IPaymentMethod
    {
        private bool _active;

        public string Name { get; set; }
        /// <summary>
        /// Digits only.
        /// </summary>
        public string Number { get; set; }
        public string CVV { get; set; }
        public DateTime ExpirationDate { get; set; }

        public int? GetId() => null;
        public bool? IsActive() => _active;
        public string GetTypeCard() => string.IsNullOrEmpty(Number) ? null : Number.GetCardType();
        public string GetNumber() => Number == null || Number.Length < 4 ? Number : Number.Substring(Number.Length - 4);
        public string GetValidate() => ExpirationDate.ToString("MM/yyyy");
        public void SetActive(bool active) => _active = active;
        public CardProviders GetProvider() => CardProviders.VivaNative;
    }
}
