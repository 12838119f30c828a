/*
 * Data-less UI state marking that location permissions are being checked.
 */
using Core.Presentation.Base;

namespace Core.Presentation.UserLocation.States
{
    public class CheckingLocationPermissions : UiState
    {
        public CheckingLocationPermissions()
        {
        }
    }
}
