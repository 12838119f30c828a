/*
 * Holds the reservation and payment state as an object that changes by being copied. The public
 * constructor builds the starting state. With builds a new instance in which each given argument
 * replaces a field and most omitted ones are carried over. The private constructor that With calls
 * also works out, from the rental reservation list, which vehicles are assigned and which one is
 * newly assigned. Payment, cancellation, cost and report results live in Async wrappers, and
 * several reservations start as placeholder objects with Id -1 instead of null.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Data.DTO;
using Core.Data.DTO.Cards;
using Core.Domain.Async;
using Core.Domain.Errors;

namespace Core.Domain.Reservation
{
    public class ReservationState
    {
        /// <summary>
        /// Builds the starting state without going through the private constructor, so no vehicle
        /// ids are derived here. ReservationRequest, ReservationReport, ReservationId,
        /// ReservationEndedReport and UnlockTimeUTC stay null.
        /// </summary>
        public ReservationState()
        {
            Loading = false;
            Error = null;
            DamageReportSent = new Async<bool?>();
            CardlinkPaid = new Async<bool?>();
            VivaPaid = new Async<bool?>();
            PaymentExpressPaid = new Async<bool?>();
            PaypalPaid = new Async<bool?>();
            PaypassPaid = new Async<bool?>();
            CancelReservation = new Async<bool?>();
            VivaPaidAfterRedirect = new Async<VivaChargeToken>();
            DamagesReportSent = false;
            RentalReservations = new Async<List<global::Core.Data.DTO.Reservation>>();
            // Placeholders with Id -1 stand for "no reservation", so code reading these objects
            // gets an object and not null.
            SelectedRentalReservation = new Data.DTO.Reservation { Id = -1 };
            NewReservationForPaying = new Data.DTO.Reservation { Id = -1 };
            Payment = new PaymentWithCard { Id = -1 };
            RentalReservationActive = new Data.DTO.Reservation { Id = -1 };
            PrepareExtendReservation = new PrepareReservationExtension();
            ReservationExtendReport = new Async<ReservationExtendReport>();
            ReservationCost = new Async<ReservationCost>();
            ReservationSmallCost = new Async<ReservationCost>();
            ReservationBigCost = new Async<ReservationCost>();
            ReservationExpiresIn = ExpiringSteps.NoNotice;
            EndingReservation = false;
            // Must be a non-null list: the private constructor reads its Count, and With passes it
            // on whenever it is not given.
            IdsOfAssigneVehs = new List<int?>();
            // -1 means no vehicle has been picked out as newly assigned yet.
            NewAssignedId = -1;
            LoadingTelemetry = false;
            ResetPin = new Async<bool?>();
        }

        /// <summary>
        /// Called only by With. idOfAssignedVeh must not be null, because its Count is read before
        /// anything else is checked.
        /// </summary>
        private ReservationState(bool loading,
            ReservationRequest reservationRequest,
            ReservationReport reservationReport,
            ReservationId reservationId,
            ReservationEndedReport reservationEndedReport,
            Async<bool?> damageReportSent,
            Async<bool?> cardlinkpaid,
            Async<bool?> vivaPaid,
            Async<VivaChargeToken> vivaPaidAfterRedirect,
            Async<bool?> paymentExpressPaid,
            Async<bool?> paypalPaid,
            Async<bool?> paypassPaid,
            Async<bool?> cancelReservation,
            bool reportSent,
            string unlockTimeUtc,
            Async<List<global::Core.Data.DTO.Reservation>> rentalReservations,
            Data.DTO.Reservation selectedRentalReservation,
            Data.DTO.Reservation newReservationForPaying,
            Data.DTO.Reservation rentalReservationActive,
            PaymentWithCard payment,
            PrepareReservationExtension extendReservation,
            Async<ReservationExtendReport> reservationExtendReport,
            Async<ReservationCost> reservationCost,
            Async<ReservationCost> reservationBigCost,
            Async<ReservationCost> reservationSmallCost,
            ExpiringSteps reservationExpiresIn,
            bool endingReservation,
            List<int?> idOfAssignedVeh,
            int newAsignedId,
            bool loadingTelemetry,
            Async<bool?> resetPin,
            Error error)
        {
            Loading = loading;
            ReservationRequest = reservationRequest;
            ReservationReport = reservationReport;
            ReservationId = reservationId;
            ReservationEndedReport = reservationEndedReport;
            // Assigned first so that the derivation below can either override it or leave the
            // passed value in place.
            NewAssignedId = newAsignedId;
            IdsOfAssigneVehs = idOfAssignedVeh;
            DamageReportSent = damageReportSent;
            CardlinkPaid = cardlinkpaid;
            VivaPaid = vivaPaid;
            VivaPaidAfterRedirect = vivaPaidAfterRedirect;
            PaymentExpressPaid = paymentExpressPaid;
            PaypalPaid = paypalPaid;
            PaypassPaid = paypassPaid;
            CancelReservation = cancelReservation;
            DamagesReportSent = reportSent;
            // First case: no ids are known yet, so every non-null vehicle id in the rental
            // reservations becomes the list, and the first becomes NewAssignedId. Example: vehicle
            // ids [null, 7, 9] give the list [7, 9] and NewAssignedId 7.
            if (IdsOfAssigneVehs.Count == 0 && rentalReservations != null && rentalReservations.Result != null)
            {
                IdsOfAssigneVehs = rentalReservations.Result.Select(x => x.VehicleId).Where(x => x != null).ToList();
                if (IdsOfAssigneVehs != null && IdsOfAssigneVehs.Count > 0)
                    NewAssignedId = IdsOfAssigneVehs.FirstOrDefault().Value;
            }
            else if (rentalReservations != null && rentalReservations.Result != null)
            {
                // Second case: ids are already known, so the first id not in the old list counts
                // as newly assigned. Example: the old list [7, 9] and new ids [7, 9, 12] give
                // NewAssignedId 12 and the list [7, 9, 12]. New ids [7] give no new id, so
                // NewAssignedId keeps the passed value and the list becomes [7].
                var ids = rentalReservations.Result.Select(id => id.VehicleId).Where(x => x != null).ToList();
                var idd = ids.FirstOrDefault(id => id != null && !IdsOfAssigneVehs.Any(x => x == id));
                // idd is null when no new id turns up, and then the value set above is kept.
                NewAssignedId = (idd == null) ? NewAssignedId : idd.Value;
                IdsOfAssigneVehs = ids;
            }
            RentalReservations = rentalReservations;
            UnlockTimeUTC = unlockTimeUtc;
            SelectedRentalReservation = selectedRentalReservation;
            NewReservationForPaying = newReservationForPaying;
            RentalReservationActive = rentalReservationActive;
            Payment = payment;
            PrepareExtendReservation = extendReservation;
            ReservationExtendReport = reservationExtendReport;
            ReservationCost = reservationCost;
            ReservationBigCost = reservationBigCost;
            ReservationSmallCost = reservationSmallCost;
            ReservationExpiresIn = reservationExpiresIn;
            EndingReservation = endingReservation;
            LoadingTelemetry = loadingTelemetry;
            ResetPin = resetPin;
            Error = error;
        }

        /// <summary>
        /// Returns a copy in which each non-null argument replaces its field. A null argument means
        /// "keep", so With cannot set a field back to null. ReservationEndedReport and Error are
        /// the exceptions: they are taken as passed, so a call such as With(Loading: true) clears
        /// both. The parameters share the property names, which is why this. is needed to read the
        /// current values. The lowercase damagesReportSent is why DamagesReportSent needs no this.
        /// Because RentalReservations is always carried over, every With call reruns the vehicle-id
        /// derivation in the private constructor.
        /// </summary>
        public ReservationState With(
            bool? Loading = null,
            ReservationRequest ReservationRequest = null,
            ReservationReport ReservationReport = null,
            ReservationId ReservationId = null,
            ReservationEndedReport ReservationEndedReport = null,
            Async<bool?> DamageReportSent = null,
            Async<bool?> CardlinkPaid = null,
            Async<bool?> VivaPaid = null,
            Async<bool?> PaymentExpressPaid = null,
            Async<bool?> PaypalPaid = null,
            Async<VivaChargeToken> VivaPaidAfterRedirect = null,
            Async<bool?> PaypassPaid = null,
            Async<bool?> CancelReservation = null,
            bool? damagesReportSent = null,
            string UnlockTimeUTC = null,
            Async<List<global::Core.Data.DTO.Reservation>> RentalReservations = null,
            Data.DTO.Reservation SelectedRentalReservation = null,
            Data.DTO.Reservation NewReservationForPaying = null,
            Data.DTO.Reservation RentalReservationActive = null,
            PaymentWithCard Payment = null,
            PrepareReservationExtension PrepareExtendReservation = null,
            Async<ReservationExtendReport> ReservationExtendReport = null,
            Async<ReservationCost> ReservationCost = null,
            Async<ReservationCost> ReservationBigCost = null,
            Async<ReservationCost> ReservationSmallCost = null,
            ExpiringSteps? ReservationExpiresIn = null,
            bool? EndingReservation = null,
            List<int?> IdsOfAssigneVehs = null,
            int? NewAssignedId = null,
            bool? LoadingTelemetry = null,
            Async<bool?> ResetPin = null,
            Error Error = null)
            => new ReservationState(
                loading: Loading ?? this.Loading,
                reservationRequest: ReservationRequest ?? this.ReservationRequest,
                reservationReport: ReservationReport ?? this.ReservationReport,
                reservationId: ReservationId ?? this.ReservationId,
                reservationEndedReport: ReservationEndedReport,
                damageReportSent: DamageReportSent ?? this.DamageReportSent,
                cardlinkpaid: (CardlinkPaid ?? this.CardlinkPaid),
                vivaPaid: (VivaPaid ??  this.VivaPaid),
                vivaPaidAfterRedirect: (VivaPaidAfterRedirect ??  this.VivaPaidAfterRedirect),
                paymentExpressPaid: (PaymentExpressPaid ?? this.PaymentExpressPaid),
                paypalPaid: (PaypalPaid ?? this.PaypalPaid),
                paypassPaid: (PaypassPaid ?? this.PaypassPaid),
                cancelReservation: (CancelReservation ?? this.CancelReservation),
                reportSent: damagesReportSent ?? DamagesReportSent,
                unlockTimeUtc:UnlockTimeUTC ?? this.UnlockTimeUTC, 
                rentalReservations: RentalReservations ?? this.RentalReservations,
                selectedRentalReservation: SelectedRentalReservation ??  this.SelectedRentalReservation,
                newReservationForPaying: NewReservationForPaying ??  this.NewReservationForPaying ,
                rentalReservationActive: RentalReservationActive ?? this.RentalReservationActive,
                payment: Payment ?? this.Payment,
                extendReservation: PrepareExtendReservation ?? this.PrepareExtendReservation,
                reservationExtendReport: ReservationExtendReport ?? this.ReservationExtendReport,
                reservationCost: ReservationCost ?? this.ReservationCost,
                reservationBigCost: ReservationBigCost ?? this.ReservationBigCost,
                reservationSmallCost: ReservationSmallCost ?? this.ReservationSmallCost,
                reservationExpiresIn: ReservationExpiresIn ?? this.ReservationExpiresIn,
                endingReservation: EndingReservation ?? this.EndingReservation,
                idOfAssignedVeh: IdsOfAssigneVehs ?? this.IdsOfAssigneVehs,
                newAsignedId:NewAssignedId ?? this.NewAssignedId,
                loadingTelemetry: LoadingTelemetry ?? this.LoadingTelemetry,
                resetPin: ResetPin ?? this.ResetPin,
                error: Error);

        public bool Loading { get; set; }

        public ReservationRequest ReservationRequest { get; set; }

        public ReservationReport ReservationReport { get; set; }
        /// <summary>
        /// Reset to null by every With call that does not pass it.
        /// </summary>
        public ReservationEndedReport ReservationEndedReport { get; set; }

        public ReservationId ReservationId { get; set; }

        /// <summary>
        /// Like ReservationEndedReport, this is cleared by any With call that omits an Error.
        /// </summary>
        public Error Error { get; set; }

        public Async<bool?> DamageReportSent { get; set; }
        public Async<bool?> CardlinkPaid { get; set; }
        public Async<bool?> VivaPaid { get; set; }
        
        
        public Async<VivaChargeToken> VivaPaidAfterRedirect { get; set; }
        public Async<bool?> PaymentExpressPaid { get; set; }
        public Async<bool?> PaypalPaid { get; set; }
        public Async<bool?> PaypassPaid { get; set; }
        public Async<bool?> CancelReservation { get; set; }
        
        public bool DamagesReportSent { get; set; }
        
        public string UnlockTimeUTC { get; set; }

        /// <summary>
        /// Settable directly, but setting it this way skips the vehicle-id derivation, which only
        /// the private constructor performs.
        /// </summary>
        public Async<List<global::Core.Data.DTO.Reservation>> RentalReservations { get;set;}
        
        /// <summary>
        /// Get-only from here on: these values change only through a new instance built by With.
        /// </summary>
        public Data.DTO.Reservation SelectedRentalReservation { get; }
        
        public Data.DTO.Reservation NewReservationForPaying { get; } 
        
        public PaymentWithCard Payment { get; }
        
        public global::Core.Data.DTO.Reservation RentalReservationActive { get; }
        
        public PrepareReservationExtension PrepareExtendReservation { get; }
        
        public Async<ReservationExtendReport> ReservationExtendReport { get; }
        public Async<ReservationCost> ReservationCost { get; }
        public Async<ReservationCost> ReservationSmallCost { get; }
        public Async<ReservationCost> ReservationBigCost { get; }
        public ExpiringSteps ReservationExpiresIn { get; }
        public bool EndingReservation { get; }
        /// <summary>
        /// Non-null vehicle ids taken from the rental reservations at the last With call.
        /// </summary>
        public List<int?> IdsOfAssigneVehs { get; }
        /// <summary>
        /// -1 until a rental reservation list with a vehicle id has been passed through With.
        /// </summary>
        public int NewAssignedId { get; }
        public bool LoadingTelemetry { get; }
        
        public Async<bool?> ResetPin { get; }
    }
}
