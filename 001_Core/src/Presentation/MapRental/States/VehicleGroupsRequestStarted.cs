/*
 * Empty UiState that LoadingInteractor emits for a true vehicle-groups Loading flag.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States
{
  public class VehicleGroupsRequestStarted: UiState
  {

  }
}
