/*
 * UiState pairing a Reservation with a currency tuple made of the symbol text and a
 * SymbolAfterAmount flag. The constructor sets both values once.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.Reservations
{
  public class ReservationDetails : UiState
  {
    public Core.Data.DTO.Reservation Reservation { get; }
    public (string Symbol, bool SymbolAfterAmount) Currency { get; }

    public ReservationDetails(Core.Data.DTO.Reservation reservation, (string Symbol, bool SymbolAfterAmount) currency)
    {
      Reservation = reservation;
      Currency = currency;
    }
  }
}
