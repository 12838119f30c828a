/*
 * Request lifecycle actions for equipment types, dispatched by EquipmentActionCreator: the
 * requested action carries nothing, the failed one carries the Error built by ErrorFactory, and
 * the succeeded one carries the equipment list, fetched or cached.
 */
using Core.Data.DTO;
using Core.Domain.Errors;
using Redux;
using System.Collections.Generic;

namespace Core.Domain.Search.EquipmentTypes
{
    internal class EquipmentTypeRequested : IAction
    {
        public EquipmentTypeRequested()
        {
        }
    }

    internal class EquipmentTypesRequestFailed : IAction
    {
        public EquipmentTypesRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }

    internal class EquipmentTypesRequestSucceeded : IAction
    {
        public EquipmentTypesRequestSucceeded(IEnumerable<Equipment> equipmentTypes)
        {
            EquipmentTypes = equipmentTypes;
        }

        public IEnumerable<Equipment> EquipmentTypes { get; set; }
    }
}
