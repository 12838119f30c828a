/*
 * Defines the Redux actions for ending a reservation: a request action with no payload, a success
 * action carrying the resulting report, a failure action carrying an Error, and an action carrying
 * a newly created ReservationId.
 */
using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Domain.Errors;
using Redux;

namespace Core.Domain.Reservation
{
    public class ReservationEndedRequested : IAction
    {
        public ReservationEndedRequested()
        {
        }
    }

    public class ReservationEndedRequestSucceeded : IAction
    {
        public ReservationEndedReport ReservationEndedReport { get; set; }

        public ReservationEndedRequestSucceeded(ReservationEndedReport reservationEndedReport)
        {
            ReservationEndedReport = reservationEndedReport;
        }
    }

    public class ReservationEndedRequestFailed : IAction
    {
        public Error Error { get; set; }

        public ReservationEndedRequestFailed(Error error)
        {
            Error = error;
        }
    }

    /// <summary>
    /// Has no access modifier, so it is internal and can only be used inside this assembly.
    /// </summary>
    class ReservationIdCreated : IAction
    {
        public ReservationId ReservationId { get; set; }

        public ReservationIdCreated(ReservationId reservationId)
        {
            ReservationId = reservationId;
        }
    }
}
