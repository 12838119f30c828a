/*
 * UiState recording one flag, HasTabs, set once from the constructor argument and read-only
 * afterwards.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.Reservations
{
  public class RentalReservationDeselected : UiState
  {
    public bool HasTabs { get; }

    public RentalReservationDeselected(bool hasTabs)
    {
      HasTabs = hasTabs;
    }
  }
}
