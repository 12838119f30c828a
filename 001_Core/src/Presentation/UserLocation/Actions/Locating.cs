/*
 * Redux actions for the location permission check; the protected constructor allows only the
 * nested Checking, Granted and Denied subclasses.
 */
using Redux;

namespace Core.Presentation.UserLocation.Actions
{
    public abstract class Locating : IAction
    {
        protected Locating()
        {
        }

        public class CheckingPermissions : Locating
        {
        }

        public class PermissionGranted : Locating
        {
        }

        public class PermissionDenied : Locating
        {
        }
    }
}
