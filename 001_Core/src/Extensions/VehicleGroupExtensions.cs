/*
 * Turns a vehicle group chosen for rental into the RentalReservationRequest sent to the server.
 * The scope is fixed to "rental" and the timezone comes from the account manager. The chosen
 * extras and protection are packed into the rental options.
 */
using System.Collections.Generic;
using Core.Data.DTO;
using Core.Domain.Auth;

namespace Core.Extensions
{
    public static class VehicleGroupExtensions
    {
        public static RentalReservationRequest MapToReservationCost(
                                                   this VehicleGroupToReserve vehicleGroupToReserve, IAccountManager manager)
        {
            var extras = new List<ExtrasOfRentalToReserve>();
            if (vehicleGroupToReserve.Extras != null)
            {
                // Each extra must have an Id, because .Value on a null nullable throws
                // InvalidOperationException.
                vehicleGroupToReserve.Extras.ForEach(extra =>
                {
                    extras.Add(new ExtrasOfRentalToReserve()
                    {
                        Id = extra.Id.Value, Count = extra.Count
                    });
                });
            }

            // ProtectionId stays null when no protection is chosen or the protection has no Id.
            int? protectionId = null;
            if (vehicleGroupToReserve.Protection != null)
            {
                if (vehicleGroupToReserve.Protection.Id.HasValue)
                {
                    protectionId = vehicleGroupToReserve.Protection.Id.Value;
                }
            }

            var options = new OptionsOfRentalToReserve()
            {
                Extras = extras, PayNow = vehicleGroupToReserve.PayNow, ProtectionId = protectionId
            };

            var vehicleGroupToSend = new RentalReservationRequest
            {
                VehicleGroupId = vehicleGroupToReserve.Id,
                Scope = "rental",
                StartTime = vehicleGroupToReserve.PickupDateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.000Z", System.Globalization.CultureInfo.InvariantCulture),
                StopTime = vehicleGroupToReserve.ReturnDateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.000Z", System.Globalization.CultureInfo.InvariantCulture),
                Timezone = manager.GetTimezone(), Rental = options, StartStationId = vehicleGroupToReserve.StartStationId, StopStationId = vehicleGroupToReserve.StopStationId
            };

            return vehicleGroupToSend;
        }
    }
}
