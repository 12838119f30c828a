/*
 * Carries the LocationError from a failed location update; the reducer stores it in state.
 */
using Redux;
using Core.Domain.Errors;

namespace Core.Domain.Location
{
    public class UserLocationUpdateFailed : IAction
    {
        public UserLocationUpdateFailed(LocationError error)
        {
            Error = error;
        }

        public LocationError Error { get; set; }
    }
}
