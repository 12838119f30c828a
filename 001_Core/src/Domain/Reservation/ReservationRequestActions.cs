/*
 * Defines the Redux actions for booking, expiring, cancelling and paying for reservations. Most
 * operations have a requested, failed and succeeded action, with an Error on failure and a report
 * or reservation on success. Viva payment and cancellation can also end in a redirect action that
 * carries a VivaChargeToken. The cancellation request, failure and success actions are internal,
 * so only code in the same assembly can create them.
 */
using Core.Data.DTO;
using Core.Data.DTO.Cards;
using Core.Domain.Errors;
using Redux;

namespace Core.Domain.Reservation
{
    public class ResetReservationLoading : IAction
    {
        public ResetReservationLoading()
        {
            
        }
    }
    

    /// <summary>
    /// Carries the ExpiringSteps value for how close the reservation is to expiring.
    /// </summary>
    public class UpdateExpiringMinutes : IAction
    {
        public ExpiringSteps ExpiresIn { get; }
        public UpdateExpiringMinutes(ExpiringSteps expiresIn) => ExpiresIn = expiresIn;
    }
    
    /// <summary>
    /// These three expiry actions have no payload, so only their types tell them apart.
    /// </summary>
    public class ReservationExpired : IAction {}
    
    public class ExpiredReservationEnded : IAction {}
    
    public class ExpiredReservationReset : IAction {}

    public class VehicleGroupReservationRequested : IAction {}

    public class VehicleGroupReservationRequestFailed : IAction
    {
        public Error Error { get; set; }
        public VehicleGroupReservationRequestFailed(Error error) => Error = error;
    }

    public class VehicleGroupReservationRequestSucceeded : IAction
    {
        /// <summary>
        /// Fully qualified because, inside the Core.Domain.Reservation namespace, the bare name
        /// Reservation resolves to the namespace and not to the DTO type.
        /// </summary>
        public Data.DTO.Reservation ReservationReport { get; set; }
        public VehicleGroupReservationRequestSucceeded(Data.DTO.Reservation report) => ReservationReport = report;
    }

    /// <summary>
    /// Carries the VivaChargeToken needed when a cancellation must continue through a redirect.
    /// </summary>
    public class VehicleReservationCancellationNeedRedirect : IAction
    {
        public VivaChargeToken VivaChargeToken {get;}
        
        public VehicleReservationCancellationNeedRedirect(VivaChargeToken vivaChargeToken) => VivaChargeToken = vivaChargeToken;
    }

    /// <summary>
    /// Internal: code outside this assembly cannot construct or dispatch this action.
    /// </summary>
    internal class VehicleReservationCancellationRequested : IAction
    {
        /// <summary>
        /// The reservation id is kept as a string here, not as a number or a ReservationId.
        /// </summary>
        public string ReservationId { get; set; }
        public VehicleReservationCancellationRequested(string reservationId) => ReservationId = reservationId;
    }

    internal class VehicleReservationCancellationRequestFailed : IAction
    {
        public Error Error { get; set; }
        public VehicleReservationCancellationRequestFailed(Error error) => Error = error;
    }

    internal class VehicleReservationCancellationRequestSucceeded : IAction
    {
    }
    
    /// <summary>
    /// Internal and payload-free, like the vehicle cancellation success action above it.
    /// </summary>
    internal class RentalReservationCancellationRequestSucceeded : IAction { }

    public class VehicleReservationRequested : IAction
    {
        /// <summary>
        /// Holds the ReservationRequest passed to the constructor; the public setter lets it be
        /// replaced afterwards.
        /// </summary>
        public ReservationRequest ReservationRequest { get; set; }

        public VehicleReservationRequested(ReservationRequest details) =>
            ReservationRequest = details;
    }

    public class VehicleReservationRequestFailed : IAction
    {
        public Error Error { get; set; }

        public VehicleReservationRequestFailed(Error error) => Error = error;
    }

    public class VehicleReservationRequestSucceeded : IAction
    {
        public ReservationReport ReservationReport { get; set; }

        public VehicleReservationRequestSucceeded(ReservationReport report) =>
            ReservationReport = report;
    }

    /// <summary>
    /// Failure after a redirect has its own action, separate from VivaPayFailed, so the two cases
    /// can be handled differently.
    /// </summary>
    public class VivaPayAfterRedirectFailed : IAction
    {
        public Error Error { get; set; }

        public VivaPayAfterRedirectFailed(Error error) => Error = error;
    }

    public class VivaPayAfterRedirectRequested : IAction
    {
    }

    public class VivaPayAfterRedirectSucceeded : IAction
    {
    }
    
    public class VivaPayFailed : IAction
    {
        public Error Error { get; set; }

        public VivaPayFailed(Error error) => Error = error;
    }
    
    /// <summary>
    /// Raised when a Viva payment cannot finish directly; the token carries what the redirect
    /// needs.
    /// </summary>
    public class VivaPayNeedsRedirect : IAction
    {
        public VivaChargeToken VivaChargeToken {get;}
        
        public VivaPayNeedsRedirect(VivaChargeToken vivaChargeToken) => VivaChargeToken = vivaChargeToken;
    }

    public class VivaPayRequested : IAction
    {
    }

    public class VivaPaySucceeded : IAction
    {
    }
}
