/*
 * UiState holding the Reservation given to its constructor. The get-only property cannot be
 * reassigned afterwards.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States
{
  public class ReservationJustMadeActive: UiState
  {
    public Core.Data.DTO.Reservation Reservation { get; }

    public ReservationJustMadeActive(Core.Data.DTO.Reservation reservation)
    {
      Reservation = reservation;
    }
  }
}
