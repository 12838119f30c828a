/*
 * UiEvent that captures, at construction, the first rental station in the store state whose Id
 * matches the argument.
 */
using System.Linq;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.SearchVehicleGroups
{
  public class ReturnStationClicked : UiEvent
  {
    public Station Station { get; }

    public ReturnStationClicked(int stationId)
    {
      // A missing state, search state, station list or match falls back to a new Station, so
      // Station is never null.
      Station = ZALNODORApp.Store.GetState()
                         ?.SearchState
                         ?.StationsRental
                         ?.Result
                         ?.FirstOrDefault(station => station.Id == stationId)
                  ?? new Station();
    }
  }
}
