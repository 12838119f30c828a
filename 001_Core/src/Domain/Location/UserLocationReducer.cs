using Redux;
using static Core.Presentation.UserLocation.Actions.Locating;
using Core.Domain.Errors;

namespace Core.Domain.Location
{
    public static class UserLocationReducer
    {
        /// <summary>
        /// Reduces the UserLocationState.
        /// </summary>
        /// <param name="previous">Previous state of the UserLocationState.</param>
        /// <param name="action">Action received.</param>
        /// <returns>A new updated UserLocationState.</returns>
        public static UserLocationState Reduce(UserLocationState previous, IAction action)
        {
            // Every case returns a new state instance built through With; the previous state is
            // never mutated.
            switch (action)
            {
                case CheckingPermissions _:
                    // CheckingPermissions is never reset by a location or error action, only by a
                    // permission result.
                    return previous.With(CheckingPermissions: true);
                case PermissionGranted _:
                    return previous.With(CheckingPermissions: false, Permission: Plugin.Permissions.Abstractions.PermissionStatus.Granted);
                case PermissionDenied _:
                    return previous.With(CheckingPermissions: false, Permission: Plugin.Permissions.Abstractions.PermissionStatus.Denied);
                case UserLocationUpdateReceived ulu:
                    return previous.With(Location: ulu.Location);
                case CameraLocationUpdateReceived clu:
                    return previous.With(CameraLocation: clu.Location);
                case UserLocationUpdateFailed fail:
                    // With always copies its Error argument, so any action not passing Error
                    // clears it; a failure survives only until the next handled action.
                    return previous.With(Error: fail.Error);
                case ResetError _:
                    return previous.With(Error: null);
                default:
                    return previous;
            }
        }
    }
    
    /// <summary>
    /// Snapshot of location and permission data held in the store.
    /// </summary>
    public class UserLocationState
    {
        public UserLocationState()
        {
            // Starts as Unknown, which PermissionsState filters out, so nothing is emitted before
            // a request is answered.
            Permission = Plugin.Permissions.Abstractions.PermissionStatus.Unknown;
        }

        UserLocationState(
            bool checkingPermissions,
            Plugin.Permissions.Abstractions.PermissionStatus permission,
            Xamarin.Essentials.Location location,
            Xamarin.Essentials.Location cameraLocation,
            Error error) 
        {
            CheckingPermissions = checkingPermissions;
            Permission = permission;
            UserLocation = location;
            CameraLocation = cameraLocation;
            Error = error;
        }
        
        /// <summary>
        /// Null means keep the current value for every argument except Error, which is taken as
        /// given. A location can therefore never be set back to null through With.
        /// </summary>
        public UserLocationState With(
            bool? CheckingPermissions = null,
            Plugin.Permissions.Abstractions.PermissionStatus? Permission = null,
            Xamarin.Essentials.Location Location = null,
            Xamarin.Essentials.Location CameraLocation = null,
            Error Error = null
        ) => new UserLocationState(
            CheckingPermissions ?? this.CheckingPermissions,
            Permission ?? this.Permission,
            Location ?? UserLocation,
            CameraLocation ?? this.CameraLocation,
            Error
        );

        /// <summary>
        /// Indicates whether the app is checking permissions. This is useful to avoid having two
        /// similar dialogs one from the app and the one from the system.
        /// </summary>
        public bool CheckingPermissions { get; set; }

        /// <summary>
        /// Last permission captured.
        /// </summary>
        public Plugin.Permissions.Abstractions.PermissionStatus Permission { get; set; }

        /// <summary>
        /// User's GPS location.
        /// </summary>
        public Xamarin.Essentials.Location UserLocation { get; set; }

        /// <summary>
        /// HERE Camera GPS location, from the map.
        /// </summary>
        public Xamarin.Essentials.Location CameraLocation { get; set; }

        /// <summary>
        /// Error. In this case, it's not necessary to use async application error as user
        /// location will we auto requested and another listener will take care of the update.
        /// </summary>
        public Error Error { get; set; }
    }
}
