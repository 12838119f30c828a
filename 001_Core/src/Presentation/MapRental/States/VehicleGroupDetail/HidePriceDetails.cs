/*
 * Empty UiState; only its type identifies it among other states.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.VehicleGroupDetail
{
  public class HidePriceDetails: UiState
  {
  }
}
