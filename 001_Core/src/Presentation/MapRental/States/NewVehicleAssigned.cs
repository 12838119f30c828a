/*
 * UiState holding the Reservation handed to its constructor, exposed through a get-only property.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States
{
  public class NewVehicleAssigned : UiState
  {
    public Core.Data.DTO.Reservation Reservation { get; }

    public NewVehicleAssigned(Core.Data.DTO.Reservation reservation) {
      Reservation = reservation;
    }
  }
}
