/*
 * Defines the Redux actions for extending a reservation. Each of the three cost queries (plain,
 * big and small) has its own requested, failed and succeeded action, and so does the extension
 * request itself. Failed actions carry an Error. Succeeded actions carry either a ReservationCost
 * or a ReservationExtendReport. Two further payload-free actions, ResetReservationCost and
 * RemoveReservationExtendReport, exist alongside these request cycles.
 */
using Core.Data.DTO;
using Core.Domain.Errors;
using Redux;

namespace Core.Domain.Reservation.ExtendReservation
{
    public class ExtendReservationCostRequested : IAction
    {
    }
    
    public class ExtendReservationBigCostRequested : IAction
    {
    }
    
    public class ExtendReservationSmallCostRequested : IAction
    {
    }

    /// <summary>
    /// The failure actions expose Error with a public setter, so a handler can still replace it
    /// after construction.
    /// </summary>
    public class ExtendReservationCostRequestFailed : IAction
    {
        public Error Error { get; set; }
        public ExtendReservationCostRequestFailed(Error error) => Error = error;
    }
    public class ExtendReservationBigCostRequestFailed : IAction
    {
        public Error Error { get; set; }
        public ExtendReservationBigCostRequestFailed(Error error) => Error = error;
    }
    public class ExtendReservationSmallCostRequestFailed : IAction
    {
        public Error Error { get; set; }
        public ExtendReservationSmallCostRequestFailed(Error error) => Error = error;
    }
    
    public class ExtendReservationCostRequestSucceeded : IAction
    {
        /// <summary>
        /// Get-only, unlike Error on the failure actions: the cost is fixed when the action is
        /// built and stays fixed for its lifetime.
        /// </summary>
        public ReservationCost ReservationCost { get; }
        
        public ExtendReservationCostRequestSucceeded(ReservationCost reservationCost) => ReservationCost = reservationCost;
    }
    
    public class ExtendReservationBigCostRequestSucceeded : IAction
    {
        public ReservationCost ReservationCost { get; }
        
        public ExtendReservationBigCostRequestSucceeded(ReservationCost reservationCost) => ReservationCost = reservationCost;
    }
    
    public class ExtendReservationSmallCostRequestSucceeded : IAction
    {
        public ReservationCost ReservationCost { get; }
        
        public ExtendReservationSmallCostRequestSucceeded(ReservationCost reservationCost) => ReservationCost = reservationCost;
    }
    
    /// <summary>
    /// Has no payload; only its type identifies it.
    /// </summary>
    public class ResetReservationCost : IAction
    {
        public ResetReservationCost() { }
    }
    
    public class ExtendReservationRequested : IAction
    {
    }

    public class ExtendReservationRequestFailed : IAction
    {
        public Error Error { get; set; }
        public ExtendReservationRequestFailed(Error error) => Error = error;
    }

    public class ExtendReservationRequestSucceeded : IAction
    {
        
        /// <summary>
        /// Set once by the constructor and read-only afterwards, like the cost results above.
        /// </summary>
        public ReservationExtendReport ReservationExtendReport { get; }
        public ExtendReservationRequestSucceeded(ReservationExtendReport reservationExtendReport) => ReservationExtendReport = reservationExtendReport;
    }

    public class RemoveReservationExtendReport : IAction
    {
        public RemoveReservationExtendReport() {}
    }
}
