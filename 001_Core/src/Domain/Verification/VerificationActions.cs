/*
 * Internal Redux actions for PIN verification. The request carries the reservation id and the
 * entered PIN, the failure carries an Error, and the success action has no data.
 */
using Core.Domain.Errors;
using Redux;

namespace Core.Domain.Verification
{
    internal class VerificationRequested:IAction
    {
        public string ReservationId { get; set; }
        public string Pin { get; set; }

        public VerificationRequested(string reservationId, string pin)
        {

            ReservationId = reservationId;
            Pin = pin;
        }

    }
    internal class VerificationRequestFailed : IAction
    {
        public Error Error { get; set; }

        public VerificationRequestFailed(Error error) 
        {
            Error = error;
        }
    }
    internal class VerificationRequestSucceeded : IAction
    {
        public VerificationRequestSucceeded() 
        {
      
        }
    }

}
