/*
 * UI state holding an immutable list of Station DTOs, stored exactly as passed, so a null list is
 * not replaced.
 */
using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class StationsShareReceived : UiState
    {
        public StationsShareReceived(ImmutableList<Station> stations)
        {
            Stations = stations;
        }

        public ImmutableList<Station> Stations { get; }
    }
}
