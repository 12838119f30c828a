/*
 * A UiState with an empty constructor and no fields or properties.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States
{
  public class RentalReservationsState: UiState 
  {
    public RentalReservationsState()
    { }
  }
}
