/*
 * UI state holding an immutable list of Station DTOs, stored exactly as passed, so a null list
 * passes through unchanged.
 */
using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class StationsRentalReceived : UiState
    {
        public StationsRentalReceived(ImmutableList<Station> stations)
        {
            Stations = stations;
        }

        public ImmutableList<Station> Stations { get; }
    }
}
