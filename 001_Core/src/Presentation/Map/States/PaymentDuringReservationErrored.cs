/*
 * ErrorState subtype that only hands its Error to the base, so the context is told apart by type.
 */
using Core.Domain.Errors;

namespace Core.Presentation.Map.States
{
    public class PaymentDuringReservationErrored : ErrorState
    {
        public PaymentDuringReservationErrored(Error error) : base(error)
        {
        }
    }
}
