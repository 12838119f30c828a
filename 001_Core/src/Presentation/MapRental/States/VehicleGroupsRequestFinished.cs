/*
 * Empty UiState that LoadingInteractor emits for a false vehicle-groups Loading flag.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States
{
  public class VehicleGroupsRequestFinished: UiState
  {

  }
}
