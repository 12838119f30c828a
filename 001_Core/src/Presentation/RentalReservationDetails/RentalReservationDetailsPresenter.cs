/*
 * Backs the rental reservation details screen: it turns the screen's UI events into store
 * dispatches and local UI states, and merges the store-driven interactor streams into a single UI
 * state stream for the view. HandleUiEvents reads the current store state for the selected rental
 * reservation and either dispatches actions built by the injected action creators or pushes a
 * state into the private subject. MergeUiStates first resets errors, ends an expired paid
 * reservation if needed, clears payments and requests telemetry, then merges the interactor
 * streams, the subject and the error streams. Side effects attached with Do, such as clearing the
 * selection after a payment finishes, run only while that merged stream is subscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Core.Data.DTO;
using Core.Domain.App;
using static Core.Domain.App.Constants;
using Core.Domain.Auth;
using Core.Domain.Directions;
using Core.Domain.Errors;
using Core.Domain.Lock;
using Core.Domain.Rating;
using Core.Domain.Reservation;
using Core.Domain.Reservation.ExtendReservation;
using Core.Domain.Search;
using Core.Domain.Search.VehicleGroups;
using Core.Domain.Profile.Cards;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.LivePrice;
using Core.Presentation.Map.Directions.UiEvents;
using Core.Presentation.Map.States;
using Core.Presentation.MapRental.States;
using Core.Presentation.MapRental.States.Reservations;
using Core.Presentation.MapRental.States.VehicleGroupDetail;
using Core.Presentation.MapRental.UiEvents;
using Core.Presentation.MapRental.UiEvents.VehicleGroupDetail;
using Core.Presentation.PaymentPresenter;
using Core.Presentation.PaymentPresenter.UiEvents;
using Core.Presentation.RentalReservationDetails.Actions;
using Core.Presentation.RentalReservationDetails.UiEvents;
using Core.Presentation.RentalReservationDetails.UiStates;
using ReservationEndedReport = Core.Data.DTO.ReservationEndedReport;
using Vehicle = Core.Data.DTO.Vehicle;

namespace Core.Presentation.RentalReservationDetails
{
    /// <summary>
    /// The action creators and interactors come from the constructor; the store itself is reached
    /// through the static app store, not injected.
    /// </summary>
    public class RentalReservationDetailsPresenter : ComponentPresenter
    {
        private readonly ReservationActionCreator _reservationActionCreator;
        private readonly IAccountManager _accountManager;
        private readonly CardsActionCreator _cardsActionCreator;
        private readonly LockUnlockActionCreator _lockUnlockActionCreator;
        private readonly VehicleGroupsActionCreator _vehicleGroupsActionCreator;
        private readonly SearchActionCreator _searchActionCreator;
        private readonly PaymentsInteractor _paymentsInteractor;
        /// <summary>
        /// Dispatching this id as the selected rental reservation clears the selection, which
        /// closes the details screen.
        /// </summary>
        private readonly int _noneSelected = -1;

        /// <summary>
        /// Carries UI states that come from this presenter rather than from the store, such as
        /// dialogs and navigation requests. It is a plain subject, so states pushed before
        /// MergeUiStates is subscribed are not replayed to the view.
        /// </summary>
        private readonly Subject<UiState> _emitterReservation = new Subject<UiState>();

        public RentalReservationDetailsPresenter(ReservationActionCreator reservationActionCreator, CardsActionCreator cardsActionCreator, PaymentsInteractor paymentsInteractor, VehicleGroupsActionCreator vehicleGroupsActionCreator, SearchActionCreator searchActionCreator, LockUnlockActionCreator lockUnlockActionCreator, IAccountManager accountManager)
        {
            _reservationActionCreator = reservationActionCreator;
            _cardsActionCreator = cardsActionCreator;
            _lockUnlockActionCreator = lockUnlockActionCreator;
            _vehicleGroupsActionCreator = vehicleGroupsActionCreator;
            _searchActionCreator = searchActionCreator;
            _paymentsInteractor = paymentsInteractor;
            _accountManager = accountManager;
        }

        /// <summary>
        /// Maps each UI event to store dispatches or a local UI state; event types with no matching
        /// case are ignored. Most branches read the selected rental reservation from the store at
        /// the moment the event is handled.
        /// </summary>
        protected override void HandleUiEvents(UiEvent uiEvent)
        {
            switch (uiEvent)
            {
                case RentalReservationCloseClicked _:
                    // Closing the details clears the selected reservation instead of emitting a
                    // local hide state.
                    ZALNODORApp.Store.Dispatch(_reservationActionCreator.RentalReservationSelected(_noneSelected));
                    break;
                // Cancelling only shows a confirmation; the actual cancellation runs on
                // CancelReservationClicked.
                case RentalReservationCancelClicked _:
                    _emitterReservation.OnNext(new ConfirmCancelationState());
                    break;
                case ConfirmCancelationDiscardedClicked _:
                    _emitterReservation.OnNext(new CancelationStateDiscarded());
                    break;
                // Opens the first extend step and asks for the cost of the two fixed extensions
                // before the user picks one.
                case RentalReservationExtendClicked _:
                {
                    _emitterReservation.OnNext(new ShowExtendStep1ReservationState());
                    var r = ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation;

                    // Both options are offsets from the current stop time. For example, a stop
                    // time of 14:00 local gives 14:10 for the small option and 14:30 for the big
                    // one, each converted to UTC before it is sent.
                    var small = r.ReservationInformation.StopDateTime + TimeSpan.FromMinutes(10);
                    var big = r.ReservationInformation.StopDateTime + TimeSpan.FromMinutes(30);

                    // The big and small costs are requested through separate action creators, so
                    // each has its own loading, calculated and errored streams in MergeUiStates.
                    ZALNODORApp.Store.Dispatch(_reservationActionCreator.GetReservationBigCost(r.Id, new ReservationExtendRequest(big.ToUniversalTime()), _accountManager, Disposables));
                    ZALNODORApp.Store.Dispatch(_reservationActionCreator.GetReservationSmallCost(r.Id, new ReservationExtendRequest(small.ToUniversalTime()), _accountManager, Disposables));

                    break;
                }
                // A custom date opens the full extend view; ExtendReservationSelected is
                // dispatched before telemetry is requested, and the chosen date arrives later
                // through NewReturnDateSelected.
                case SetCustomDateInExtendClicked _:
                    _emitterReservation.OnNext(new ShowExtendReservationState());
                    ZALNODORApp.Store.Dispatch(new ExtendReservationSelected());
                    ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestTelemetry(_accountManager, Disposables));
                    break;
                // Closing the full extend view also resets the cost in the store, so a cost
                // calculated earlier is cleared when the view closes.
                case RentalReservationExtendCloseClicked _:
                    ZALNODORApp.Store.Dispatch(new ResetReservationCost());
                    _emitterReservation.OnNext(new HideExtendReservationState());
                    break;
                case RentalReservationExtendStep1CloseClicked _:
                    _emitterReservation.OnNext(new HideExtendStep1ReservationState());
                    break;
                case NewReturnDateClicked _:
                    _emitterReservation.OnNext(new ShowSelectDateViewState());
                    break;
                case PayRentalReservationClicked _:
                {
                    // The payment route follows the member's primary payment method string on the
                    // selected reservation; any missing link in the chain gives null.
                    var primaryPaymentMethod = ZALNODORApp.Store.GetState().ReservationState?.SelectedRentalReservation?.Member?.Payment?.PrimaryMethod;

                    // paypass overrides the primary payment method
                    var paypass = ZALNODORApp.Store.GetState().ReservationState?.SelectedRentalReservation?.Member?.Payment?.Paypass;
                    // A true paypass flag replaces whatever primary method is set, so the
                    // "paypass" case below is chosen.
                    if (paypass.HasValue && paypass.Value)
                    {
                        primaryPaymentMethod = "paypass";
                    }

                    var reservationIdToPayRent = ZALNODORApp.Store.GetState().ReservationState?.SelectedRentalReservation?.Id;
                    // With no method, which includes having no selected reservation, nothing is
                    // dispatched.
                    if (string.IsNullOrEmpty(primaryPaymentMethod) ||
                        reservationIdToPayRent == -1)
                    {
                        break;
                    }

                    // Each known method string starts its own payment flow; a method string that
                    // matches no case dispatches nothing.
                    switch (primaryPaymentMethod)
                    {
                        case "cardlink":
                            // This method starts a payment in the store using the reservation id
                            // and an environment value built from the id and the current account
                            // token, instead of calling a card action creator.
                            ZALNODORApp.Store.Dispatch(new StartPayment(Provider.CardLink,
                                ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.Id,
                                Constants.CardLinkEnvReserve(ZALNODORApp.Store.GetState().ReservationState
                                        .SelectedRentalReservation.Id.ToString(),
                                    _accountManager.GetTokenOnly())));
                            break;
                        case "viva":
                            ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequestVivaNativePayment(_accountManager, Disposables));
                            break;
                        case "paypal":
                            ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequestPaypalPayment((int) reservationIdToPayRent, _accountManager, Disposables));
                            break;
                        case "paymentexpress":
                            ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequestPaymentExpressPayment((int) reservationIdToPayRent, _accountManager, Disposables));
                            break;
                        case "paypass":
                            ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequestPaypassPayment((int) reservationIdToPayRent, _accountManager,
                                Disposables));
                            break;
                    }

                    break;
                }
                // Unlock and lock do nothing without a selected reservation; the reservation
                // action creator is passed along to the lock/unlock request.
                case RentalReservationUnlockClicked _:
                {
                    var id = ZALNODORApp.Store.GetState().ReservationState?.SelectedRentalReservation?.Id;
                    if (id == null)
                    {
                        break;
                    }

                    ZALNODORApp.Store.Dispatch(_lockUnlockActionCreator.RequestUnLock(id.Value, _accountManager, Disposables, _reservationActionCreator));
                    break;
                }
                case CancelReservationClicked _:
                {
                    // Cancellation is routed by payment setup in this order: the paypass flag
                    // first, then the "cardlink" and "viva" method strings, then any other
                    // non-empty method. When the method is null or empty and paypass is not set,
                    // nothing is dispatched.
                    var primaryPaymentMethod = ZALNODORApp.Store.GetState().ReservationState?.SelectedRentalReservation?.Member?.Payment?.PrimaryMethod;
                    // The explicit null checks guard every step before the paypass flag is read.
                    if (ZALNODORApp.Store.GetState().ReservationState != null &&
                        ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation != null &&
                        ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.Member != null &&
                        ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.Member.Payment != null &&
                        ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.Member.Payment.Paypass)
                    {
                        ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestReservationCancellation(
                                ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.Id,
                                true,
                                _accountManager, Disposables,
                                _searchActionCreator,
                                _vehicleGroupsActionCreator, true, "paypass"));
                    }
                    else if (ZALNODORApp.Store.GetState().ReservationState != null && ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation != null && !string.IsNullOrEmpty(primaryPaymentMethod) && primaryPaymentMethod.Equals("cardlink"))
                    {
                        // This route goes through StartPayment with a cancel environment value,
                        // using -1 as the id if the selection vanished between reads.
                        ZALNODORApp.Store.Dispatch(new StartPayment(Provider.CardLink, ZALNODORApp.Store.GetState()?.ReservationState?.SelectedRentalReservation?.Id ?? -1, Constants.CancelCardLink((ZALNODORApp.Store.GetState()?.ReservationState?.SelectedRentalReservation?.Id ?? -1).ToString(), _accountManager.GetTokenOnly())));
                    }
                    else if (ZALNODORApp.Store.GetState().ReservationState != null && ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation != null && !string.IsNullOrEmpty(primaryPaymentMethod) && primaryPaymentMethod.Equals("viva"))
                    {
                        // This route only starts an init cancellation; the rest continues through
                        // VivaPayNeedsRedirect in MergeUiStates once the store emits the charge
                        // token.
                        ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestVivaInitCancelation(_accountManager, Disposables));
                    }
                    else if (ZALNODORApp.Store.GetState().ReservationState != null &&
                             ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation != null &&
                             !string.IsNullOrEmpty(primaryPaymentMethod))
                    {
                        // Every other method uses the generic cancellation, passing the method
                        // string through unchanged.
                        ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestReservationCancellation(
                                ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.Id,
                                true,
                                _accountManager, Disposables,
                                _searchActionCreator,
                                _vehicleGroupsActionCreator, true, primaryPaymentMethod));
                    }

                    break;
                }
                case RentalReservationEndClicked _:
                    // This branch reads the selected reservation with no null checks, so it
                    // assumes a reservation is selected when the end button is available.
                    ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestReservationEnd(ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.Id, true, ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.ReservedVehicleDetails, _accountManager, Disposables));
                    break;
                // After the ended report has been shown, the local ended state is emitted and then
                // the selection is cleared.
                case RentalReservationEndedClicked _:
                    _emitterReservation.OnNext(new RentalReservationEnded());
                    ZALNODORApp.Store.Dispatch(new RentalReservationSelected(_noneSelected));
                    break;
                case RentalReservationLockClicked _:
                {
                    var id = ZALNODORApp.Store.GetState().ReservationState?.SelectedRentalReservation?.Id;
                    if (id == null)
                    {
                        break;
                    }

                    ZALNODORApp.Store.Dispatch(_lockUnlockActionCreator.RequestLock(id.Value, _accountManager, Disposables, _reservationActionCreator));
                    break;
                }
                // The picked date is stored as the new stop date first, then its cost is
                // requested; RentalReservationExtendAsked later reads that stored date back.
                case NewReturnDateSelected returnDateSelected:
                    ZALNODORApp.Store.Dispatch(new ExtendReservationChangeStopDate(returnDateSelected.NewDate));
                    ZALNODORApp.Store.Dispatch(_reservationActionCreator.GetReservationCost(new ReservationExtendRequest(returnDateSelected.NewDate), _accountManager, Disposables));
                    break;
                case RentalReservationExtendAsked _:
                {
                    // This case uses the date saved by NewReturnDateSelected, not a value from the
                    // event.
                    var endDateAsked = ZALNODORApp.Store.GetState().ReservationState.PrepareExtendReservation.NewStopDate;
                    ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestExtendReservation(new ReservationExtendRequest(endDateAsked), _accountManager, Disposables));
                    break;
                }
                // The quick extensions use the same offsets as the cost requests on
                // RentalReservationExtendClicked (30 minutes here, 10 for the small one), so the
                // confirmed extension matches the quoted cost.
                case RentalReservationBigExtendAsked _:
                {
                    ZALNODORApp.Store.Dispatch(new ExtendReservationSelected());
                    var endDateAsked = ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.ReservationInformation.StopDateTime + TimeSpan.FromMinutes(30);
                    ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestExtendReservation(new ReservationExtendRequest(endDateAsked.ToUniversalTime()), _accountManager, Disposables));
                    break;
                }
                case RentalReservationSmallExtendAsked _:
                {
                    ZALNODORApp.Store.Dispatch(new ExtendReservationSelected());
                    var endDateAsked = ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.ReservationInformation.StopDateTime + TimeSpan.FromMinutes(10);
                    ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestExtendReservation(new ReservationExtendRequest(endDateAsked.ToUniversalTime()), _accountManager, Disposables));
                    break;
                }
                case TelephoneClicked p:
                    // If the company has no emergency number, an empty string is passed on to the
                    // call state.
                    var emergency = ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.Phone?.Emergency ?? string.Empty;
                    _emitterReservation.OnNext(new CallCompany(emergency));
                    break;
                 case DamagesClicked _:
                     _emitterReservation.OnNext(new ShowDamages(false));
                     break;
                case InfoClicked _:
                    // If the company info has no information URL, a fixed default address is shown
                    // instead.
                    var fp = ZALNODORApp.Store.GetState().CompanyState?.Company?.Info?.Url?.Information;
                    _emitterReservation.OnNext(new ShowInfo(string.IsNullOrEmpty(fp) ? "https://www.carrental.example/" : fp));
                    break;
                case RentalReservationDirectionsClicked _:
                {
                    double? lat;
                    double? lon;

                    // While on a trip, directions lead to the stop location; in any other state
                    // they lead to the start location.
                    if (ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.State == Constants.States.OnTrip)
                    {
                        lat = ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.StationsLocation.StopLocation.Latitude;
                        lon = ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.StationsLocation.StopLocation.Longitute;
                    }
                    else
                    {
                        lat = ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.StationsLocation.StartLocation.Latitude;
                        lon = ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.StationsLocation.StartLocation.Longitute;
                    }

                    // If either coordinate is missing, no directions are opened.
                    if (lat == null || lon == null)
                    {
                        break;
                    }

                    _emitterReservation.OnNext(new OpenDirections(lat.Value, lon.Value));

                    break;
                }
                // The rating need is cleared first, then the same expiry check as in MergeUiStates
                // runs, so an expired reservation can be ended from this button too.
                case ExpiredRentalReservationEndClicked _:
                    ZALNODORApp.Store.Dispatch(new NeedRentalRating(false));
                    // All four checks must hold: the reservation has expired, no end request is
                    // already running, it is paid, and vehicle details are present.
                    if (ZALNODORApp.Store.GetState().ReservationState.ReservationExpiresIn == ExpiringSteps.Expired &&
                        !ZALNODORApp.Store.GetState().ReservationState.EndingReservation &&
                        ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.ReservationInformation
                            .Paid &&
                        ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.ReservedVehicleDetails !=
                        null)
                    {
                        // A reservation in the Started state is ended with an unlock; every other
                        // state uses the plain end request.
                        if (ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.State !=
                            Constants.States.Started)
                        {
                            ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestReservationEnd(
                                ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.Id,
                                true,
                                ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation
                                    .ReservedVehicleDetails,
                                _accountManager, Disposables));
                        }
                        else
                        {
                            ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestReservationEndWithUnlock(
                                ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.Id,
                                true,
                                ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation
                                    .ReservedVehicleDetails,
                                _accountManager, Disposables));
                        }
                    }

                    break;
                // The equipment list is taken from the event and handed straight to the view
                // state.
                case ShowMoreEquipmentsClicked event_:
                    _emitterReservation.OnNext(new ShowMoreEquipments(event_.Equipments));
                    break;
                case HideMoreEquipmentsClicked _:
                    _emitterReservation.OnNext(new HideMoreEquipments());
                    break;
            }
        }

        /// <summary>
        /// Builds the screen's single UI state stream. The store dispatches before the merge run
        /// once each time this method is called, ahead of any subscription.
        /// </summary>
        protected override IObservable<UiState> MergeUiStates()
        {
            // Errors left over from earlier screens are cleared so that stale error states do not
            // reach this view.
            ZALNODORApp.Store.Dispatch(new ResetError());
            // If the selected reservation has already expired, is paid, has vehicle details and is
            // not already ending, it is ended when the screen opens. This check and the branch
            // below repeat the ExpiredRentalReservationEndClicked handling.
            if (ZALNODORApp.Store.GetState().ReservationState.ReservationExpiresIn == ExpiringSteps.Expired &&
                !ZALNODORApp.Store.GetState().ReservationState.EndingReservation &&
                ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.ReservationInformation.Paid &&
                ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.ReservedVehicleDetails != null)
            {
                if (ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.State !=
                    Constants.States.Started)
                {
                    ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestReservationEnd(
                        ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.Id,
                        true,
                        ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.ReservedVehicleDetails,
                        _accountManager, Disposables));
                }
                else
                {
                    ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestReservationEndWithUnlock(
                        ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.Id,
                        true,
                        ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.ReservedVehicleDetails,
                        _accountManager, Disposables));
                }
            }

            // Payment state is cleared before the payment streams are merged, so results from a
            // payment made earlier are not shown again.
            ZALNODORApp.Store.Dispatch(new ClearPayments());
            ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestTelemetry(_accountManager, Disposables));

            // Collects the error streams of the payment, cancel, unlock and extend flows into one
            // stream, which is merged at the end of the main stream.
            var cancelNoCalls = Observable.Merge(
                RentalReservationDetailsInteractor.UnlockErrored,
                RentalReservationDetailsInteractor.CancelErrored,
                ErrorInteractor.CancelReservationErrored,
                RentalReservationDetailsInteractor.PaymentExpressErrored,
                RentalReservationDetailsInteractor.ReservationExtendedErrored,
                RentalReservationDetailsInteractor.ReservationExtendCostCalculationErrored,
                RentalReservationDetailsInteractor.ReservationExtendBigCostCalculationErrored,
                RentalReservationDetailsInteractor.ReservationExtendSmallCostCalculationErrored,
                RentalReservationDetailsInteractor.PaypalErrored,
                _paymentsInteractor.PaymentErrored,
                ErrorInteractor.VivaErrored,
                RentalReservationDetailsInteractor.PaypassErrored
            );

            // The Catch turns an exception from any merged source into one ErrorState, after which
            // the merged stream completes. Each emitted state also calls GetToken on the account
            // manager.
            return Observable.Merge(
                    AppInteractor.IsUserLogged(_accountManager),
                    RentalReservationDetailsInteractor.ReservationDetails,
                    AppInteractor.CurrentAppRentalState,
                    RentalReservationDetailsInteractor.PriceDetails,
                    RentalReservationDetailsInteractor.VivaPayNeedsRedirect.Do(chargeToken =>
                    {
                        // Only VivaChargeTokenState values are handled here; every value, matched
                        // or not, is still passed on to the view.
                        if (chargeToken is VivaChargeTokenState vivaChardeTokenState)
                        {
                            // An empty redirect means no browser step is needed, so the flow
                            // continues at once. When a redirect is present nothing is dispatched
                            // here, and the state reaches the view unchanged.
                            if (string.IsNullOrEmpty(vivaChardeTokenState.VivaChargeToken.HTMLRedirect))
                            {
                                // The ForCancel flag on the token picks between finishing a
                                // cancellation and finishing a payment for the selected
                                // reservation.
                                if (vivaChardeTokenState.VivaChargeToken.ForCancel)
                                {
                                    ZALNODORApp.Store.Dispatch(
                                        _reservationActionCreator.RequestVivaAfterRedirectCancelation(
                                            ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.Id, true, _accountManager, Disposables, _searchActionCreator,
                                            _vehicleGroupsActionCreator));
                                }
                                else
                                {
                                    ZALNODORApp.Store.Dispatch(_cardsActionCreator
                                        .RequestVivaWalletPaymentAfterRedirect(
                                            ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.Id, _accountManager, Disposables));
                                }
                            }
                        }
                    }),
                    RentalReservationDetailsInteractor.ReservationEndedReport.Do(result =>
                    {
                        var numberOfConditions = 0;
                        // Only ReservationEndedReportReceived starts the animation; other results
                        // just pass through.
                        if (result is ReservationEndedReportReceived r)
                        {
                            numberOfConditions = r.ReservationEndedReport.Conditions.Count;
                            _emitterReservation.OnNext(new PrepareConditionsDialog(numberOfConditions + 1)); // +1 because we start with a blank text
                            // One tick per second for conditions plus two extra ticks. For
                            // example, with 3 conditions ticks 0 to 2 show each condition, tick 3
                            // shows Idle and tick 4 shows ConditionsMet; see MatchCondition. The
                            // subscription is tied to the presenter's disposables.
                            Observable.Interval(TimeSpan.FromSeconds(1))
                                .Take(numberOfConditions + 2)
                                .Select(MatchCondition(r.ReservationEndedReport.Conditions, r.ReservationEndedReport.Errors))
                                .ManageThreading()
                                .Subscribe(e => _emitterReservation.OnNext(new AnimateConditions(e.condition, e.error))).DisposeWith(Disposables);
                        }
                    }),
                    RentalReservationDetailsInteractor.VivaPaid.Do(_ =>
                    {
                        // Once a payment completes, the selection is cleared so the details screen
                        // closes; the other finished payment streams below do the same.
                        ZALNODORApp.Store.Dispatch(new RentalReservationSelected(_noneSelected));
                    }),
                    RentalReservationDetailsInteractor.VivaIsPaying,
                    RentalReservationDetailsInteractor.UnlockLoading,
                    ReservationInteractor.CancelReservation,
                    RentalReservationDetailsInteractor.CancelFinished,
                    RentalReservationDetailsInteractor.PaymentExpressFinished.Do(_ =>
                    {
                        ZALNODORApp.Store.Dispatch(new RentalReservationSelected(_noneSelected));
                    }),
                    RentalReservationDetailsInteractor.PaypalFinished.Do(_ =>
                    {
                        ZALNODORApp.Store.Dispatch(new RentalReservationSelected(_noneSelected));
                    }),
                    _paymentsInteractor.PaymentFinished.Do(_ =>
                    {
                        ZALNODORApp.Store.Dispatch(new RentalReservationSelected(_noneSelected));
                    }),
                    RentalReservationDetailsInteractor.PaypassFinished.Do(_ =>
                    {
                        ZALNODORApp.Store.Dispatch(new RentalReservationSelected(_noneSelected));
                    }),
                    RentalReservationDetailsInteractor.PaymentExpressStarted,
                    RentalReservationDetailsInteractor.PaypalStarted,
                    RentalReservationDetailsInteractor.PaypassStarted,
                    DirectionsInteractor.DistanceFromRentalActiveReservedVehicle,
                    ReservationInteractor.RentalReservations.Do(state =>
                    {
                        // When the reservation list refreshes, the selection is cleared if the
                        // selected id is no longer among the results. If nothing is selected, the
                        // null id matches no reservation, so the clear is dispatched again.
                        var selId = ZALNODORApp.Store.GetState()?.ReservationState?.SelectedRentalReservation?.Id;
                        // A null result list leaves the selection as it is.
                        if (ZALNODORApp.Store.GetState().ReservationState.RentalReservations.Result != null)
                        {
                            if (!(ZALNODORApp.Store.GetState().ReservationState.RentalReservations.Result.Any(x => x.Id == selId)))
                            {
                                ZALNODORApp.Store.Dispatch(new RentalReservationSelected(_noneSelected));
                            }
                        }
                    }),
                    _paymentsInteractor.PaymentStarted,
                    RentalReservationDetailsInteractor.PrepareExtendReservation,
                    RentalReservationDetailsInteractor.StartExtendReservation,
                    RentalReservationDetailsInteractor.ReservationExtendedLoading,
                    RentalReservationDetailsInteractor.ReservationExtended,
                    RentalReservationDetailsInteractor.ReservationExtendCostLoading,
                    RentalReservationDetailsInteractor.ReservationExtendBigCostLoading,
                    RentalReservationDetailsInteractor.ReservationExtendSmallCostLoading,
                    RentalReservationDetailsInteractor.ReservationExtendCostCalculated,
                    RentalReservationDetailsInteractor.ReservationExtendBigCostCalculated,
                    RentalReservationDetailsInteractor.ReservationExtendSmallCostCalculated,
                    ReservationInteractor.EndingReservation,
                    LockUnlockInteractor.ShowRentalDamagesInLock,
                    LockUnlockInteractor.ShowRentalDamagesInUnlock,
                    RatingInteractor.NeedRentalRating,

                    // never forget to add new errors here
                    _emitterReservation.AsObservable(),
                    cancelNoCalls
                )
                .Catch((Exception exception) => Observable.Return(new ErrorState(ErrorFactory.CreateError(exception))))
                .Do(_ => _accountManager.GetToken())
                .ManageThreading();
        }

        /// <summary>
        /// Counts the precondition steps for the reported reservation's vehicle: the default is 4,
        /// a vehicle with IsFloating set to false gets 5, or 6 when its fuel type is "electric".
        /// When IsFloating is missing or true, or when there are no vehicle details, the count
        /// stays at 4.
        /// </summary>
        private int FindNumberOfPreconditions()
        {
            var conditionCount = 4;
            var vehicle = ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation?.ReservedVehicleDetails;
            if (vehicle != null)
            {
                if (vehicle.IsFloating.HasValue)
                {
                    if (!vehicle.IsFloating.Value)
                    {
                        conditionCount = vehicle.FuelType.Equals("electric") ? 6 : 5;
                    }
                }
            }

            // The dialog is prepared with the bare count, while the returned value is one higher.
            _emitterReservation.OnNext(new PrepareConditionsDialog(conditionCount));
            return conditionCount + 1;
        }

        /// <summary>
        /// Builds the selector for the ended-report animation, mapping each interval tick to a
        /// condition and its matching error. An error is paired only when the error list has an
        /// entry at the same index; otherwise the error is null.
        /// </summary>
        private static Func<long, (Condition condition, Error error)> MatchCondition(List<Condition> conditions, List<Error> errors)
        {
            return x =>
            {
                // Ticks below the condition count show that condition.
                if (x < conditions.Count)
                {
                    if (x < errors.Count)
                    {
                        return (conditions[(int)x], errors?[(int)x]);
                    }

                    return (conditions[(int)x], null);
                }

                // The tick right after the last condition shows Idle.
                if (x == conditions.Count)
                {
                    return (Condition.Idle, null);
                }

                // Any later tick reports ConditionsMet; with Take(count + 2) this is the final
                // tick.
                return (Condition.ConditionsMet, null);
            };
        }
    }
}
