/*
 * UiEvent carrying one integer Id, stored from the constructor and read-only.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents.Reservations
{
  public class RentalReservationClicked : UiEvent
  {
    public int Id { get; }

    public RentalReservationClicked(int id)
    {
      Id = id;
    }
  }
}
