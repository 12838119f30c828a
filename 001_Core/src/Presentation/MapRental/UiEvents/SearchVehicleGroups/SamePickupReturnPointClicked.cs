/*
 * UiEvent with no members; only its type carries meaning.
 */
using Core.Domain.App;
using Core.Domain.Search;
using Core.Presentation.Base;
using Redux;

namespace Core.Presentation.MapRental.UiEvents.SearchVehicleGroups
{
  public class SamePickupReturnPointClicked: UiEvent
  {

  }
}
