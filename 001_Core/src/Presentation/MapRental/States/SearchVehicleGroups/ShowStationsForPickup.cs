/*
 * UiState carrying an immutable list of stations together with one selected Station, both set by
 * the constructor. Nothing here requires SelectedStation to be one of Stations.
 */
using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.SearchVehicleGroups
{
  public class ShowStationsForPickup : UiState
  {
    public ImmutableList<Station> Stations { get; }
    public Station SelectedStation {get;}

    public ShowStationsForPickup(ImmutableList<Station> stations, Station selectedStation)
    {
      Stations = stations;
      SelectedStation = selectedStation;
    }
  }
}
