/*
 * UI state wrapping a Xamarin.Essentials Location, stored as given and never changed afterwards.
 */
using Core.Presentation.Base;
using Xamarin.Essentials;

namespace Core.Presentation.Map.States
{
    public class UserLocationUpdated : UiState
    {
        public UserLocationUpdated(Location location)
        {
            Location = location;
        }

        public Location Location { get;  }
    }
}
