/*
 * UI state for denied location permission; ToString returns a fixed error key.
 */
using Core.Presentation.Base;

namespace Core.Presentation.UserLocation.States
{
    public class Denied : UiState
    {
        public override string ToString()
        {
            return "error_location_denied";
        }
    }
}
