/*
 * UiState holding only a ReservationCost, assigned in the constructor and read-only afterwards.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.VehicleGroupDetail
{
  public class ShowRentalCost: UiState
  {
    public ReservationCost ReservationCost { get; }

    public ShowRentalCost(ReservationCost reservationCost)
    {
      ReservationCost = reservationCost;
    }
  }
}
