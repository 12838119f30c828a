/*
 * Actions for the life of a telemetry request: a payload-free start, a failure carrying an Error,
 * and a success carrying a reservation report and rental reservations.
 */
using Core.Data.DTO;
using Core.Domain.Errors;
using Redux;
using System.Collections.Generic;

namespace Core.Domain.Telemetry
{
    public class TelemetryRequested : IAction
    {
        public TelemetryRequested()
        {
        }
    }
    public class TelemetryRequestFailed : IAction
    {
        public TelemetryRequestFailed(Error error)
        {
            Error = error;
        }
        public Error Error { get; set; }
    }

    public class TelemetryRequestSucceeded : IAction
    {
        /// <summary>
        /// The list is stored by reference, so later changes to the caller's List show through this
        /// action.
        /// </summary>
        public TelemetryRequestSucceeded(ReservationReport reservationReport, List<Core.Data.DTO.Reservation> reservations)
        {
            ReservationReport = reservationReport;
            RentalReservations = reservations;
        }

        public ReservationReport ReservationReport { get; set; }
        public List<Core.Data.DTO.Reservation> RentalReservations { get; set; }
    }
}
