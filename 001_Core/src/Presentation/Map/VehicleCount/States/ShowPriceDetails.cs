/*
 * UI state pairing a PricingModel with the currency used to show it, given as a symbol and a flag
 * that puts the symbol after the amount.
 */
using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Domain.Search;
using Core.Presentation.Base;

namespace Core.Presentation.Map.VehicleCount.States
{
    public class ShowPriceDetails : UiState
    {
        public PricingModel PricingModel { get; }
        public (string Symbol, bool SymbolAfterAmount) Currency { get; }

        public ShowPriceDetails(PricingModel pricingModel, (string Symbol, bool SymbolAfterAmount) currency)
        {
            PricingModel = pricingModel;
            Currency = currency;
        }
    }
}
