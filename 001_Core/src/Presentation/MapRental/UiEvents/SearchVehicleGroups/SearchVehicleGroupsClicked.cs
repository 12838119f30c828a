/*
 * Data-free UiEvent in the search vehicle groups namespace.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents.SearchVehicleGroups
{
  public class SearchVehicleGroupsClicked: UiEvent
  {
  }
}
