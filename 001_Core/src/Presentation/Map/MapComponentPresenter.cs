/*
 * Presenter for the sharing map screen, driving a Redux store held in ZALNODORApp.Store. When
 * MergeUiStates is called, it dispatches setup actions and returns one merged stream of UI states
 * built from many interactor streams plus its own _emitter. Each state on that stream then passes
 * through side effects that may start telemetry requests and clear store errors. User events
 * arrive in HandleUiEvents, which reads the current store state and then either dispatches actions
 * (searches, station requests, selection changes, reservations, cancellations) or pushes a UI
 * state straight to _emitter. Throughout, a non-empty token from accountManager selects the
 * logged-in path and an empty one the anonymous path.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Autofac;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.App.UiEvents;
using Core.Domain.Auth;
using static Core.Domain.Auth.UserStates;
using Core.Domain.Errors;
using Core.Domain.Geofences;
using Core.Domain.Location;
using Core.Domain.Profile;
using Core.Domain.Rating;
using Core.Domain.Reservation;
using Core.Domain.Search;
using Core.Domain.Search.VehicleGroups;
using Core.Domain.Stations;
using Core.Domain.Tabs;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.Map.Directions;
using Core.Presentation.Map.Directions.UiEvents;
using Core.Presentation.Map.NavigationBar.UiEvents;
using Core.Presentation.Map.Search.Actions;
using Core.Presentation.Map.Search.UiEvents;
using Core.Presentation.Map.States;
using static Core.Presentation.Map.States.ReservationStates;
using Core.Presentation.Map.Stations.States;
using Core.Presentation.Map.Stations.UiEvents;
using Core.Presentation.Map.Trip.States;
using Core.Presentation.Map.Trip.UiEvents;
using Core.Presentation.Map.UiEvents;
using Core.Presentation.Map.UpdateView.States;
using Core.Presentation.Map.UpdateView.UiEvents;
using Core.Presentation.Map.VehicleCount.Actions;
using Core.Presentation.Map.VehicleCount.States;
using Core.Presentation.Map.VehicleCount.UiEvents;
using Core.Presentation.Map.VehicleView.UiEvents;
using Core.Presentation.MapRental.States.Reservations;
using Core.Presentation.RentalReservationDetails.UiEvents;
using static Core.Presentation.UserLocation.Actions.Locating;
using Core.Presentation.UserLocation.States;
using Core.Presentation.Map.VehicleCount.Interactor;

using Plugin.Permissions;
using VehicleCountInteractor = Core.Presentation.Map.VehicleCount.Interactor.VehicleCountInteractor;
using VehiclesMapVehicleInteractor = Core.Presentation.Map.VehicleView.Interactor.VehicleInteractor;
using SearchBarInteractor = Core.Presentation.Map.Search.Interactor.SearchBarInteractor;
using Plugin.Permissions.Abstractions;
using Redux;
using Xamarin.Essentials;
using Location = Xamarin.Essentials.Location;
using SearchState = Core.Domain.Search.SearchState;


namespace Core.Presentation.Map
{
    /// <summary>
    /// Reads and writes the global store directly instead of holding its own state. States it
    /// creates itself reach the view through _emitter, which is merged into the stream returned by
    /// MergeUiStates.
    /// </summary>
    public class MapComponentPresenter :ComponentPresenter
    {
        /// <summary>
        /// Upper bound for the search radius sent after a camera move. A CameraMoveEnded with
        /// Radius 2500000 is searched with 1000000, while a radius of 800 passes through unchanged.
        /// AddressAsked passes its radius without this cap.
        /// </summary>
        public const int MaxRadius = 1000000;
        /// <summary>
        /// Compared against MarkerClicked.Type to decide whether a tapped marker selects a vehicle
        /// result or a station result.
        /// </summary>
        private const string Vehicle = "vehicle";
        private const string Station = "station";
        /// <summary>
        /// Source of the auth token. Every logged-in versus anonymous decision in this class is a
        /// string.IsNullOrEmpty check on GetToken().
        /// </summary>
        private readonly IAccountManager accountManager;
        private readonly ReservationActionCreator _reservationActionCreator;
        private readonly GeofencesActionCreator _geofencesActionCreator;
        private readonly SearchActionCreator _searchActionCreator;
        private readonly SationsShareActionCreator _stationsActionCreator;
        private readonly UserLocationActionCreator _userLocationActionCreator;
        private readonly ProfileActionCreator _profileActionCreator;
        private readonly VehicleGroupsActionCreator _vehicleGroupsActionCreator;
        private readonly Core.Domain.App.AppActionCreator AppActionCreator;
        /// <summary>
        /// Set from outside. When true, the first location fix does not call InitialSearch. It is
        /// reset to false after that first fix either way, so it affects only one update.
        /// </summary>
        public bool FromFilter { get; set; }

        /// <summary>
        /// These two texts are compared with Error.ToString() in TelemetryRequest. An error state
        /// whose text matches either one does not start telemetry.
        /// </summary>
        public const string TokenNotFound = "Token not found";
        public const string TokenExpired = "Expired token";
        /// <summary>
        /// Sentinel id meaning nothing is selected. It is dispatched to clear a vehicle or station
        /// selection and compared with SelectedId and StationShareSelectedId before searching or
        /// reserving.
        /// </summary>
        private readonly int NoneSelected = -1;

        /// <summary>
        /// Only stores collaborators. No store access happens until MergeUiStates runs.
        /// </summary>
        public MapComponentPresenter(IAccountManager accountManager,
            Core.Domain.App.AppActionCreator appActionCreator,
            ReservationActionCreator reservationActionCreator,
            GeofencesActionCreator geofencesActionCreator,
            SearchActionCreator searchActionCreator,
            SationsShareActionCreator stationsActionCreator,
            ProfileActionCreator profileActionCreator,
            UserLocationActionCreator userLocationActionCreator, VehicleGroupsActionCreator vehicleGroupsActionCreator)
        {
            this.accountManager = accountManager;
            _reservationActionCreator = reservationActionCreator;
            _geofencesActionCreator = geofencesActionCreator;
            _searchActionCreator = searchActionCreator;
            _stationsActionCreator = stationsActionCreator;
            _userLocationActionCreator = userLocationActionCreator;
            _profileActionCreator = profileActionCreator;
            AppActionCreator = appActionCreator;
            _vehicleGroupsActionCreator = vehicleGroupsActionCreator;
        }

        /// <summary>
        /// The dispatches below run synchronously when this method is called, before anyone
        /// subscribes to the returned stream. The store is therefore already reset and initializing
        /// when the first UI state is observed.
        /// </summary>
        protected override IObservable<UiState> MergeUiStates()
        {
            // Records that the user state now comes from the map share screen, ahead of any other
            // setup.
            ZALNODORApp.Store.Dispatch(_profileActionCreator.ChangeUserState(LoginFrom.MapShare));
            ZALNODORApp.Store.Dispatch(new ResetError());
            // Clears any previous vehicle selection so the screen opens with nothing selected.
            ZALNODORApp.Store.Dispatch(_searchActionCreator.SelectSearchResult(NoneSelected));

            // An anonymous user cannot hold a reservation, so any expired-reservation state is
            // ended right away.
            if (string.IsNullOrEmpty(accountManager.GetToken()))
            {
                ZALNODORApp.Store.Dispatch(new ExpiredReservationEnded());
            }

            // This is a nullable comparison. If the state or SearchState is null the result is
            // null rather than false, so initialization is requested only when the store
            // positively reports that none is in flight.
            if (ZALNODORApp.Store.GetState()?.SearchState?.InitInFlight == false)
            {
                ZALNODORApp.Store.Dispatch(AppActionCreator.RequestInitialization(Disposables));
            }
            // Marks the Share tab as active.
            ZALNODORApp.Store.Dispatch(new TabClicked(Tabs.Share));

            // If ProfileState is null the chain yields null, which also equals null, so country
            // codes are requested both when they are missing and when the profile state is absent.
            if (ZALNODORApp.Store.GetState()?.ProfileState?.CountryCodes.Result == null)
                ZALNODORApp.Store.Dispatch(_profileActionCreator.RequestCodes(Disposables));

            // Server errors from geofences, vehicles, stations, reservation and cancellation are
            // folded into one stream, which is merged below like any other state source.
            var serverIssues = Observable.Merge(ErrorInteractor.GeofencesErrored, ErrorInteractor.VehiclesErrored,
                ErrorInteractor.StationsShareErrored, ErrorInteractor.ReservationErrored, ErrorInteractor.CancelReservationErrored);

            // Any emission from any source becomes the next UI state for the view. Order across
            // sources follows emission time only.
            return Observable.Merge(
                    AppInteractor.HasRentalState,
                    AppInteractor.IsUserLogged(accountManager),
                    InitInteractor.NeedsUpdate(accountManager),
                    AppInteractor.CurrentAppShareState,
                    UserLocationInteractor.PermissionsState.Do(StartLocationUpdates),
                    UserLocationInteractor.LocationUpdated.Take(1).Do(state =>
                {
                    if (!FromFilter)
                        InitialSearch(state.As<UserLocationUpdated>().Location);
                    FromFilter = false;
                }),
                    Core.Presentation.Map.VehicleCount.Interactor.VehicleCountInteractor.IsOpen,
                    VehicleCountInteractor.Count,
                    MapInteractor.Geofences,
                    MapInteractor.Vehicles,
                    MapInteractor.StationsShare,
                    MapInteractor.StationShareSelected,
                    MapInteractor.VehicleSelected,
                    VehiclesMapVehicleInteractor.IsOpen,
                    serverIssues,
                    MapInteractor.FiltersOn,
                    SearchBarInteractor.IsOpen,
                    SearchBarInteractor.Reversing,
                    SearchBarInteractor.PlacemarkFound,
                    SearchBarInteractor.UnknownPlacemark,
                    SearchBarInteractor.PlacesOpen,
                    SearchBarInteractor.Place,
                    ReservationInteractor.ReservingVehicle,
                    ReservationInteractor.ReservationReportReceived,
                    ReservationInteractor.CancelReservation,
                    ReservationInteractor.CancelReservationVivaRedirect,
                    MapInteractor.Searching,
                    ReservationInteractor.RentalReservations,
                    ReservationInteractor.EndingReservation,
                    ReservationInteractor.ReservationExpiresIn.Skip(1)
                        .SkipWhile(result => result.As<ReservationWillExpireIn>().ExpiresIn == ExpiringSteps.NoNotice),
                    ReservationInteractor.ShowSelectedReservation,
                    _emitter.AsObservable()
                )
                .Catch((Exception exception) =>
                    Observable.Return(new States.ErrorState(ErrorFactory.CreateError(exception))))
                .Do(TelemetryRequest) // start telemetry request, but only if the user is logged in the app
                .Do(ResetErrors)
                .Do(_ => { var token = accountManager.GetToken(); })
                .ManageThreading();
        }

        /// <summary>
        /// Any error state except an internet failure or an expired reservation dispatches
        /// ResetError right after it is emitted, so the store error is cleared once the view has
        /// it. Those two kinds stay in the store.
        /// </summary>
        private void ResetErrors(UiState state)
        {
            var errorState = state as States.ErrorState;
            if (errorState != null && !(errorState.Error is InternetConnectionFailed ||
                                        errorState.Error is Core.Domain.Errors.ReservationExpired))
                ZALNODORApp.Store.Dispatch(new ResetError());
        }

        /// <summary>
        /// States other than UserIsLogged and UserIsAutoLogged return early unless they are an
        /// ErrorState whose error is not one of: token expired, token not found, internet failure,
        /// or reservation expired. For example, a NormalState returns at once, while a generic
        /// server error with a token present continues. The non-empty token check then decides
        /// whether StartTelemetryRequests is dispatched.
        /// </summary>
        private void TelemetryRequest(UiState state)
        {
            if (!(state is UserIsLogged || state is UserIsAutoLogged))
            {
                var errorState = state as States.ErrorState;
                if (errorState == null || (errorState?.Error?.ToString() == TokenExpired) ||
                    (errorState?.Error?.ToString() == TokenNotFound) || errorState.Error is InternetConnectionFailed ||
                    errorState.Error is Core.Domain.Errors.ReservationExpired)
                    return;
            }

            if (!string.IsNullOrEmpty(accountManager.GetToken()))
            {
                ZALNODORApp.Store.Dispatch(_reservationActionCreator.StartTelemetryRequests(60, accountManager, Disposables));
            }
        }

        /// <summary>
        /// Done the first time with the user location
        /// </summary>
        void InitialSearch(Location location)
        {
        }

        /// <summary>
        /// Start the location updates
        /// </summary>
        /// <param name="state">State.</param>
        private void StartLocationUpdates(UiState state)
        {
            // Only Granted starts updates. Other permission states pass through the stream without
            // any dispatch.
            if (state is Granted)
            {
                ZALNODORApp.Store.Dispatch(_userLocationActionCreator.StartLocationUpdates(Disposables));
            }
        }


        /// <summary>
        /// Handles the UI events.
        /// </summary>
        /// <param name="uiEvent">User Event.</param>
        protected override void HandleUiEvents(UiEvent uiEvent)
        {
            // Events are matched by runtime type. An event with no matching case is ignored.
            switch (uiEvent)
            {
                // Selects the first rental reservation marked RentalActive, if there is one, and
                // then clears the rental-rating flag. It reads RentalReservations.Result without a
                // null check, so it expects the store to hold a result here.
                case ExpiredRentalReservationEndClicked _:
                    var firstReservationActive =
                        ZALNODORApp.Store.GetState().ReservationState.RentalReservations.Result.FirstOrDefault(
                            x => x.RentalActive);
                    if (firstReservationActive != null)
                        ZALNODORApp.Store.Dispatch(
                            _reservationActionCreator.RentalReservationSelected(firstReservationActive.Id));
                    ZALNODORApp.Store.Dispatch(new NeedRentalRating(false));
                    break;

                // Requesting permission feeds UserLocationInteractor.PermissionsState, which in
                // turn starts location updates through StartLocationUpdates.
                case OnMapReady _:
                    ZALNODORApp.Store.Dispatch(_userLocationActionCreator.RequestPermission(Disposables));             

                    // Get geoFences from API
                    ZALNODORApp.Store.Dispatch(_geofencesActionCreator.RequestGeofences(true, Disposables));

                    break;

                // Marks permissions as being checked before the app's system settings page is
                // opened through Plugin.Permissions.
                case OpenSettingsClicked _:
                    ZALNODORApp.Store.Dispatch(new CheckingPermissions());
                    CrossPermissions.Current.OpenAppSettings();

                    break;

                // Toggles the vehicle count view. Its open state and count reach the view through
                // VehicleCountInteractor.
                case VehicleCountClicked _:
                    ZALNODORApp.Store.Dispatch(new ChangeVehicleCount());
                    break;

                //Search
                case SearchClicked _:
                    // Toggles the search bar, whose open state comes back through
                    // SearchBarInteractor.IsOpen.
                    ZALNODORApp.Store.Dispatch(new Search.Actions.ChangeSearchBar());
                    break;

                // Reverse-geocodes the picked point, then loads stations and searches vehicles
                // around it. Coordinates are narrowed from double to float, and the radius is sent
                // exactly as given.
                case AddressAsked addressAsked:
                    ZALNODORApp.Store.Dispatch(
                        _searchActionCreator.FindLocation(addressAsked.Latitude, addressAsked.Longitude, Disposables));
                    if (string.IsNullOrEmpty(accountManager.GetToken())) //if user is not logged
                    {
                        ZALNODORApp.Store.Dispatch(_stationsActionCreator.PublicRequestStations(Disposables));
                        ZALNODORApp.Store.Dispatch(_searchActionCreator.PublicSearch(new SearchTerms
                        {
                            Longitude = (float) addressAsked.Longitude,
                            Latitude = (float) addressAsked.Latitude,
                            Radius = addressAsked.Radius
                        }, Disposables));
                    }
                    else //if the user is logged in
                    {
                        ZALNODORApp.Store.Dispatch(_stationsActionCreator.PrivateRequestStations(accountManager,
                            Disposables));
                        ZALNODORApp.Store.Dispatch(_searchActionCreator.Search(new SearchTerms
                        {
                            Longitude = (float) addressAsked.Longitude,
                            Latitude = (float) addressAsked.Latitude,
                            Radius = addressAsked.Radius
                        }, accountManager, Disposables));
                    }

                    break;

                // Opens the places list, whose state returns through
                // SearchBarInteractor.PlacesOpen.
                case SearchBarClicked _:
                    ZALNODORApp.Store.Dispatch(new OpenPlaces());
                    break;

                // The picked place is stored and surfaces through SearchBarInteractor.Place.
                case PlacePicked placePicked:
                    ZALNODORApp.Store.Dispatch(new PickPlace(placePicked.Place));
                    break;

                // Normal State
                case MapClicked _:
                {
                    var reservationLoading = ZALNODORApp.Store.GetState()?.ReservationState?.Loading;
                    // Loading is a nullable bool, so a missing reservation state counts as not
                    // loading.
                    if (reservationLoading == true) return;

                    var vehicleDetails = ZALNODORApp.Store.GetState()?.AppUiState?.UiShareState as States.VehicleDetailsState;
                    if (vehicleDetails != null && vehicleDetails != null)
                    {
                        ZALNODORApp.Store.Dispatch(_searchActionCreator.SelectSearchResult(NoneSelected));
                        _emitter.OnNext(new StationJustClosed());
                    }

                    // State is read again after the earlier dispatch, so this check sees whatever
                    // that dispatch produced.
                    var vehicleNormalState = ZALNODORApp.Store.GetState()?.AppUiState?.UiShareState as States.NormalState;
                    if (vehicleNormalState != null && vehicleNormalState != null)
                    {
                        ZALNODORApp.Store.Dispatch(new HidePlaces());
                    }

                    break;
                }
                // && binds tighter than ||, so the test means: normal state, or vehicle details,
                // or (trip state and a station marker). During a trip, a tapped vehicle marker
                // selects nothing, while a station marker selects that station.
                case MarkerClicked marker:
                    var state = ZALNODORApp.Store.GetState()?.AppUiState?.UiShareState;
                    var asNormal = state as States.NormalState;
                    if (asNormal != null && asNormal != null || (state as States.VehicleDetailsState) != null || (state as States.TripState) != null && marker.Type == Station)
                    {
                        if (marker.Type == Station)
                            ZALNODORApp.Store.Dispatch(_searchActionCreator.SelectSearchStationResult(marker.Id));
                        else if (marker.Type == Vehicle)
                            ZALNODORApp.Store.Dispatch(_searchActionCreator.SelectSearchResult(marker.Id));
                    }

                    break;

                // A camera position of exactly (0, 0) is ignored. Otherwise the camera location is
                // stored first, before any search.
                case CameraMoveEnded item:
                    if (item.Latitude == 0 && item.Longitude == 0) return;
                    ZALNODORApp.Store.Dispatch(new CameraLocationUpdateReceived (new Location(item.Latitude, item.Longitude)));

                    // A new search runs only when neither a vehicle nor a station is selected, so
                    // panning while a detail view is open does not replace the results. If
                    // SearchState is null, both comparisons are false and no search runs.
                    if (ZALNODORApp.Store.GetState()?.SearchState?.SelectedId == NoneSelected && ZALNODORApp.Store.GetState()?.SearchState?.StationShareSelectedId == NoneSelected)
                    {
                        ZALNODORApp.Store.Dispatch(_searchActionCreator.FindLocation(item.Latitude, item.Longitude,
                            Disposables));
                        // Same split as AddressAsked: the public endpoints are used without a
                        // token, and the private ones use accountManager.
                        if (string.IsNullOrEmpty(accountManager.GetToken())) //if user is not logged
                        {
                            ZALNODORApp.Store.Dispatch(_stationsActionCreator.PublicRequestStations(Disposables));
                            ZALNODORApp.Store.Dispatch(_searchActionCreator.PublicSearch(new SearchTerms
                            {
                                Longitude = (float) item.Longitude,
                                Latitude = (float) item.Latitude,
                                Radius = item.Radius > MaxRadius ? MaxRadius : item.Radius
                            }, Disposables));
                        }
                        else //if the user is logged in
                        {
                            ZALNODORApp.Store.Dispatch(_stationsActionCreator.PrivateRequestStations(accountManager,
                                Disposables));
                            ZALNODORApp.Store.Dispatch(_searchActionCreator.Search(new SearchTerms
                            {
                                Longitude = (float) item.Longitude,
                                Latitude = (float) item.Latitude,
                                Radius = item.Radius > MaxRadius ? MaxRadius : item.Radius
                            }, accountManager, Disposables));
                        }
                    }

                    
                    break;

                // Vehicles is an int?, and a null count compared with > 0 gives false. Filters
                // open only when results exist or a filter is already set. With 0 vehicles and an
                // empty filter, nothing happens.
                case FilterClicked filterClicked:
                    var vehicles = ZALNODORApp.Store.GetState()?.SearchState?.Vehicles?.Result?.Count;
                    if (vehicles > 0 ||
                        ZALNODORApp.Store.GetState()?.SearchState?.Filter?.IsEmpty == false)
                        _emitter?.OnNext(new ShowFilters(filterClicked.Latitude, filterClicked.Longitude,
                            filterClicked.RadiusOnFilterClick));
                    break;

                case CloseFilterClicked closeFilterClicked:
                    // Passes back the camera position and radius from the event, so the view can
                    // act on the area it had when filters closed.
                    _emitter?.OnNext(new HideFilters(closeFilterClicked.Latitude, closeFilterClicked.Longitude, closeFilterClicked.RadiusOnFilterClick));
                    break;

                // Shows the user's location directly through the emitter, with no store change.
                case LocationClicked _:
                    _emitter.OnNext(new ShowUserLocationState());
                    break;

                // Login is shown only when both the profile user token and the stored token are
                // empty. Either one being present opens the profile.
                case ProfileClicked _:
                    if (string.IsNullOrEmpty(ZALNODORApp.Store.GetState().ProfileState.User.Result?.Token) &&
                        string.IsNullOrEmpty(accountManager.GetToken()))
                        _emitter.OnNext(new ShowLogin());
                    else
                        _emitter.OnNext(new ShowProfile());
                    break;

                // Moves the selection to the previous vehicle in the result order. With ids [7, 9,
                // 12] and 9 selected, index 1 gives index 0, so 7 is selected. At the first item,
                // or when the id is not found (FindIndex returns -1), the index drops below 0 and
                // the selection stays.
                case StartArrowClicked _:
                    int? id = ZALNODORApp.Store.GetState()?.SearchState?.SelectedId;
                    var vehicleItems = ZALNODORApp.Store.GetState()?.SearchState?.Vehicles?.Result;
                    if (vehicleItems != null && id.HasValue && id.Value > -1)
                    {
                        var indexSelected = vehicleItems.FindIndex(veh => veh.Id == id);

                        if (indexSelected - 1 < 0 || indexSelected - 1 >= vehicleItems.Count)
                            break;

                        var previusId = vehicleItems[indexSelected - 1].Id;
                        ZALNODORApp.Store.Dispatch(_searchActionCreator.SelectSearchResult(previusId));
                    }

                    break;

                // Moves the selection to the next vehicle. With ids [7, 9, 12] and 12 selected,
                // index 2 plus 1 equals Count 3, so nothing changes. If the selected id is not in
                // the list, FindIndex gives -1, so index 0 (the first vehicle) is selected.
                case EndArrowClicked _:

                    int? currentId = ZALNODORApp.Store.GetState()?.SearchState?.SelectedId;
                    var vehicleItems2 = ZALNODORApp.Store.GetState()?.SearchState?.Vehicles?.Result;
                    if (vehicleItems2 != null && currentId.HasValue && currentId.Value > -1)
                    {
                        var indexSelected = vehicleItems2.FindIndex(veh => veh.Id == currentId);

                        if (indexSelected + 1 >= vehicleItems2.Count)
                            break;

                        var nextId = vehicleItems2[indexSelected + 1].Id;
                        ZALNODORApp.Store.Dispatch(_searchActionCreator.SelectSearchResult(nextId));
                    }

                    break;

                // Toggles the extra info section of the vehicle details.
                case VehicleInfoArrowClicked _:
                    ZALNODORApp.Store.Dispatch(new VehicleView.Actions.ChangeVehicleDetailsInfo());
                    break;

                // Anonymous users are sent to login. Logged-in users reserve the selected vehicle,
                // and nothing happens when no vehicle is selected.
                case ReserveClicked _:
                    if (string.IsNullOrEmpty(accountManager.GetToken()))
                    {
                        _emitter.OnNext(new ShowLogin());
                    }
                    else
                    {
                        int vehicleId = ZALNODORApp.Store.GetState()?.SearchState?.SelectedId ?? NoneSelected;
                        if (vehicleId == NoneSelected) break;
                        ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestReservation(new ReservationRequest
                        {
                            StartTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.000Z",
                                CultureInfo.InvariantCulture),
                            VehicleId = vehicleId,
                            Timezone = accountManager.GetTimezone()
                        }, accountManager, Disposables));
                    }

                    break;

                // Scrolling the vehicle carousel to rest makes the vehicle shown the selected one.
                case ScrollVehicleEnded scrollEnded:
                    ZALNODORApp.Store.Dispatch(_searchActionCreator.SelectSearchResult(scrollEnded.Vehicle.Id));
                    break;

                // Selecting a vehicle inside station details uses the same vehicle selection as a
                // map marker.
                case StationVehicleSelected stationVehicleSelected:
                    ZALNODORApp.Store.Dispatch(_searchActionCreator?.SelectSearchResult(stationVehicleSelected.Vehicle.Id));
                    break;

                // Clears the station selection and tells the view the station panel has just
                // closed.
                case CloseStationDetailsClicked _:
                    ZALNODORApp.Store.Dispatch(_searchActionCreator?.SelectSearchStationResult(NoneSelected));
                    _emitter.OnNext(new StationJustClosed());
                    break;

                // Branches are tried in order: Paypass cancels at once with method "paypass";
                // "cardlink" only emits CancellingReservation(true); "viva" starts the two-step
                // cancellation that VivaCancelAfterRedirect finishes; any other non-empty method
                // cancels with that method's name. With no reservation id, or with an empty method
                // and no Paypass, nothing is dispatched.
                case CancelReservationClicked _:
                    // Becomes empty when any link in the chain is null, which rules out the last
                    // three branches.
                    var primaryPaymentMethod = ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation?.Member?.Payment?.PrimaryMethod ?? String.Empty;
                    if (ZALNODORApp.Store.GetState().ReservationState != null &&
                        ZALNODORApp.Store.GetState().ReservationState.ReservationId != null && 
                        ZALNODORApp.Store.GetState().ReservationState.ReservationReport != null &&
                        ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation != null && 
                        ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Member != null &&
                        ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Member.Payment != null && 
                        ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Member.Payment.Paypass)
                    {
                        ZALNODORApp.Store.Dispatch(
                            _reservationActionCreator.RequestReservationCancellation(
                                ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Id, false,
                                accountManager, Disposables, _searchActionCreator, _vehicleGroupsActionCreator, true, "paypass"));
                    }     
                    else if (ZALNODORApp.Store.GetState().ReservationState != null &&
                            ZALNODORApp.Store.GetState().ReservationState.ReservationId != null && !string.IsNullOrEmpty(primaryPaymentMethod) && primaryPaymentMethod.Equals("cardlink") )
                    {
                        _emitter.OnNext(new CancellingReservation(true));                       
                    }                                                  
                    else if (ZALNODORApp.Store.GetState().ReservationState != null &&
                             ZALNODORApp.Store.GetState().ReservationState.ReservationId != null &&
                             !string.IsNullOrEmpty(primaryPaymentMethod) &&primaryPaymentMethod.Equals("viva"))
                    {
                        ZALNODORApp.Store.Dispatch(_reservationActionCreator.RequestVivaInitCancelation(accountManager, Disposables));
                    }
                    else if (ZALNODORApp.Store.GetState().ReservationState != null &&
                             ZALNODORApp.Store.GetState().ReservationState.ReservationId != null &&
                            ! string.IsNullOrEmpty(primaryPaymentMethod))
                    ZALNODORApp.Store.Dispatch(
                        _reservationActionCreator.RequestReservationCancellation(
                            ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Id, false,
                            accountManager, Disposables, _searchActionCreator, _vehicleGroupsActionCreator, true, primaryPaymentMethod));
                    break;
                // Second step of the viva cancellation, after the redirect. It reads the
                // reservation id straight from the report, so the report is expected to be
                // present.
                case VivaCancelAfterRedirect _:
                    ZALNODORApp.Store.Dispatch(
                        _reservationActionCreator.RequestVivaAfterRedirectCancelation(
                            ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Id, false,
                            accountManager, Disposables, _searchActionCreator, _vehicleGroupsActionCreator, true));
                    break;
                // Sends the view back to the live price display.
                case BackToLivePriceClicked _:
                    _emitter.OnNext(new ShowLivePrice());
                    break;
                // Asks the view to open the app store.
                case GoToStoreClicked _:
                    _emitter.OnNext(new GoToStore());
                    break;
                // Finds the selected vehicle in the search results and shows its pricing model.
                // The currency code from the company info is converted with ToCurrencySymbol. When
                // no code is set, the fixed ("€", true) pair is used instead. Nothing is shown if
                // the vehicle or its pricing model is missing.
                case PriceDetailsOfVehicleClicked _:

                    Vehicle selectedVehicle = ZALNODORApp.Store.GetState().SearchState.Vehicles.Result.FirstOrDefault(v => v.Id == ZALNODORApp.Store.GetState().SearchState.SelectedId);
                    var currencyCode = ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.Currency ?? String.Empty;

                    if (selectedVehicle != null && selectedVehicle.PricingModel != null)
                    {
                        var currencySymbol = (!String.IsNullOrEmpty(currencyCode)) ? currencyCode.ToCurrencySymbol() : ("€", true);
                        _emitter.OnNext(new ShowPriceDetails(selectedVehicle.PricingModel, currencySymbol));
                    }
                    break;
                // Same as above, but the vehicle is chosen by the event's Id rather than by the
                // current selection. It is still looked up in the main search results list.
                case PriceDetailsOfVehicleInStationClicked priceDetails:

                    Vehicle stationVehicle = ZALNODORApp.Store.GetState().SearchState.Vehicles.Result.FirstOrDefault(v => v.Id == priceDetails.Id);
                    var stationCurrencyCode = ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.Currency ?? String.Empty;

                    if (stationVehicle != null && stationVehicle.PricingModel != null)
                    {
                        var stationCurrencySymbol = (!String.IsNullOrEmpty(stationCurrencyCode)) ? stationCurrencyCode.ToCurrencySymbol() : ("€", true);
                        _emitter.OnNext(new ShowPriceDetails(stationVehicle.PricingModel, stationCurrencySymbol));
                    }
                    break;
                // Closes the price details panel.
                case ClosePriceDetailsOfVehicleClicked _:
                    _emitter.OnNext(new HidePriceDetails());
                    break;
            }
        }

    }
}
