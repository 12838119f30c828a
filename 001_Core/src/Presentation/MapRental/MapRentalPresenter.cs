/*
 * Runs the rental map screen by turning UI events into store dispatches or into direct UI states,
 * and by merging many interactor streams into the single state stream the view observes.
 * HandleUiEvents reads the global ZALNODORApp.Store and either dispatches actions built by the
 * injected action creators or pushes a state straight into _emitterRental. MergeUiStates
 * dispatches startup actions as soon as it is called, then returns one merged observable in which
 * several sources also trigger follow-up dispatches through Do. Every state leaving that stream,
 * including states from _emitterRental, passes through TelemetryRequest and ResetErrors. Payment
 * and cancellation are chosen from the reservation waiting for payment, and PayReservation is
 * shared by the pay click and the stream that reports a reservation for paying.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Core.Data.DTO;
using Core.Domain;
using Core.Domain.Async;
using Core.Domain.Auth;
using static Core.Domain.Auth.UserStates;
using Core.Domain.App;
using Core.Domain.Errors;
using Core.Domain.Geofences;
using Core.Domain.Location;
using Core.Domain.Profile;
using Core.Domain.Profile.Cards;
using Core.Domain.Rating;
using Core.Domain.Reservation;
using Core.Domain.Reservation.ExtendReservation;
using Core.Domain.Search;
using Core.Domain.Search.VehicleGroups;
using Core.Domain.Stations;
using Core.Domain.Tabs;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.Map;
using Core.Presentation.Map.Directions.UiEvents;
using Core.Presentation.Map.NavigationBar.UiEvents;
using Core.Presentation.Map.States;
using Core.Presentation.Map.Stations.States;
using Core.Presentation.Map.UiEvents;
using Core.Presentation.MapRental.Interactors;
using Core.Presentation.MapRental.States;
using Core.Presentation.MapRental.States.Reservations;
using Core.Presentation.MapRental.States.SearchVehicleGroups;
using Core.Presentation.MapRental.States.VehicleGroupDetail;
using Core.Presentation.MapRental.UiEvents;
using Core.Presentation.MapRental.UiEvents.SearchVehicleGroups;
using Core.Presentation.MapRental.UiEvents.VehicleGroupDetail;
using Core.Presentation.MapRental.UiEvents.Reservations;
using Core.Presentation.PaymentPresenter;
using Core.Presentation.PaymentPresenter.UiEvents;
using Core.Presentation.RentalReservationDetails;
using Core.Presentation.RentalReservationDetails.UiEvents;
using Core.Presentation.RentalReservationDetails.UiStates;
using Core.Presentation.UserLocation.States;

namespace Core.Presentation.MapRental
{
    public class MapRentalPresenter : ComponentPresenter
    {
        /// <summary>
        /// States pushed here bypass the store and reach the view only through the merge in
        /// MergeUiStates. A Subject does not replay, so anything pushed before the merged stream is
        /// subscribed is lost.
        /// </summary>
        protected readonly Subject<UiState> _emitterRental = new Subject<UiState>();

        private readonly AppActionCreator AppActionCreator;
        private readonly SearchActionCreator _searchActionCreator;
        private readonly StationsRentalActionCreator _stationsActionCreator;
        private readonly UserLocationActionCreator _userLocationActionCreator;
        private readonly GeofencesActionCreator _geofencesActionCreator;
        private readonly VehicleGroupsActionCreator _vehicleGroupsActionCreator;
        private readonly ReservationActionCreator _reservationActionCreator;
        private readonly CardsActionCreator _cardsActionCreator;
        private readonly ProfileActionCreator _profileActionCreator;
        private readonly IAccountManager _accountManager;
        private readonly PaymentsInteractor _paymentsInteractor;

        /// <summary>
        /// Compared with the text of an ErrorState's error in TelemetryRequest. A matching error
        /// does not start telemetry polling.
        /// </summary>
        public const string TokenNotFound = "Token not found";
        public const string TokenExpired = "Expired token";

        /// <summary>
        /// Compared with MarkerClicked.Type. A marker whose type matches neither this value nor
        /// Station is ignored.
        /// </summary>
        private const string Vehicle = "vehicle";
        private const string Station = "station";
        /// <summary>
        /// Passed to the select actions to clear the current station or vehicle group selection.
        /// The same -1 is also the fallback id for a missing reservation in the card-link cancel
        /// branch.
        /// </summary>
        private const int NoneSelected = -1;

        /// <summary>
        /// Tracks whether the reservations list is open, for this presenter instance only. It
        /// starts false, which agrees with the ReservationsListClose that the merged stream emits
        /// first.
        /// </summary>
        private bool _areReservationsOpen = false;

        public MapRentalPresenter(IAccountManager accountManager,
            AppActionCreator appActionCreator,
            SearchActionCreator searchActionCreator,
            StationsRentalActionCreator stationsActionCreator,
            UserLocationActionCreator userLocationActionCreator,
            GeofencesActionCreator geofencesActionCreator,
            VehicleGroupsActionCreator vehicleGroupsActionCreator,
            ReservationActionCreator reservationActionCreator,
            CardsActionCreator cardsActionCreator,
            ProfileActionCreator profileActionCreator,
            PaymentsInteractor paymentsInteractor)
        {
            _accountManager = accountManager;
            AppActionCreator = appActionCreator;
            _searchActionCreator = searchActionCreator;
            _stationsActionCreator = stationsActionCreator;
            _userLocationActionCreator = userLocationActionCreator;
            _geofencesActionCreator = geofencesActionCreator;
            _vehicleGroupsActionCreator = vehicleGroupsActionCreator;
            _reservationActionCreator = reservationActionCreator;
            _cardsActionCreator = cardsActionCreator;
            _profileActionCreator = profileActionCreator;
            _paymentsInteractor = paymentsInteractor;
        }

        /// <summary>
        /// Each event either dispatches to the store, where the resulting change reaches the view
        /// later through an interactor stream, or emits a UI state at once through _emitterRental.
        /// Event types with no case do nothing.
        /// </summary>
        protected override void HandleUiEvents(UiEvent uiEvent)
        {
            switch (uiEvent)
            {
                case ProfileClicked _:
                    // Login is shown only when both the stored user token and the account manager
                    // token are empty. If either one is present, the profile opens.
                    if (string.IsNullOrEmpty(ZALNODORApp.Store.GetState().ProfileState.User.Result?.Token) && string.IsNullOrEmpty(_accountManager.GetToken()))
                    {
                        _emitterRental.OnNext(new ShowLogin());
                    }
                    else
                    {
                        _emitterRental.OnNext(new ShowProfile());
                    }
                    break;

                case OnMapReady _:
                    // The permission result comes back through
                    // UserLocationInteractor.PermissionsState, where a Granted state starts
                    // location updates. The first location update then runs InitialSearch.
                    ZALNODORApp.Store.Dispatch(_userLocationActionCreator.RequestPermission(Disposables, true));
                    ZALNODORApp.Store.Dispatch(_geofencesActionCreator.RequestGeofences(true, Disposables, true));
                    break;

                // The inner cases use return instead of break. This ends the method the same way,
                // because nothing follows the switch.
                case MarkerClicked markerClicked:
                    switch (markerClicked.Type)
                    {
                        case Vehicle:
                            ZALNODORApp.Store.Dispatch(_searchActionCreator.SelectSearchResult(markerClicked.Id));
                            return;
                        case Station:
                            ZALNODORApp.Store.Dispatch(_searchActionCreator.SelectSearchStationResult(markerClicked.Id, true));
                            return;
                        default:
                            return;
                    }

                case MapClicked _:
                    // The `as` cast gives null unless a station is currently selected, so a map
                    // tap clears the station selection only in that state.
                    var stationRentalState = ZALNODORApp.Store.GetState()?.AppUiState?.UiRentalState as StationRentalSelectedState;
                    if (stationRentalState != null)
                        ZALNODORApp.Store.Dispatch(_searchActionCreator.SelectSearchStationResult(NoneSelected, true));

                    break;

                case CloseStationRental _:
                    ZALNODORApp.Store.Dispatch(_searchActionCreator?.SelectSearchStationResult(NoneSelected, true));
                    // The close state is emitted directly, whatever the store does with the
                    // cleared selection.
                    _emitterRental.OnNext(new StationRentalClosed());
                    break;

                case UiEvents.VehicleGroupSelected vehicleGroupSelected:
                    // Two actions are dispatched: one marks the group as selected, and the other
                    // builds the group to reserve. Updates to that group are watched in
                    // MergeUiStates, which requests a reservation cost for each one.
                    ZALNODORApp.Store.Dispatch(_vehicleGroupsActionCreator.SelectVehicleGroupResult(vehicleGroupSelected.VehicleGroup.Id));
                    ZALNODORApp.Store.Dispatch(_vehicleGroupsActionCreator.CreateVehicleGroupToReserve(vehicleGroupSelected.VehicleGroup.Id));
                    break;

                case VehicleGroupDeselected _:
                    ZALNODORApp.Store.Dispatch(_vehicleGroupsActionCreator.SelectVehicleGroupResult(NoneSelected));
                    break;

                case ChooseProtectionClicked _:
                    // Looks up the currently selected group by id. If no group matches,
                    // no protection choices are shown.
                    var vehicleGroup = ZALNODORApp.Store.GetState().SearchState.VehicleGroups.Result.FirstOrDefault(x => x.Id == ZALNODORApp.Store.GetState().SearchState.VehicleGroupSelectedId);
                    // Protections are read from the matched group itself. A stale or cleared
                    // selection id therefore shows nothing.
                    if (vehicleGroup != null)
                        _emitterRental.OnNext(new ShowProtectionChoices(vehicleGroup.Protections));
                    break;

                case ChooseExtrasClicked chooseExtrasClicked:
                    // Extra.Toggle is compared with true, so the null and false cases both open
                    // the range chooser. Only an extra whose Toggle is exactly true is flipped in
                    // the store.
                    if (chooseExtrasClicked.Extra.Toggle == true)
                    {
                        ZALNODORApp.Store.Dispatch(_vehicleGroupsActionCreator.ChangeToggleExtra(chooseExtrasClicked.Extra.Id.Value));
                    }
                    else
                    {
                        _emitterRental.OnNext(new ShowExtrasWithRangeClicked(chooseExtrasClicked.Extra));
                    }
                    break;

                case PriceDetailsClicked _:
                    var priceDetails = ZALNODORApp.Store.GetState().SearchState.ReservationCost;
                    // Falls back to an empty string when any link in the chain is null or the
                    // currency is not a string. The empty value is then passed through
                    // ToCurrencySymbol.
                    var currency = ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.Currency is string currencyString ? currencyString : string.Empty;
                    var pricePerDay = ZALNODORApp.Store.GetState().SearchState.VehicleGroupToReserve.PricePerDay;
                    // Price details appear only after a reservation cost result exists in the
                    // store. Before that, the click does nothing.
                    if (priceDetails.Result != null)
                        _emitterRental.OnNext(new ShowPriceDetails(priceDetails.Result, currency.ToCurrencySymbol(), pricePerDay));
                    break;

                case HidePriceDetailsClicked _:
                    _emitterRental.OnNext(new HidePriceDetails());
                    break;

                case ReserveVehicleGroupClicked _:
                    // Only the account manager token is checked here, unlike the profile check,
                    // which also accepts a token held in the store.
                    if (string.IsNullOrEmpty(_accountManager.GetToken()))
                    {
                        _emitterRental.OnNext(new ShowLogin());
                    }
                    else
                    {
                        // The reservation request is sent only when a group to reserve has been
                        // built, which happens on VehicleGroupSelected.
                        if (ZALNODORApp.Store.GetState().SearchState != null && ZALNODORApp.Store.GetState().SearchState.VehicleGroupToReserve != null)
                            ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestVehicleGroupReservation(ZALNODORApp.Store.GetState().SearchState.VehicleGroupToReserve, _accountManager, Disposables, true));
                    }
                    break;

                case PickupStationClicked pickupClicked:
                    // An empty station list is passed when no stations have loaded. The clicked
                    // station is handed along with the list.
                    _emitterRental.OnNext(new ShowStationsForPickup(ZALNODORApp.Store.GetState()?.SearchState?.StationsRental?.Result ?? ImmutableList<Data.DTO.Station>.Empty, pickupClicked.Station));
                    break;

                case PickupStationSelectedClicked pickupSelectedClicked:
                    // Choosing a pickup station reuses the same station selection action as a
                    // station marker tap, with the same flag.
                    ZALNODORApp.Store.Dispatch(_searchActionCreator.SelectSearchStationResult(pickupSelectedClicked.Station.Id, true));
                    break;

                case ReturnStationClicked returnClicked:
                    _emitterRental.OnNext(new ShowStationsForReturn(ZALNODORApp.Store.GetState()?.SearchState?.StationsRental?.Result ?? ImmutableList<Data.DTO.Station>.Empty, returnClicked.Station));
                    break;

                case ReturnStationSelectedClicked returnSelectedClicked:
                    ZALNODORApp.Store.Dispatch(_searchActionCreator.SelectSearchStationRentalReturn(returnSelectedClicked.Station.Id));
                    break;

                case SamePickupReturnPointClicked _:
                    ZALNODORApp.Store.Dispatch(_searchActionCreator.SelectSamePickupReturnPoints());
                    break;

                case PickupDateTimeClicked pickupDateTimeClicked:
                    _emitterRental.OnNext(new ShowPickupDateTime(pickupDateTimeClicked.DateTime));
                    break;

                case ReturnDateTimeClicked returnDateTimeClicked:
                    _emitterRental.OnNext(new ShowReturnDateTime(returnDateTimeClicked.DateTime));
                    break;

                case PickupDateTimeSelected pickupDateTimeSelected:
                    ZALNODORApp.Store.Dispatch(_searchActionCreator.SelectSearchStationRentalPickupDateTimeResult(pickupDateTimeSelected.DateTime));
                    break;

                case ReturnDateTimeSelected returnDateTimeSelected:
                    ZALNODORApp.Store.Dispatch(_searchActionCreator.SelectSearchStationRentalReturnDateTimeResult(returnDateTimeSelected.DateTime));
                    break;

                case SearchVehicleGroupsClicked _:
                    // Query terms for the group search. Both times are converted to UTC and
                    // written in ISO form with fixed milliseconds. For example, a local pickup of
                    // 10:30 at UTC+2 becomes 08:30:00.000Z on the same date.
                    var vehicleBody = new
                    {
                        vehicleGroup = "rental",
                        stationRentalPickupId = ZALNODORApp.Store.GetState().SearchState.StationRentalSearchModel.StationRentalPickupId,
                        stationRentalReturnId = ZALNODORApp.Store.GetState().SearchState.StationRentalSearchModel.StationRentalReturnId,
                        pickupDateTime = ZALNODORApp.Store.GetState().SearchState.StationRentalSearchModel.PickupDateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH\\:mm\\:ss.000Z"),
                        returnDateTime = ZALNODORApp.Store.GetState().SearchState.StationRentalSearchModel.ReturnDateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH\\:mm\\:ss.000Z")
                    };
                    // The anonymous object is handed to the action creator as the query for the
                    // group search. Its result arrives through the loading and map streams merged
                    // in MergeUiStates.
                    ZALNODORApp.Store.Dispatch(_vehicleGroupsActionCreator.GetVehicleGroups(vehicleBody, Disposables, true));
                    break;

                case ExtraRangeChanged extraRangeChanged:
                    ZALNODORApp.Store.Dispatch(_vehicleGroupsActionCreator.ChangeRangeExtra(extraRangeChanged.Id, extraRangeChanged.Value));
                    break;

                case ProtectionChanged protectionChanged:
                    ZALNODORApp.Store.Dispatch(_vehicleGroupsActionCreator.ChangeProtection(protectionChanged.ProtectionTitle));
                    break;

                case PayNowClicked _:
                    ZALNODORApp.Store.Dispatch(_vehicleGroupsActionCreator.PayNowChanged());
                    break;

                case ReservationsArrowClicked _:
                    // The list state is emitted before the flag flips. If the flag is false, Open
                    // is sent and the flag becomes true, so the next click sends Close.
                    if (_areReservationsOpen)
                    {
                        _emitterRental.OnNext(new ReservationsListClose());
                    }
                    else
                    {
                        _emitterRental.OnNext(new ReservationsListOpen());
                    }

                    _areReservationsOpen = !_areReservationsOpen;
                    break;

                case ReservationPopupClicked _:
                    // Reads the active reservation's id from the store, so
                    // ReservationState.RentalReservationActive must be set when this popup is
                    // clicked.
                    ZALNODORApp.Store.Dispatch(new RentalReservationSelected(ZALNODORApp.Store.GetState().ReservationState.RentalReservationActive.Id));
                    _emitterRental.OnNext(new ActiveReservationMarked());
                    break;

                case ReservationPopupAfterPaymentClicked _:
                    // Clearing payments first keeps the finished payment from being handled again,
                    // before the popup closes.
                    ZALNODORApp.Store.Dispatch(new ClearPayments());
                    _emitterRental.OnNext(new ReservationPopupClose());
                    break;

                case RentalReservationClicked rentalReservationClicked:
                    ZALNODORApp.Store.Dispatch(new RentalReservationSelected(rentalReservationClicked.Id));
                    break;

                case PayRentalReservationClicked _:
                    // Paypass takes precedence over the primary method. For example, PrimaryMethod
                    // "viva" with Paypass true is paid as "paypass", while Paypass false or null
                    // leaves "viva". The same selection runs when
                    // ReservationInteractor.ReservationForPaying emits.
                    var reservationPrimaryMethod = ZALNODORApp.Store.GetState().ReservationState?.NewReservationForPaying?.Member?.Payment?.PrimaryMethod;
                    var reservationPaypassMethod = ZALNODORApp.Store.GetState().ReservationState?.NewReservationForPaying?.Member?.Payment?.Paypass;
                    if (reservationPaypassMethod == true)
                        reservationPrimaryMethod = "paypass";

                    var reservationForPayingId = ZALNODORApp.Store.GetState().ReservationState?.NewReservationForPaying?.Id;
                    PayReservation(reservationPrimaryMethod, reservationForPayingId);
                    break;

                case CancelReservationClicked _:

                    // The cancel branches are tried in order, and the first match wins. Paypass is
                    // checked first, then primary methods "cardlink" and "viva", and then any
                    // other non-empty method. With an empty method and no paypass, nothing is
                    // dispatched.
                    var cancelPrimaryMethod = ZALNODORApp.Store.GetState().ReservationState?.NewReservationForPaying?.Member?.Payment?.PrimaryMethod;

                    if (ZALNODORApp.Store.GetState().ReservationState != null
                        && ZALNODORApp.Store.GetState().ReservationState.NewReservationForPaying != null
                        && ZALNODORApp.Store.GetState().ReservationState.NewReservationForPaying.Member != null
                        && ZALNODORApp.Store.GetState().ReservationState.NewReservationForPaying.Member.Payment != null
                        && ZALNODORApp.Store.GetState().ReservationState.NewReservationForPaying.Member.Payment.Paypass)
                    {
                        // The Paypass check comes before the primary method is looked at, so a
                        // reservation with Paypass true is cancelled as "paypass" even when its
                        // primary method is "cardlink".
                        ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestReservationCancellation(ZALNODORApp.Store.GetState().ReservationState.NewReservationForPaying.Id, true, _accountManager, Disposables, _searchActionCreator, _vehicleGroupsActionCreator, true, "paypass"));
                        break;
                    }

                    if (ZALNODORApp.Store.GetState().ReservationState != null && ZALNODORApp.Store.GetState().ReservationState.NewReservationForPaying != null && !string.IsNullOrEmpty(cancelPrimaryMethod) && cancelPrimaryMethod.Equals("cardlink"))
                    {
                        // Card-link cancellation starts a payment flow instead of a cancel
                        // request. The reservation id and the bare token build the cancel target,
                        // with -1 used if the id cannot be read.
                        ZALNODORApp.Store.Dispatch(new StartPayment(Constants.Provider.CardLink, ZALNODORApp.Store.GetState()?.ReservationState?.NewReservationForPaying?.Id ?? -1, Constants.CancelCardLink((ZALNODORApp.Store.GetState()?.ReservationState?.NewReservationForPaying?.Id ?? -1).ToString(), _accountManager.GetTokenOnly())));
                        break;
                    }

                    if (ZALNODORApp.Store.GetState().ReservationState != null && ZALNODORApp.Store.GetState().ReservationState.NewReservationForPaying != null && !string.IsNullOrEmpty(cancelPrimaryMethod) && cancelPrimaryMethod.Equals("viva"))
                    {
                        // Viva cancellation starts with an init request. The follow-up cancel call
                        // is dispatched later from the VivaPayNeedsRedirect stream once there is
                        // no redirect HTML.
                        ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestVivaInitCancelation(_accountManager, Disposables, true));
                        break;
                    }

                    if (ZALNODORApp.Store.GetState().ReservationState != null && ZALNODORApp.Store.GetState().ReservationState.NewReservationForPaying != null && !string.IsNullOrEmpty(cancelPrimaryMethod))
                    {
                        // Any other non-empty primary method, such as "paypal", is passed through
                        // unchanged as the method of a plain cancellation request.
                        ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestReservationCancellation(ZALNODORApp.Store.GetState().ReservationState.NewReservationForPaying.Id, true, _accountManager, Disposables, _searchActionCreator, _vehicleGroupsActionCreator, true, cancelPrimaryMethod));
                        break;
                    }
                    break;

                case PayLaterClicked _:
                    ZALNODORApp.Store.Dispatch(new NewRentalReservationMarked());
                    break;
                case SelectEndedReservation _:
                    // Selects the first reservation in the Ended state, if the list is loaded. A
                    // missing list or no ended reservation does nothing.
                    var endedReservation = ZALNODORApp.Store.GetState()?.ReservationState?.RentalReservations?.Result?.FirstOrDefault(x => x.State == Constants.States.Ended);
                    if (endedReservation != null)
                        ZALNODORApp.Store.Dispatch(new RentalReservationSelected(endedReservation.Id));
                    break;

                case ReservationExtendReportClicked _:
                    ZALNODORApp.Store.Dispatch(new RemoveReservationExtendReport());
                    _emitterRental.OnNext(new ReservationPopupClose());
                    break;

                case ExpiredRentalReservationEndClicked _:
                    // Selects the reservation whose rental is still active. The rating flag is
                    // cleared even when no such reservation is found.
                    var rentalReservation = ZALNODORApp.Store.GetState().ReservationState.RentalReservations.Result.FirstOrDefault(x => x.RentalActive);
                    if (rentalReservation != null)
                    {
                        ZALNODORApp.Store.Dispatch(_reservationActionCreator.RentalReservationSelected(rentalReservation.Id));
                    }

                    ZALNODORApp.Store.Dispatch(new NeedRentalRating(false));
                    break;

                case TelephoneClicked _:

                    // Uses the company's emergency number, or an empty string if any part of the
                    // chain is missing. CallCompany is emitted in either case.
                    var phone = ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.Phone?.Emergency is string phoneString ? phoneString : string.Empty;
                    _emitterRental.OnNext(new CallCompany(phone));

                    break;

                case ShowMoreEquipmentsClicked showMoreEquipments:

                    _emitterRental.OnNext(new ShowMoreEquipments(showMoreEquipments.Equipments));
                    break;

                case HideMoreEquipmentsClicked _:

                    _emitterRental.OnNext(new HideMoreEquipments());
                    break;
            }
        }

        /// <summary>
        /// The dispatches below run when this method is called, not when the returned stream is
        /// subscribed. So the user state, error reset, payment clear and Rental tab selection
        /// happen before any state reaches the view.
        /// </summary>
        protected override IObservable<UiState> MergeUiStates()
        {
            ZALNODORApp.Store.Dispatch(_profileActionCreator.ChangeUserState(LoginFrom.MapRental));
            ZALNODORApp.Store.Dispatch(new ResetError());
            ZALNODORApp.Store.Dispatch(new ClearPayments());

            // Without a token, an expired reservation state left from a previous session is ended
            // in the store.
            if (string.IsNullOrEmpty(_accountManager.GetToken()))
            {
                ZALNODORApp.Store.Dispatch(new ExpiredReservationEnded());
            }

            // Initialization is requested only when InitInFlight is exactly false. If the search
            // state is missing, the null result skips the request.
            if (ZALNODORApp.Store.GetState()?.SearchState?.InitInFlight == false)
            {
                ZALNODORApp.Store.Dispatch(AppActionCreator.RequestInitialization(Disposables, true));
            }

            ZALNODORApp.Store.Dispatch(new TabClicked(Tabs.Rental));

            // Country codes are requested only while none are loaded. A missing profile state also
            // leads to the request, because the chain yields null.
            if (ZALNODORApp.Store.GetState()?.ProfileState?.CountryCodes.Result == null)
            {
                ZALNODORApp.Store.Dispatch(_profileActionCreator.RequestCodes(Disposables, true));
            }

            // Collects all error sources into one stream. The payment error sources also clear the
            // vehicle group selection through Do, so a failed payment drops the user back out of
            // the group detail.
            var errorStates = ErrorInteractor.GeofencesErrored
                .Merge(ErrorInteractor.VehicleGroupsErrored)
                .Merge(ErrorInteractor.StationsRentalErrored)
                .Merge(ErrorInteractor.ReservationsRentalErrored)
                .Merge(ErrorInteractor.ReservationCostErrored)
                .Merge(RentalReservationDetailsInteractor.PaymentExpressErrored.Do(_ => ZALNODORApp.Store.Dispatch(_vehicleGroupsActionCreator.SelectVehicleGroupResult(NoneSelected))))
                .Merge(RentalReservationDetailsInteractor.PaypalErrored.Do(_ => ZALNODORApp.Store.Dispatch(_vehicleGroupsActionCreator.SelectVehicleGroupResult(NoneSelected))))
                .Merge(_paymentsInteractor.PaymentErrored.Do(_ => ZALNODORApp.Store.Dispatch(_vehicleGroupsActionCreator.SelectVehicleGroupResult(NoneSelected))))
                .Merge(ErrorInteractor.VivaErrored.Do(state =>
                {
                    // A Viva error that arrives as IdleRentalState does not clear the selection.
                    // Every other state from that source does.
                    if (!(state is IdleRentalState))
                        ZALNODORApp.Store.Dispatch(_vehicleGroupsActionCreator.SelectVehicleGroupResult(NoneSelected));
                }))
                .Merge(RentalReservationDetailsInteractor.PaypassErrored.Do(_ => ZALNODORApp.Store.Dispatch(_vehicleGroupsActionCreator.SelectVehicleGroupResult(NoneSelected))))
                .Merge(ErrorInteractor.ReservationErrored)
                .Merge(RentalReservationDetailsInteractor.CancelErrored);

            // Every source below feeds the same stream. Side effects in Do run once per emitted
            // state and per subscription, so subscribing twice would dispatch twice.
            return AppInteractor.HasSharingState
                .Merge(AppInteractor.IsUserLogged(_accountManager))
                .Merge(AppInteractor.CurrentAppRentalState.Do(state =>
                {
                    switch (state)
                    {
                        // In the lock state, the first ended reservation is selected, and return
                        // leaves this handler. Without one, the break falls out with no dispatch.
                        case RentalLockState _:
                            var reservation = ZALNODORApp.Store.GetState().ReservationState.RentalReservations.Result.FirstOrDefault(x => x.State == Constants.States.Ended);
                            if (reservation != null)
                            {
                                ZALNODORApp.Store.Dispatch(new RentalReservationSelected(reservation.Id));
                                return;
                            }
                            break;
                        case RentalReservationsState _:

                            // Entering the reservations state requests telemetry once. Repeated
                            // polling is started separately by TelemetryRequest.
                            ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestTelemetry(_accountManager, Disposables, true));

                            break;
                    }
                }))
                .Merge(UserLocationInteractor.CheckingPermissions)
                .Merge(UserLocationInteractor.PermissionsState.Do(StartLocationUpdates))
                .Merge(UserLocationInteractor.LocationUpdated.Take(1).Do(state => InitialSearch((state as UserLocationUpdated).Location)))
                .Merge(errorStates)
                .Merge(LoadingInteractor.VehicleGroupsFetching)
                .Merge(LoadingInteractor.ReservationCostFetching)
                .Merge(LoadingInteractor.VehicleGroupReserving)
                .Merge(MapInteractor.Geofences)
                .Merge(MapInteractor.StationsRental)
                .Merge(MapInteractor.StationRentalSelected)
                .Merge(MapInteractor.VehicleGroupSelected)
                .Merge(MapInteractor.StationRentalAfterVehicleGroupsReceivedSelected)
                .Merge(MapInteractor.ReservationCost)
                .Merge(MapInteractor.VehicleGroupToReseveUpdated.Do(vehGroup =>
                {
                    if (string.IsNullOrEmpty(_accountManager.GetToken()))
                    {
                        ZALNODORApp.Store.Dispatch(_vehicleGroupsActionCreator.GetPublicReservationCost((vehGroup as VehicleGroupToReseveUpdated).VehicleGroupToReserve, _accountManager, Disposables, true));
                    } else
                    {
                        ZALNODORApp.Store.Dispatch(_vehicleGroupsActionCreator.GetReservationCost((vehGroup as VehicleGroupToReseveUpdated).VehicleGroupToReserve, _accountManager, Disposables, true));
                    }
                }))
                .Merge(ReservationInteractor.RentalReservations)
                .Merge(ReservationInteractor.ShowSelectedReservation)
                .Merge(RentalReservationDetailsInteractor.VivaPaid.Do(_ => ZALNODORApp.Store.Dispatch(_vehicleGroupsActionCreator.SelectVehicleGroupResult(NoneSelected))))
                .Merge(RentalReservationDetailsInteractor.VivaIsPaying)
                .Merge(ReservationInteractor.ReservationForPaying.Do(reservation =>
                {
                    var reservationPrimaryMethod = ZALNODORApp.Store.GetState().ReservationState?.NewReservationForPaying?.Member?.Payment?.PrimaryMethod;
                    var reservationPaypassMethod = ZALNODORApp.Store.GetState().ReservationState?.NewReservationForPaying?.Member?.Payment?.Paypass;
                    if (reservationPaypassMethod == true)
                        reservationPrimaryMethod = "paypass";

                    var reservationForPayingId = ZALNODORApp.Store.GetState().ReservationState?.NewReservationForPaying?.Id;
                    PayReservation(reservationPrimaryMethod, reservationForPayingId);
                }))
                .Merge(RentalReservationDetailsInteractor.VivaPayNeedsRedirect.Do(chargeToken =>  {
                    // Acts only on Viva charge tokens with empty redirect HTML. ForCancel then
                    // picks the cancel or the payment completion call for the reservation waiting
                    // for payment. A token with redirect HTML causes no dispatch here.
                    if (chargeToken is VivaChargeTokenState charge && string.IsNullOrEmpty(charge.VivaChargeToken.HTMLRedirect))
                    {
                        if (charge.VivaChargeToken.ForCancel)
                        {
                            ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestVivaAfterRedirectCancelation(ZALNODORApp.Store.GetState().ReservationState.NewReservationForPaying.Id, true, _accountManager, Disposables, _searchActionCreator, _vehicleGroupsActionCreator, true));
                        } else
                        {
                            ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequestVivaWalletPaymentAfterRedirect(ZALNODORApp.Store.GetState().ReservationState.NewReservationForPaying.Id, _accountManager, Disposables, true));
                        }
                    }
                }))
                .Merge(RentalReservationDetailsInteractor.PaymentExpressFinished.Do(_ => ZALNODORApp.Store.Dispatch(_vehicleGroupsActionCreator.SelectVehicleGroupResult(NoneSelected))))
                .Merge(RentalReservationDetailsInteractor.PaypalFinished.Do(_ => ZALNODORApp.Store.Dispatch(_vehicleGroupsActionCreator.SelectVehicleGroupResult(NoneSelected))))
                .Merge(_paymentsInteractor.PaymentFinished.Do(_ =>
                {
                    // After a completed payment, the new reservation is marked, the group
                    // selection is cleared and telemetry is requested, in that order.
                    ZALNODORApp.Store.Dispatch(new NewRentalReservationMarked());
                    ZALNODORApp.Store.Dispatch(_vehicleGroupsActionCreator.SelectVehicleGroupResult(NoneSelected));
                    ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestTelemetry(_accountManager, Disposables, true));
                }))
                .Merge(RentalReservationDetailsInteractor.PaypassFinished.Do(_ => ZALNODORApp.Store.Dispatch(_vehicleGroupsActionCreator.SelectVehicleGroupResult(NoneSelected))))
                .Merge(RentalReservationDetailsInteractor.PaymentExpressStarted)
                .Merge(RentalReservationDetailsInteractor.PaypalStarted)
                .Merge(RentalReservationDetailsInteractor.PaypassStarted)
                .Merge(_paymentsInteractor.PaymentStarted)
                .Merge(ReservationInteractor.ReservationMadeActive)
                .Merge(RentalReservationDetailsInteractor.ReservationExtended)
                .Merge(ReservationInteractor.EndingReservation)
                .Merge(ReservationInteractor.ReservationExpiresIn.Skip(1))
                .Merge(ReservationInteractor.VehicleAssigned)
                .Merge(MapInteractor.StationsRentalLoading)
                .Merge(SearchInteractor.LoadingTelemetry)
                .Merge(_emitterRental.AsObservable())
                .Merge(Observable.Return(new ReservationsListClose()))
                .Catch<UiState, Exception>(exception =>
                {
                    return Observable.Return(new ErrorState(ErrorFactory.CreateError(exception)));
                })
                .Do(TelemetryRequest)
                .Do(ResetErrors)
                .Do(_ => {
                    _accountManager.GetToken();
                })
                .ManageThreading();
        }

        /// <summary>
        /// The final condition binds as one &amp;&amp; group, because &amp;&amp; is tighter than
        /// ||. Logged-in states always qualify, and an ErrorState qualifies only if its text is
        /// neither token message and it is not a connection or reservation-expired error. Polling
        /// is then started with 30 only if a token exists.
        /// </summary>
        private void TelemetryRequest(UiState state)
        {
            if (state is UserIsLogged ||
                state is UserIsAutoLogged ||
                state is ErrorState error && error?.Error?.ToString() != TokenExpired && error?.Error?.ToString() != TokenNotFound && !(error.Error is InternetConnectionFailed || error.Error is Core.Domain.Errors.ReservationExpired))
            {
                if (!string.IsNullOrEmpty(_accountManager.GetToken()))
                {
                    ZALNODORApp.Store.Dispatch(_reservationActionCreator.StartTelemetryRequests(30, _accountManager, Disposables, true));
                }
            }
        }

        private void ResetErrors(UiState state)
        {
            // Connection failures and expired reservations stay in the store. Any other ErrorState
            // is reset as soon as it has passed through the stream.
            if (state is ErrorState error && !(error.Error is InternetConnectionFailed || error.Error is Core.Domain.Errors.ReservationExpired))
                ZALNODORApp.Store.Dispatch(new ResetError());
        }

        /// <summary>
        /// Only a Granted permission state starts location updates. Other permission states pass
        /// through to the view unchanged.
        /// </summary>
        private void StartLocationUpdates(UiState state)
        {
            if (state is Granted)
            {
                ZALNODORApp.Store.Dispatch(_userLocationActionCreator.StartLocationUpdates(Disposables));
            }
        }

        private void InitialSearch(Xamarin.Essentials.Location location)
        {
            // Stations are loaded from the public endpoint without a token, and from the
            // account-based endpoint with one.
            if (string.IsNullOrEmpty(_accountManager.GetToken()))
            {
                ZALNODORApp.Store.Dispatch(_stationsActionCreator.PublicRequestStations(Disposables, true));
            }
            else
            {
                ZALNODORApp.Store.Dispatch(_stationsActionCreator.PrivateRequestStations(_accountManager, Disposables, true));
            }
        }

        /// <summary>
        /// Nothing is dispatched for an empty provider, a missing id, an id of -1, or a provider
        /// not in the list. The cardlink case reads the id and builds its target again from the
        /// store's reservation waiting for payment. The other providers use the id that was passed
        /// in.
        /// </summary>
        private void PayReservation(string provider, int? id)
        {
            if (!string.IsNullOrEmpty(provider) && id.HasValue && id.Value != -1)
            {
                switch (provider)
                {
                    case "cardlink":
                        // Card-link payment is started as a StartPayment action carrying the
                        // reservation id and a reserve target built from that id and the bare
                        // token.
                        ZALNODORApp.Store.Dispatch(new StartPayment(Constants.Provider.CardLink, ZALNODORApp.Store.GetState().ReservationState.NewReservationForPaying.Id, Constants.CardLinkEnvReserve(ZALNODORApp.Store.GetState().ReservationState.NewReservationForPaying.Id.ToString(), _accountManager.GetTokenOnly())));
                        break;
                    case "viva":
                        // Viva payment is requested without an id. Its redirect follow-up is
                        // handled in the VivaPayNeedsRedirect stream in MergeUiStates.
                        ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequestVivaNativePayment(_accountManager, Disposables, true));
                        break;
                    case "paypal":
                        ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequestPaypalPayment(id.Value, _accountManager, Disposables, true));
                        break;
                    case "paymentexpress":
                        ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequestPaymentExpressPayment(id.Value, _accountManager, Disposables, true));
                        break;
                    case "paypass":
                        ZALNODORApp.Store.Dispatch(_cardsActionCreator.RequestPaypassPayment(id.Value, _accountManager, Disposables, true));
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
