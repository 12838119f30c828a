/*
 * Defines the Redux actions for rental reservations and their payment. One action carries a newly
 * made reservation, and four groups of requested, succeeded and failed actions cover the payment
 * options. The remaining actions carry either a reservation id or nothing at all. Each failed
 * action holds the Error describing what went wrong, while the requested and succeeded actions
 * carry no payload, so a reducer can tell them apart only by their type.
 */
using Core.Data.DTO;
using Core.Domain.Errors;
using Redux;

namespace Core.Domain.Reservation
{
    /// <summary>
    /// Carries the reservation DTO as given; the property is get-only, so the reference cannot be
    /// replaced once the action is built.
    /// </summary>
    public class NewRentalReservationMade : IAction
    {
        public NewRentalReservationMade(Data.DTO.Reservation reservation)
        {
            Reservation = reservation;
        }

        public Data.DTO.Reservation Reservation { get; }
    }
    //PaymentExpress
    public class PaymentExpressPayRequested : IAction
    {
        public PaymentExpressPayRequested()
        {
        }
    }

    public class PaymentExpressPaySucceeded : IAction
    {
        public PaymentExpressPaySucceeded()
        {
        }
    }

    public class PaymentExpressPayFailed : IAction
    {
        public PaymentExpressPayFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }

    //Paypal

    public class PaypalPayRequest : IAction
    {
        public PaypalPayRequest()
        {
        }
    }


    public class PaypalPaySucceeded : IAction
    {
        public PaypalPaySucceeded()
        {
        }
    }

    public class PaypalPayFailed : IAction
    {
        public PaypalPayFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }

    //PayPass
    public class PaypassPayRequested : IAction
    {
        public PaypassPayRequested()
        {
        }
    }

    public class PaypassPaySucceeded : IAction
    {
        public PaypassPaySucceeded()
        {
        }
    }

    public class PaypassPayFailed : IAction
    {
        public PaypassPayFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }


    //Cardlink

    public class CardlinkPayRequested : IAction
    {
        public CardlinkPayRequested()
        {
        }
    }

    public class CardlinkPaySucceeded : IAction
    {
        public CardlinkPaySucceeded()
        {
        }
    }

    public class CardlinkPayFailed : IAction
    {
        public CardlinkPayFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }

    //common

    public class RentalReservationSelected : IAction
    {
        /// <summary>
        /// Only the integer id is carried, so whoever handles this action must look the reservation
        /// up by that id.
        /// </summary>
        public RentalReservationSelected(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }

    /// <summary>
    /// Marker action with no constructor arguments or fields; it and the two actions below are told
    /// apart only by their type.
    /// </summary>
    public class NewRentalReservationMarked : IAction
    {
    }

    public class ClearPayments : IAction
    {
    }

    public class RemoveReservation : IAction
    {
    }
}
