/*
 * Request lifecycle actions for the vehicle-group search, built by VehicleGroupsActionCreator. All
 * three are public; the failed one holds the Error from ErrorFactory, and the succeeded one holds
 * the results, which are null when the API response was null.
 */
using Core.Data.DTO;
using Core.Domain.Errors;
using Redux;
using System.Collections.Generic;

namespace Core.Domain.Search.VehicleGroups
{
    public class VehicleGroupsRequested : IAction
    {
        public VehicleGroupsRequested()
        {
        }
    }

    public class VehicleGroupsRequestFailed : IAction
    {
        public VehicleGroupsRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }

    public class VehicleGroupsRequestSucceeded : IAction
    {
        public VehicleGroupsRequestSucceeded(IEnumerable<VehicleGroup> vehicleGroups)
        {
            VehicleGroups = vehicleGroups;
        }

        public IEnumerable<VehicleGroup> VehicleGroups { get; set; }
    }
}
