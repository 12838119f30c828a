using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States
{
  /// <summary>
  /// State carrying a reservation that now has a new vehicle.
  /// </summary>
  public class NewVehicleAssigned : UiState
  {
    public Reservation Reservation { get; }

    public NewVehicleAssigned(Reservation reservation) {
      Reservation = reservation;
    }
  }
}
