/*
 * Turns the application store into observable UI streams. Each property maps the current AppState
 * to a value, drops repeats with DistinctUntilChanged and ends with ManageThreading.
 * ResolveShareReservationStage and ResolveRentalReservationStage reduce the state to a stage enum,
 * and the private Map methods turn a stage into a UiState. CurrentAppShareState and
 * CurrentAppRentalState also dispatch that UiState back into the store, where AppUiStateReducer
 * saves it. IsUserLogged combines the account manager's login stream with profile data and face ID
 * flags. The properties are expression-bodied, so each read builds a new pipeline.
 */
#nullable enable

namespace Core.Domain.App {
    using System;
    using System.Linq;
    using System.Reactive.Linq;
    using Core;
    using Core.Data.DTO;
    using Core.Domain.Auth;
    using Core.Domain.Reservation;
    using Core.Extensions;
    using Core.Presentation.Base;
    using Core.Presentation.Map.States;
    using Core.Presentation.MapRental.States;
    using Core.Presentation.RentalReservationDetails.UiStates;

    public static class AppInteractor {
        /// <summary>
        /// The null-conditional chain gives null until company settings are present; Where drops
        /// those values, so subscribers get only a real bool, and only when it changes.
        /// </summary>
        public static IObservable<bool> RegisterHasDocuments =>
            ZALNODORApp.Store
                .Select(store => store.CompanyState?.Company?.Settings?.DocumentsOnRegistration)
                .Where(state => state.HasValue)
                .Select(state => state.Value)
                .DistinctUntilChanged(state => state)
                .ManageThreading();

        /// <summary>
        /// Emits the share stage only when it differs from the previous one, with no side effect,
        /// unlike CurrentAppShareState.
        /// </summary>
        public static IObservable<ShareReservationStage> ShareReservationState =>
            ZALNODORApp.Store
                .Select(ResolveShareReservationStage)
                .DistinctUntilChanged(stage => stage)
                .ManageThreading();

        /// <summary>
        /// DistinctUntilChanged runs on the raw bool before wrapping, so a new ShowRentalState is
        /// built only when rental support changes, not on every store update.
        /// </summary>
        public static IObservable<UiState> HasRentalState =>
            ZALNODORApp.Store
                .Select(store =>
                    store.CompanyState.Company.Info.RentalSupport
                )
                .DistinctUntilChanged()
                .Select<bool, UiState>(hasRental =>
                    new ShowRentalState(hasRental)
                )
                .ManageThreading();

        /// <summary>
        /// Same pattern as HasRentalState, applied to sharing support.
        /// </summary>
        public static IObservable<UiState> HasSharingState =>
            ZALNODORApp.Store
                .Select(store =>
                    store.CompanyState.Company.Info.SharingSupport
                )
                .DistinctUntilChanged()
                .Select<bool, UiState>(hasSharing =>
                    new ShowSharingState(hasSharing)
                )
                .ManageThreading();

        public static IObservable<RentalReservationStage> RentalReservationState =>
            ZALNODORApp.Store
                .Select(ResolveRentalReservationStage)
                .DistinctUntilChanged(stage => stage)
                .ManageThreading();

        /// <summary>
        /// The Do step dispatches SetShareState for each new stage, and AppUiStateReducer stores it
        /// as UiShareState. Each subscription runs its own Do, so two subscribers dispatch twice.
        /// The stage reads only ReservationState and SearchState, so the store update caused by the
        /// dispatch resolves to the same stage unless those slices also change, and
        /// DistinctUntilChanged drops it.
        /// </summary>
        public static IObservable<UiState> CurrentAppShareState =>
            ZALNODORApp.Store
                .Select(ResolveShareReservationStage)
                .DistinctUntilChanged(stage => stage)
                .Select(MapShareStageToState)
                .Do(
                    state => ZALNODORApp.Store.Dispatch(new Actions.SetShareState(state))
                )
                .ManageThreading();

        /// <summary>
        /// Rental counterpart of CurrentAppShareState: it dispatches SetRentalState, which
        /// AppUiStateReducer stores as UiRentalState.
        /// </summary>
        public static IObservable<UiState> CurrentAppRentalState =>
            ZALNODORApp.Store
                .Select(ResolveRentalReservationStage)
                .DistinctUntilChanged(stage => stage)
                .Select(MapRentalStageToState)
                .Do(
                    state => ZALNODORApp.Store.Dispatch(new Actions.SetRentalState(state))
                )
                .ManageThreading();

        /// <summary>
        /// Emits only when LoginState.CurrentState changes; each emission reads account data and
        /// the store at that moment.
        /// </summary>
        public static IObservable<UiState> IsUserLogged(IAccountManager accountManager) =>
            accountManager.HasToken
                .DistinctUntilChanged(has => has.CurrentState)
                .Select<LoginState, UserStates>(has => {
                    // Taken from a store snapshot, so a later change to LoginFrom alone does not
                    // trigger a new emission here.
                    Core.Domain.Profile.LoginFrom loginFrom =
                        ZALNODORApp.Store.GetState().ProfileState.LoginFrom;

                    // When both email and token are empty the result is UserNotLogged, whatever
                    // the LoginState says.
                    if(string.IsNullOrEmpty(accountManager.GetEmail()) &&
                        string.IsNullOrEmpty(accountManager.GetToken()))
                        return new UserStates.UserNotLogged();

                    // SetupNow needs a non-empty device user email equal to the account email,
                    // GetHasFaceId true and GetHasAlreadyFaceId false. The same email match with
                    // GetHasFaceId false gives SetupLater. Any mismatch or empty device email
                    // gives AlreadySetup.
                    UserPromptForFaceId faceIdType = UserPromptForFaceId.AlreadySetup;

                    if(!string.IsNullOrEmpty(accountManager.GetEmailFromDeviceUser()) &&
                       string.Equals(accountManager.GetEmail(), accountManager.GetEmailFromDeviceUser()) &&
                       accountManager.GetHasFaceId() &&
                       !accountManager.GetHasAlreadyFaceId()
                    )
                        faceIdType = UserPromptForFaceId.SetupNow;
                    else if(!string.IsNullOrEmpty(accountManager.GetEmailFromDeviceUser()) &&
                            string.Equals(accountManager.GetEmail(), accountManager.GetEmailFromDeviceUser()) &&
                            !accountManager.GetHasFaceId())
                        faceIdType = UserPromptForFaceId.SetupLater;

                    else
                        faceIdType = UserPromptForFaceId.AlreadySetup;

                    var language = accountManager.GetUserLanguage().ToLanguage();

                    // Only Logged carries the password and face ID choice; AutoLogged keeps just
                    // loginFrom and language; any other LoginState becomes UserNotLogged.
                    return has switch {
                        Logged logged => new UserStates.UserIsLogged(
                            faceIdType, 
                            logged.Password, 
                            loginFrom,
                            language
                        ),
                        AutoLogged _ => new UserStates.UserIsAutoLogged(
                            loginFrom, 
                            language
                        ),
                        _ => new UserStates.UserNotLogged()
                    };
                });

        /// <summary>
        /// NeedsVerification and NeedsUnlocking both map to the same ReservationState. Payment has
        /// no case, so it falls to IdleShareState like any unlisted stage.
        /// </summary>
        private static UiState MapShareStageToState(ShareReservationStage stage) =>
            stage switch {
                ShareReservationStage.InitSearchState => new InitSearchState(),
                ShareReservationStage.NormalState => new NormalState(),
                ShareReservationStage.VehicleDetailsState => new VehicleDetailsState(),
                ShareReservationStage.StationDetailsStateOnTrip => new StationDetailsStateOnTrip(),
                ShareReservationStage.StationDetailsState => new StationDetailsState(),
                ShareReservationStage.NeedsVerification => new Core.Presentation.Map.States.ReservationState(),
                ShareReservationStage.NeedsUnlocking => new Core.Presentation.Map.States.ReservationState(),
                ShareReservationStage.NeedsLocking => new LockingState(),
                ShareReservationStage.OnTrip =>
                    new TripState(ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport),
                _ => new IdleShareState()
            };

        /// <summary>
        /// Every stage ResolveRentalReservationStage can return has a case here; the default covers
        /// any other enum value.
        /// </summary>
        private static UiState MapRentalStageToState(RentalReservationStage stage) =>
            stage switch {
                RentalReservationStage.NormalState => new Core.Presentation.Map.Stations.States.NormalRentalState(),
                RentalReservationStage.StationDetailState => new Core.Presentation.Map.Stations.States.StationRentalSelectedState(),
                RentalReservationStage.VehicleGroupDetailState => new VehicleGroupSelectedState(),
                RentalReservationStage.VehicleGroupResultsState => new VehicleGroupsInStationReceived(),
                RentalReservationStage.NormalStateWithReservations => new RentalReservationsState(),
                RentalReservationStage.LockState => new RentalLockState(),
                _ => new IdleRentalState()
            };

        /// <summary>
        /// -1 in SearchState ids means nothing is selected. With no report or no reservation, a
        /// vehicle selection wins over a station selection, then NormalState. OnTrip or Unknown
        /// ignores SelectedId and checks only the station. Example: state Booked with SelectedId 5
        /// gives NeedsVerification, because the selection is not consulted. PaymentFailed with an
        /// empty UnlockTime gives NeedsLocking, otherwise Payment.
        /// </summary>
        public static ShareReservationStage ResolveShareReservationStage(AppState appState) {
            // Each nested if chain without braces ends in its own else, so each following else if
            // binds to the outer test.
            if(appState.ReservationState.ReservationReport == null)
                if(appState.SearchState.SelectedId != -1)
                    return ShareReservationStage.VehicleDetailsState;
                else if(appState.SearchState.StationShareSelectedId != -1)
                    return ShareReservationStage.StationDetailsState;
                else
                    return ShareReservationStage.NormalState;
            else if(appState.ReservationState.ReservationReport.Reservation == null)
                if(appState.SearchState.SelectedId != -1)
                    return ShareReservationStage.VehicleDetailsState;
                else if(appState.SearchState.StationShareSelectedId != -1)
                    return ShareReservationStage.StationDetailsState;
                else
                    return ShareReservationStage.NormalState;
            else if(appState.ReservationState.ReservationReport.Reservation.State == Constants.States.OnTrip ||
                    appState.ReservationState.ReservationReport.Reservation.State == Constants.States.Unknown)
                if(appState.SearchState.StationShareSelectedId != -1) {
                    return ShareReservationStage.StationDetailsStateOnTrip;
                } else {
                    return ShareReservationStage.OnTrip;
                }
            else
                return appState.ReservationState.ReservationReport.Reservation.State switch {
                    Constants.States.Booked => ShareReservationStage.NeedsVerification,
                    Constants.States.Verified => ShareReservationStage.NeedsUnlocking,
                    Constants.States.Paid => ShareReservationStage.NeedsLocking,
                    Constants.States.PaymentFailed => string.IsNullOrEmpty(
                        appState.ReservationState.ReservationReport.Reservation.ReservationInformation.UnlockTime)
                            ? ShareReservationStage.NeedsLocking
                            : ShareReservationStage.Payment,
                    _ => appState.SearchState.SelectedId != -1
                        ? ShareReservationStage.VehicleDetailsState
                        : appState.SearchState.StationShareSelectedId != -1
                            ? ShareReservationStage.StationDetailsState
                            : ShareReservationStage.NormalState,
                };
        }

        /// <summary>
        /// The checks run in a fixed priority and the first match wins. Example:
        /// VehicleGroupSelectedId 3 plus an ended reservation gives VehicleGroupDetailState, not
        /// LockState.
        /// </summary>
        public static RentalReservationStage ResolveRentalReservationStage(AppState appState) {
            if(appState.SearchState.VehicleGroupSelectedId != -1)
                return RentalReservationStage.VehicleGroupDetailState;

            if(appState.SearchState.VehicleGroupsReceived)
                return RentalReservationStage.VehicleGroupResultsState;

            if(appState.SearchState.StationRentalSearchModel.StationRentalPickupId != -1)
                return RentalReservationStage.StationDetailState;

            // An ended selected reservation gives LockState even when the reservations list is
            // empty or null.
            if (appState.ReservationState.SelectedRentalReservation != null && 
                appState.ReservationState.SelectedRentalReservation.State == Constants.States.Ended) 
                return RentalReservationStage.LockState;

            // A null or empty Result falls through to NormalState; otherwise any ended reservation
            // outranks NormalStateWithReservations.
            if (appState.ReservationState.RentalReservations.Result != null && 
                appState.ReservationState.RentalReservations.Result.Count > 0) {
                if (appState.ReservationState.RentalReservations.Result.Any(x => 
                    x.State == Constants.States.Ended)) {
                    return RentalReservationStage.LockState;
                }
                return RentalReservationStage.NormalStateWithReservations;
            }

            return RentalReservationStage.NormalState;
        }
    }
}
