/*
 * Screen states for the rental reservation details view, each class being one thing to show. They
 * range from condition checks, cancellation, and extension cost and booking, through payment
 * progress and locking, to damages, info and directions. States without data act as markers told
 * apart by type. The others carry what the view needs, such as an error, a cost, a report, a
 * coordinate pair or a charge token. The extension cost states come in plain, big and small
 * groups, and each group has its own calculating, calculated and errored member.
 */
using System;
using Core.Data.DTO;
using Core.Data.DTO.Cards;
using Core.Domain.Errors;
using Core.Presentation.Base;
using Core.Presentation.LivePrice;

namespace Core.Presentation.RentalReservationDetails
{
    namespace UiStates
    {
        public class AnimateConditions : UiState
        {
            public Condition Condition { get; }
            
            public Error Error { get; }
            
            /// <summary>
            /// Error is optional and defaults to null, so a condition can be animated with no error
            /// attached.
            /// </summary>
            public AnimateConditions(Condition condition, Error error = null)
            {
                Condition = condition;
                Error = error;
            }
        }
        
        /// <summary>
        /// It has no explicit constructor, so the implicit public one makes it a data-less marker
        /// like the others.
        /// </summary>
        public class ConfirmCancelationState : UiState
        {
            
        }
        public class CancelationStateDiscarded : UiState
        {
            public CancelationStateDiscarded() { }
        }
        public class ExtendReservationUpdated : UiState
        {
            /// <summary>
            /// Builds a new PrepareReservationExtension with the stop date converted to local time
            /// and the same selected reservation, so the view never gets the argument's own stop
            /// date. Example: a stop date of 10:00 with Kind Utc or Unspecified becomes 12:00 on a
            /// device at UTC+2; one already of Kind Local is unchanged. A null argument throws
            /// here.
            /// </summary>
            public ExtendReservationUpdated(PrepareReservationExtension extendReservation, (string currency, bool currencyOnRight) currency)
            {
                ExtendReservation = new PrepareReservationExtension(extendReservation.NewStopDate.ToLocalTime(), extendReservation.SelectedReservation);
                Currency = currency;
            }

            public PrepareReservationExtension ExtendReservation { get; }
            /// <summary>
            /// The currency text and the currencyOnRight flag, passed through as given.
            /// </summary>
            public (string currency, bool currencyOnRight) Currency { get; }
        }
        
        public class ExtendReservationStarted : UiState
        {
            /// <summary>
            /// Holds the allowed extension count and the latest date alongside the current stop
            /// time. The constructor copies them without checking that the stop time comes before
            /// the maximum.
            /// </summary>
            public int MaxNumberOfAllowedExtension { get; }
            public DateTime MaxDateTime { get; }
            public DateTime StopDateTime { get; }
            public ExtendReservationStarted(int maxNumber, DateTime maxDateTime, DateTime stopDateTime)
            {
                MaxNumberOfAllowedExtension = maxNumber;
                MaxDateTime = maxDateTime;
                StopDateTime = stopDateTime;
            }

        }

        public class HideExtendReservationState : UiState
        {
            public HideExtendReservationState() { }
        }

        public class HideExtendStep1ReservationState : UiState
        {
            public HideExtendStep1ReservationState() { }
        }

        public class OpenDirections : UiState
        {
            /// <summary>
            /// Stored as given, with no range check: lat becomes Latitude and lon becomes
            /// Longitude.
            /// </summary>
            public double Latitude { get; }
            public double Longitude { get; }

            public OpenDirections(double lat, double lon)
            {
                Latitude = lat;
                Longitude = lon;
            }
        }

        public class VivaChargeTokenState : UiState
        {
            public VivaChargeToken VivaChargeToken { get; }

            public VivaChargeTokenState(VivaChargeToken vivaChargeToken)
            {
                VivaChargeToken = vivaChargeToken;
            }
        }
        
        /// <summary>
        /// VivaIsPaying, VivaPaidState and VivaFinishedPaying carry nothing, so payment progress is
        /// told apart by type only. PaymentExpressPaying and PaymentExpressPaid follow the same
        /// pattern.
        /// </summary>
        public class VivaPaidState : UiState
        {
            public VivaPaidState() { }
        }
        
        public class VivaIsPaying : UiState
        {
            public VivaIsPaying() { }
        }
        
        public class VivaFinishedPaying : UiState
        {
            public VivaFinishedPaying() { }
        }

        public class PaymentExpressPaying : UiState
        {
            public PaymentExpressPaying() { }
        }
        
        public class PaymentExpressPaid : UiState
        {
            public PaymentExpressPaid() { }
        }

        public class PrepareConditionsDialog : UiState
        {
            /// <summary>
            /// The count is stored unchecked, so zero or a negative value reaches the view as
            /// given.
            /// </summary>
            public int NumberOfPreconditionsToMeet { get; }
            
            public PrepareConditionsDialog(int numberOfPreconditionsToMeet)
            {
                NumberOfPreconditionsToMeet = numberOfPreconditionsToMeet;
            }
        }
        
        public class DisableRentalLocking : UiState
        {
            public DisableRentalLocking() { }
        }
        
        public class EnableRentalLocking : UiState
        {
            public EnableRentalLocking() { }
        }
        
        public class RentalLockState : UiState
        {
            public RentalLockState() { }
        }

        public class RentalReservationEnded : UiState
        {
            public RentalReservationEnded() { }
        }

        public class ReservationEndedReportReceived : UiState
        {
            /// <summary>
            /// Holds the ended reservation's report exactly as it was passed in.
            /// </summary>
            public ReservationEndedReport ReservationEndedReport { get; }

            public ReservationEndedReportReceived(ReservationEndedReport reservationEndedReport)
            {
                ReservationEndedReport = reservationEndedReport;
            }
        }

        /// <summary>
        /// The plain, big and small cost results all use the ReservationCost type, and only the
        /// wrapping class shows which request they answer.
        /// </summary>
        public class ReservationExtendCostCalculated : UiState
        {
            public ReservationCost ReservationCost { get; }

            public ReservationExtendCostCalculated(ReservationCost reservationCost)
            {
                ReservationCost = reservationCost;
            }
        }
        
        public class ReservationExtendBigCostCalculated : UiState
        {
            public ReservationCost ReservationCost { get; }

            public ReservationExtendBigCostCalculated(ReservationCost reservationCost)
            {
                ReservationCost = reservationCost;
            }
        }
        
        public class ReservationExtendSmallCostCalculated : UiState
        {
            public ReservationCost ReservationCost { get; }

            public ReservationExtendSmallCostCalculated(ReservationCost reservationCost)
            {
                ReservationCost = reservationCost;
            }
        }

        public class ReservationExtendCostCalculating : UiState
        {
            public ReservationExtendCostCalculating() { }
        }                
        
        public class ReservationExtendBigCostCalculating : UiState
        {
            public ReservationExtendBigCostCalculating() { }
        }
        
        public class ReservationExtendSmallCostCalculating : UiState
        {
            public ReservationExtendSmallCostCalculating() { }
        }

        /// <summary>
        /// Each of the three errored states wraps its own Error, matching its calculating and
        /// calculated siblings.
        /// </summary>
        public class ReservationExtendCostCalculationErrored : UiState
        {
            public Error Error { get; }
            
            public ReservationExtendCostCalculationErrored(Error error)
            {
                Error = error;
            }
        }
        
        public class ReservationExtendBigCostCalculationErrored : UiState
        {
            public Error Error { get; }
            
            public ReservationExtendBigCostCalculationErrored(Error error)
            {
                Error = error;
            }
        }
        
        public class ReservationExtendSmallCostCalculationErrored : UiState
        {
            public Error Error { get; }
            
            public ReservationExtendSmallCostCalculationErrored(Error error)
            {
                Error = error;
            }
        }

        /// <summary>
        /// ReservationExtended, ReservationExtendedAsking and ReservationExtendedErrored cover the
        /// extension booking itself, separate from its cost. Only the errored one carries data.
        /// </summary>
        public class ReservationExtended : UiState
        {
            public ReservationExtended() { }
        }

        public class ReservationExtendedAsking : UiState
        {
            public ReservationExtendedAsking() { }
        }

        public class ReservationExtendedErrored : UiState
        {
            public Error Error { get; }
            
            public ReservationExtendedErrored(Error error)
            {
                Error = error;
            }
        }

        public class ShowDamages : UiState
        {
            public bool IsMandatory { get; }
            
            /// <summary>
            /// Stores the mandatory flag as given; acting on it is left to the view.
            /// </summary>
            public ShowDamages(bool isMandatory)
            {
                IsMandatory = isMandatory;
            }
        }

        public class ShowExtendReservationState : UiState
        {
            public ShowExtendReservationState() { }
        }

        public class ShowExtendStep1ReservationState : UiState
        {
            public ShowExtendStep1ReservationState() { }
        }
        

        public class ShowInfo : UiState
        {
            public string InfoUrl { get; }
            /// <summary>
            /// InfoUrl is stored without validation, so a null or empty value reaches the view.
            /// </summary>
            public ShowInfo(string infoUrl)
            {
                InfoUrl = infoUrl;
            }
        }

        public class ShowNewEndDate : UiState
        {
            public DateTime NewDateTime { get; }

            /// <summary>
            /// NewDateTime is kept as given, with no local-time conversion, unlike
            /// ExtendReservationUpdated.
            /// </summary>
            public ShowNewEndDate(DateTime dateTime)
            {
                NewDateTime = dateTime;
            }
        }

        public class ShowSelectDateViewState : UiState
        {
            public ShowSelectDateViewState() { }
        }

        /// <summary>
        /// UnlockLoading and UnlockSucceeded mark unlock progress and carry no data.
        /// </summary>
        public class UnlockLoading : UiState
        {
            public UnlockLoading() { }
        }

        public class UnlockSucceeded : UiState
        {
            public UnlockSucceeded() { }
        }
    }
}
