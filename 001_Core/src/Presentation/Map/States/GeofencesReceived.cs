/*
 * UI state holding an immutable list of Geofence DTOs, stored exactly as passed, so a caller can
 * hand in null.
 */
using Core.Presentation.Base;
using System.Collections.Immutable;
using Core.Data.DTO;


namespace Core.Presentation.Map.States
{
    public class GeofencesReceived : UiState
    {
        public GeofencesReceived(ImmutableList<Geofence> geofences)
        {
            Geofences = geofences;
        }

        public ImmutableList<Geofence> Geofences { get; }
    }
}
