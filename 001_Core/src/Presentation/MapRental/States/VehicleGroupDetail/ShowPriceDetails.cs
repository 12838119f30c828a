/*
 * UiState bundling a ReservationCost, a currency tuple of symbol and symbol-after-amount flag, and
 * a Price. The constructor's price argument becomes PricePerDay, and all three properties are
 * get-only.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.VehicleGroupDetail
{
  public class ShowPriceDetails : UiState
  {
    public ReservationCost ReservationCost { get; }
    public (string Symbol, bool SymbolAfterAmount) Currency { get; }
    public Price PricePerDay { get; }

    public ShowPriceDetails(ReservationCost reservationCost, (string Symbol, bool SymbolAfterAmount) currency, Price price)
    {
      ReservationCost = reservationCost;
      Currency = currency;
      PricePerDay = price;
    }
  }
}
