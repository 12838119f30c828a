/*
 * UiState pairing an ImmutableList of stations with a SelectedStation, both assigned once in the
 * constructor. The selected station need not appear in the list.
 */
using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.SearchVehicleGroups
{
  public class ShowStationsForReturn : UiState
  {
    public ImmutableList<Station> Stations { get; }
    public Station SelectedStation { get; }

    public ShowStationsForReturn(ImmutableList<Station> stations, Station selectedStation)
    {
      Stations = stations;
      SelectedStation = selectedStation;
    }
  }
}
