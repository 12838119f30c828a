/*
 * Declares the internal actions that VehicleTypesActionCreator dispatches around a vehicle-type
 * load: requested, failed with an Error, and succeeded with the loaded types. Being internal, they
 * can be created only inside this assembly.
 */
using Core.Data.DTO;
using Core.Domain.Async;
using Core.Domain.Errors;
using System.Collections.Immutable;
using Core.Extensions;
using Redux;

namespace Core.Domain.Search.VehicleTypes
{
    internal class VehicleTypesRequested : IAction { }

    internal class VehicleTypesRequestFailed : IAction
    {
        public VehicleTypesRequestFailed(Error error)
        {
            this.Error = error;
        }

        public Error Error { get; set; }
    }

    internal class VehicleTypesRequestSucceeded : IAction
    {
        public VehicleTypesRequestSucceeded(System.Collections.Generic.IEnumerable<VehicleType> types)
        {
            this.VehicleTypes = types;
        }

        public System.Collections.Generic.IEnumerable<VehicleType> VehicleTypes { get; set; }
    }
}
