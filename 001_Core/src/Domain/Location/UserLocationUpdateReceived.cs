/*
 * Defines two location actions: one for the user's GPS position and one for the map camera
 * position, each stored in its own field by the reducer. A null Location leaves the stored value
 * unchanged, because With falls back on the previous one.
 */
using Redux;

namespace Core.Domain.Location
{
    public class UserLocationUpdateReceived : IAction
    {
        public UserLocationUpdateReceived(Xamarin.Essentials.Location location)
        {
            Location = location;
        }

        public Xamarin.Essentials.Location Location { get; set; }
    }

    public class CameraLocationUpdateReceived : IAction
    {
        public CameraLocationUpdateReceived(Xamarin.Essentials.Location location)
        {
            Location = location;
        }

        public Xamarin.Essentials.Location Location { get; set; }
    }
}
