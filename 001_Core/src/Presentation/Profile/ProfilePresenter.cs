/*
 * Drives the profile screen. On start it dispatches store actions for the profile tab and login
 * origin, subscribes to interactor streams and company state, and caches whether rental and
 * sharing are available. Those two cached flags decide where the view navigates after logout or
 * leaving. Without push support, logout clears the account at once. With push, it first dispatches
 * an FCM token deletion and finishes the cleanup in OnSendingToken when that request reports back.
 * Photo picking and capture read the chosen file, Base64-encode it and dispatch an upload whose
 * progress returns through UploadProfilePic.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Domain.Notifications;
using Core.Domain.Photo;
using Core.Domain.Profile;
using Core.Domain.Rating;
using Core.Domain.Reservation;
using Core.Domain.Tabs;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.Map.States;
using Core.Presentation.MapRental.States.Reservations;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Redux;

namespace Core.Presentation.Profile
{
    public class ProfilePresenter : BasePresenter<IProfileView>, IProfilePresenter 
    {
        private readonly IAccountManager _accountManager;
        private readonly ProfileActionCreator _profileActionCreator;
        private readonly ReservationActionCreator _reservationActionCreator;
        private readonly FCMTokenActionCreator _fCMTokenActionCreator;

        /// <summary>
        /// Prepended to the Base64 text so the upload and the view both get a data URI: the prefix
        /// followed by the encoded file bytes.
        /// </summary>
        private const string Base64Prefix = "data:image/png;base64,";
        /// <summary>
        /// Last values seen from the rental and sharing streams. Both start false, so before any
        /// emission neither navigation target is chosen.
        /// </summary>
        private bool _hasRental;
        private bool _hasSharing;
        /// <summary>
        /// Set only when a push-enabled logout has started. OnSendingToken ignores token-stream
        /// emissions while it is false.
        /// </summary>
        private bool _loggedOutClicked;

        public ProfilePresenter(IAccountManager accountManager, AppActionCreator appActionCreator,
            ProfileActionCreator profileActionCreator, ReservationActionCreator reservationActionCreator, 
            FCMTokenActionCreator fCMTokenActionCreator) 
            : base(appActionCreator)
        {
            _accountManager = accountManager;
            _profileActionCreator = profileActionCreator;
            _reservationActionCreator = reservationActionCreator;
            _fCMTokenActionCreator = fCMTokenActionCreator;
        }

        public override void StartSubscriptions()
        {
            // Marks the profile tab and the profile as the login origin before any stream is
            // subscribed.
            ZALNODORApp.Store.Dispatch(new TabClicked(Tabs.ProfileLogin));
            ZALNODORApp.Store.Dispatch(_profileActionCreator.ChangeUserState(LoginFrom.Profile));

            // With no stored token there is no signed-in user, so any expired reservation is ended
            // in the store.
            if (string.IsNullOrEmpty(_accountManager.GetToken()))
            {
                ZALNODORApp.Store.Dispatch(new ExpiredReservationEnded());
            }

            // Passes 60 and the presenter's Disposables to the telemetry action creator.
            ZALNODORApp.Store.Dispatch(_reservationActionCreator.StartTelemetryRequests(60, _accountManager, Disposables));

            // Fills the view with the stored avatar, email and verification status. The
            // null-conditional skips this if no view is attached yet.
            SetupUser();

            // These two handlers cache the flags that Logout, OnSendingToken and
            // LeaveWithoutLogout use to choose navigation.
            AppInteractor.HasRentalState.Subscribe(OnRentalState).DisposeWith(Disposables);
            AppInteractor.HasSharingState.Subscribe(OnSharingState).DisposeWith(Disposables);
            ProfileInteractor.UploadProfilePic.Subscribe(OnProfilePicChanged).DisposeWith(Disposables);

            ReservationInteractor.ReservationExpiresIn
                .ManageThreading()
                .Subscribe(OnReservationExpires)
                .DisposeWith(Disposables);

            ReservationInteractor.ShowSelectedReservation
                .ManageThreading()
                .Subscribe(OnReservationSelected)
                .DisposeWith(Disposables);

            // DistinctUntilChanged keys on the powered-by icon, so OnCompany runs only when that
            // icon string changes, not on every company state update.
            ZALNODORApp.Store
                .Select(state => state.CompanyState)
                .Select(companyState => companyState.Company)
                .DistinctUntilChanged(company => company?.Info?.PoweredBy?.Icon)
                .ManageThreading()
                .Subscribe(OnCompany)
                .DisposeWith(Disposables);

            // Resets the store's error state once the subscriptions are in place.
            ZALNODORApp.Store.Dispatch(AppActionCreator.ResetError);

            // Token-stream emissions only matter for the push logout path, so this subscription
            // exists only when push is enabled.
            if (Constants.Settings.HasPush)
            {
                NotificationsInteractor.SendingToken.Subscribe(OnSendingToken).DisposeWith(Disposables);
            }
        }

        public void AttachView(IProfileView view, IObservable<UiEvent> uiEvents)
        {
            AttachView(view);
            // Only the expired-rental end click is handled here; any other UI event is ignored.
            uiEvents
                .Subscribe(uiEvent =>
                {
                    if (uiEvent is Presentation.RentalReservationDetails.UiEvents.ExpiredRentalReservationEndClicked)
                    {
                        // Selects the first active rental reservation, if there is one. The rating
                        // flag is then cleared with false whether or not a reservation was found.
                        var rr = ZALNODORApp.Store.GetState().ReservationState.RentalReservations.Result.FirstOrDefault(x => x.RentalActive);
                        if (rr != null)
                        {
                            ZALNODORApp.Store.Dispatch(_reservationActionCreator.RentalReservationSelected(rr.Id));
                        }

                        ZALNODORApp.Store.Dispatch(new NeedRentalRating(false));
                    }
                })
                .DisposeWith(Disposables);
        }
        
        private void OnReservationExpires(UiState state)
        {
            // Every other expiry step is ignored. Only the Expired step shows the error, built
            // with false.
            if (state is ReservationWillExpireIn reservationWillExpireIn &&
                reservationWillExpireIn.ExpiresIn == ExpiringSteps.Expired)
            {
                View?.ShowError(new Core.Domain.Errors.ReservationExpired(false));
            }
        }

        private void OnReservationSelected(UiState state)
        {
            if (state is ReservationDetailsState)
            {
                View?.ShowAndEndExpiredReservation();
            }
        }

        private void OnRentalState(UiState state)
        {
            // A state that is not ShowRentalState leaves both the view and the cached flag
            // unchanged.
            if (state is ShowRentalState showRentalState)
            {
                View?.SetRental(showRentalState.HasRental);
                _hasRental = showRentalState.HasRental;
            }
        }

        private void OnSharingState(UiState state)
        {
            if (state is ShowSharingState showSharingState)
            {
                View?.SetSharing(showSharingState.HasSharing);
                _hasSharing = showSharingState.HasSharing;
            }
        }

        private void SetupUser()
        {
            View?.ShowUser(_accountManager.GetAvatar(), _accountManager.GetEmail(),  _accountManager.IsUserVerified());
        }
        
        private void OnCompany(Company company)
        {
            // Null or empty icons are skipped, so a company without a powered-by icon leaves the
            // view as it is.
            if (!string.IsNullOrEmpty(company?.Info?.PoweredBy?.Icon))
            {
                View?.ShowPoweredBy(company.Info.PoweredBy?.Icon);
			}
        }
        
        private void OnSendingToken(Async<bool?> async)
        {
            //If clicked on logout cleanup account
            if (!_loggedOutClicked) return;
            // Logout loading is mirrored in the view for every emission while the flag is set,
            // including the final one.
            View.ToggleLogoutLoading(async.Loading);
            // A non-null result means the token deletion finished. It then runs the same cleanup
            // as the non-push Logout path: clear the token and language, reset store state, and
            // navigate.
            if (async.Result != null)
            {
                _accountManager.RemoveToken();
                _accountManager.DeleteUserLanguage();
                View?.ResetLanguage();
                ZALNODORApp.Store.Dispatch(_profileActionCreator.Logout());
                ZALNODORApp.Store.Dispatch(new RemoveReservation());
                ZALNODORApp.Store.Dispatch(new EnableNotifications());

                _accountManager.GetToken();

                // Navigation needs exactly one mode. Rental false with sharing true goes to the
                // map, and the reverse goes to the rental map. Both true or both false leave the
                // view where it is.
                if (!_hasRental && _hasSharing)
                {
                    View?.NavigateToMap();
                }

                if (!_hasSharing && _hasRental)
                {
                    View?.NavigateToMapRental();
                }
            }

            // The flag stays set while only loading is reported. It is cleared once a result or an
            // error arrives, so a later token emission cannot repeat the cleanup.
            if (async.Result != null || async.Error != null) _loggedOutClicked = false;
        }
        
        public void Logout()
        {
            // With push, cleanup waits until the token deletion reports back through
            // OnSendingToken, and setting the flag arms that handler.
            if (Constants.Settings.HasPush)
            {
                ZALNODORApp.Store.Dispatch(
                    _fCMTokenActionCreator.DeleteToken(_accountManager.GetFCMToken(), _accountManager,
                        Disposables));
                _loggedOutClicked = true;
            }
            else
            {
                // Without push, the account is cleared and the store reset immediately, in the
                // same order as the push path.
                _accountManager.RemoveToken();
                _accountManager.DeleteUserLanguage();
                View?.ResetLanguage();
                ZALNODORApp.Store.Dispatch(_profileActionCreator.Logout());
                ZALNODORApp.Store.Dispatch(new RemoveReservation());
                ZALNODORApp.Store.Dispatch(new EnableNotifications());
                _accountManager.GetToken();
                if (!_hasRental && _hasSharing)
                {
                    View?.NavigateToMap();
                }

                if (!_hasSharing && _hasRental)
                {
                    View?.NavigateToMapRental();
                }
            }
        }

        public void LeaveWithoutLogout()
        {
            // Uses the same one-mode navigation rule as logout but leaves the account and store
            // untouched.
            if (!_hasRental && _hasSharing)
            {
                View?.NavigateToMap();
            }

            if (!_hasSharing && _hasRental)
            {
                View?.NavigateToMapRental();
            }
        }
        
        private void OnProfilePicChanged(Async<string> async)
        {
            // The uploading indicator follows every emission. An error returns before any result
            // is handled.
            View?.ShowProfileUploading(async.Loading);

            if (async.Error != null)
            {
                View?.ShowError(async.Error);
                
                return;
            }
            
            if (async.Result != null)
            {
                // The returned string is saved as the avatar before the view is updated with it.
                _accountManager.SaveAvatar(async.Result);
                View?.ProfilePicChanged(async.Result);
            }
        }

        public void UploadProfilePicClicked()
        {
            View?.ShowPickOrTakePhotoDialog();
        }

        public void PickPhotoClicked()
        {
            // Initialises the media plugin, opens the photo picker, reads the picked file's bytes
            // and Base64-encodes them. Any exception in the chain goes to OnPhotoPickedError.
            CrossMedia.Current.Initialize().ToObservable()
                .ManageThreading()
                .SelectMany(_ => CrossMedia.Current.PickPhotoAsync(PhotoSettings.GeneratePickPhotoSettings())
                    .ToObservable())
                .Select(mediaFile => File.ReadAllBytes(mediaFile.Path))
                .Select(Convert.ToBase64String)
                .Subscribe(UploadFile, OnPhotoPickedError);
        }

        public void TakePhotoClicked()
        {
            // Same pipeline as PickPhotoClicked, but it uses the camera with its own capture
            // settings.
            CrossMedia.Current.Initialize().ToObservable()
                .ManageThreading()
                .SelectMany(_ => CrossMedia.Current.TakePhotoAsync(PhotoSettings.GenerateTakePhotoSettings())
                    .ToObservable())
                .Select(mediaFile => File.ReadAllBytes(mediaFile.Path))
                .Select(Convert.ToBase64String)
                .Subscribe(UploadFile, OnPhotoPickedError);
        }

        private void UploadFile(string file)
        {
            // The upload gets a fresh CompositeDisposable rather than the presenter's Disposables.
            // The view shows the local data URI right away, before the upload result arrives.
            ZALNODORApp.Store.Dispatch(_profileActionCreator.UploadProfilePic(Base64Prefix + file, _accountManager, new System.Reactive.Disposables.CompositeDisposable()));
            View?.SetImageURLOfProfilePic(Base64Prefix + file);
        }

        private void OnPhotoPickedError(Exception e)
        {
        }
        
        public void FAQClicked()
        {
            View?.NavigateToFAQ();
        }

        public void TermsClicked()
        {
            var url = "https://webapp.example/privacy";
            if (string.IsNullOrEmpty(url)) return;
            View?.ShowTerms(url);
        }

        public void SettingsClicked()
        {
            View?.NavigateToSettings();
        }
    }
}
