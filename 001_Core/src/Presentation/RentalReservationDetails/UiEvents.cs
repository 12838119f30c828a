/*
 * Events raised from the rental reservation details screen, one class per user action. They cover
 * cancel confirmation, damages, info, directions, ending, locking and unlocking the rental,
 * verifying, and the multi-step extension flow. Nearly all are data-less markers that are told
 * apart by type alone. Only NewReturnDateSelected and RentalReservationExtendAsked carry data, and
 * in both it is the chosen date.
 */
using System;
using Core.Presentation.Base;

namespace Core.Presentation.RentalReservationDetails
{
    namespace UiEvents
    {
        public class ConfirmCancelationDiscardedClicked : UiEvent
        {
            public ConfirmCancelationDiscardedClicked() { }
        }

        public class DamagesClicked : UiEvent
        {
            public DamagesClicked() { }
        }

        public class InfoClicked : UiEvent
        {
            public InfoClicked() { }
        }

        public class NewReturnDateClicked : UiEvent
        {
            public NewReturnDateClicked() { }
        }
        
        /// <summary>
        /// Carries the picked return date, whereas NewReturnDateClicked carries nothing.
        /// </summary>
        public class NewReturnDateSelected : UiEvent
        {
            public DateTime NewDate { get; }

            public NewReturnDateSelected(DateTime newDate)
            {
                NewDate = newDate;
            }
        }

        public class RentalReservationCancelClicked : UiEvent
        {
            public RentalReservationCancelClicked() { }
        }

        public class RentalReservationCloseClicked : UiEvent
        {
            public RentalReservationCloseClicked() { }
        }

        public class RentalReservationDirectionsClicked : UiEvent
        {
            public RentalReservationDirectionsClicked() { }
        }

        public class RentalReservationEndClicked : UiEvent
        {
            public RentalReservationEndClicked() { }
        }
        
        /// <summary>
        /// This is a separate type from RentalReservationEndClicked, so ending an expired
        /// reservation can be handled apart by type alone.
        /// </summary>
        public class ExpiredRentalReservationEndClicked : UiEvent
        {
            public ExpiredRentalReservationEndClicked() { }
        }          

        public class RentalReservationEndedClicked : UiEvent
        {
            public RentalReservationEndedClicked() { }
        }

        /// <summary>
        /// The only extension request that carries a date. The big and small variants carry none,
        /// so their extent is not set by the event.
        /// </summary>
        public class RentalReservationExtendAsked : UiEvent
        {
            public DateTime NewDate { get; }

            public RentalReservationExtendAsked(DateTime newDate)
            {
                NewDate = newDate;
            }
        }
        
        public class RentalReservationBigExtendAsked : UiEvent
        {
            public RentalReservationBigExtendAsked() { }
        }
        
        public class RentalReservationSmallExtendAsked : UiEvent
        {
            public RentalReservationSmallExtendAsked() { }
        }

        public class RentalReservationExtendClicked : UiEvent
        {
            public RentalReservationExtendClicked() { }
        }
        
        public class RentalReservationExtendCloseClicked : UiEvent
        {
            public RentalReservationExtendCloseClicked() { }
        }
        
        /// <summary>
        /// Closing step one of the extension has its own type, separate from
        /// RentalReservationExtendCloseClicked.
        /// </summary>
        public class RentalReservationExtendStep1CloseClicked : UiEvent
        {
            public RentalReservationExtendStep1CloseClicked() { }
        }

        public class RentalReservationUnlockClicked : UiEvent
        {
            public RentalReservationUnlockClicked() { }
        }
        
        public class RentalReservationLockClicked : UiEvent
        {
            public RentalReservationLockClicked() { }
        }

        public class RentalReservationShowVerifyClicked : UiEvent
        {
            public RentalReservationShowVerifyClicked() { }
        }
      
        public class ReservationExtendReportClicked : UiEvent
        {
            public ReservationExtendReportClicked() { }
        }

        /// <summary>
        /// Carries no date; dates travel only in NewReturnDateSelected and
        /// RentalReservationExtendAsked.
        /// </summary>
        public class SetCustomDateInExtendClicked : UiEvent
        {
            public SetCustomDateInExtendClicked() { }
        }
    }
}
