/*
 * Shows the signed-in user's profile screen. InitView binds the views, and each OnStart resolves a
 * ProfilePresenter, attaches it together with the expired-reservation view's UI events, and wires
 * each click either into the presenter or into a local fragment swap. The presenter calls back
 * through the IProfileView methods to fill in the user, show loading and errors, open the photo
 * dialog and ask for navigation. Rental and sharing flags arrive separately and are zipped to
 * decide whether the close button shows. OnStart also compares the device locale with the user's
 * stored language and rebuilds the view when they differ.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.Transition;
using Bumptech.Glide;
using Core.Data.DTO;
using Core.Data.Di;
using Core.Domain;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Extensions;
using Core.Presentation.Map.States;
using Core.Presentation.MapRental.States.Reservations;
using Core.Presentation.Profile;
using Core.Presentation.Profile.UiStates;
using Autofac;
using Core.Presentation.Splash.States;
using FFImageLoading;
using FFImageLoading.Transformations;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.Main;
using AndroidX.ConstraintLayout.Widget;
using Core.Domain.Notifications;
using Core.Presentation.Map;
using QuaroLix.Droid.CustomViews;
using QuaroLix.Droid.Faq;
using QuaroLix.Droid.MapRental;
using QuaroLix.Droid.MapRental.ExpiredReservation;
using QuaroLix.Droid.Profile.History;
using QuaroLix.Droid.Profile.Info;
using QuaroLix.Droid.Profile.Security;
using QuaroLix.Droid.Reservation;
using QuaroLix.Droid.Settings;
using AndroidX.ConstraintLayout.Motion.Widget;

namespace QuaroLix.Droid.Profile
{
    /// <summary>
    /// Serves as the profile view of ProfilePresenter; its views are found in InitView and used by
    /// subscriptions that are set up again on every OnStart.
    /// </summary>
    public class ProfileFragment : ZALNODORFragment, IProfileView
    {
        /// <summary>
        /// Resolved anew from the container on each OnStart and detached in OnStop, so it is only
        /// attached between those two calls.
        /// </summary>
        private ProfilePresenter _presenter;

        private ImageButton _close;
        private TextView _version;
        private ImageView _background;
        private ImageView _profileImage;
        private ProgressBar _loadingProfileImage;
        private TextView _username;
        private TextView _profileStatus;
        private ConstraintLayout _profileCard;
        private ConstraintLayout _historyCard;
        private ConstraintLayout _securityCard;
        /// <summary>
        /// Banner for an expired reservation; its UiEvents stream is handed to the presenter, and
        /// ShowError toggles its visibility.
        /// </summary>
        RentalReservationExpired _expiredView;
        private TextView _faq;
        private ImageView _poweredBy;
        private TextView _terms;
        private Button _logout;
        private ProgressBar _loadingLogout;
        private Button _settings;
        
        /// <summary>
        /// Rental and sharing flags pushed by the presenter; these subjects live as long as the
        /// fragment instance and are zipped in SetupSubscriptions to drive the close button.
        /// </summary>
        private Subject<bool> _rentalEmitter = new Subject<bool>();
        private Subject<bool> _sharingEmitter = new Subject<bool>() ;
        
        /// <summary>
        /// Cached pick-or-take dialog; it is null until first shown and is reset to null after an
        /// option is chosen.
        /// </summary>
        private AlertDialog _photoDialog;

        protected override int LayoutResource => Resource.Layout.fragment_profile;

        internal override View InitView(View view)
        {
            // A clickable root consumes touches, so they stop here instead of reaching views
            // stacked beneath this fragment in the container.
            view.Clickable = true;

            _close = view.FindViewById<ImageButton>(Resource.Id.close);
            
            _version = view.FindViewById<TextView>(Resource.Id.version);
            // Starts from the app version name, or from an empty string when none is known.
            _version.Text = MainActivity.VersionName ?? "";
            
            // Each API version found in the server address is appended after a hyphen, so an
            // address containing both adds both suffixes in this order.
            if (Constants.CurrentAddress.Contains(Constants.CurrentApiVersion))
            {
                _version.Text = _version.Text + "-" + Constants.CurrentApiVersion;
            }
            if (Constants.CurrentAddress.Contains(Constants.CurrentApiVersionV2))
            {
                _version.Text = _version.Text + "-" + Constants.CurrentApiVersionV2;
            }
            
            _background = view.FindViewById<ImageView>(Resource.Id.background);
            _profileImage = view.FindViewById<ImageView>(Resource.Id.profile_image);
            _loadingProfileImage = view.FindViewById<ProgressBar>(Resource.Id.loading_profile_image);
            _username = view.FindViewById<TextView>(Resource.Id.username);
            _profileStatus = view.FindViewById<TextView>(Resource.Id.profile_status);
            _profileCard = view.FindViewById<ConstraintLayout>(Resource.Id.profile_card);
            _historyCard = view.FindViewById<ConstraintLayout>(Resource.Id.history_card);
            _securityCard = view.FindViewById<ConstraintLayout>(Resource.Id.security_card);
            _poweredBy = view.FindViewById<ImageView>(Resource.Id.powered_by);
            _loadingLogout = view.FindViewById<ProgressBar>(Resource.Id.loading_logout);
            _faq = view.FindViewById<TextView>(Resource.Id.faq);
            _terms = view.FindViewById<TextView>(Resource.Id.terms);
            _expiredView = view.FindViewById<RentalReservationExpired>(Resource.Id.rental_reservation_expired);
            _settings = view.FindViewById<Button>(Resource.Id.settings);


            // These run after _faq and _terms are bound, because both checks set the visibility of
            // those views.
            CheckFaqFeature(Context.PackageName);
            CheckTermsFeature(Context.PackageName);
        
            _logout = view.FindViewById<Button>(Resource.Id.logout);

            return view;
        }

        /// <summary>
        /// The terms link shows only for two fixed package names and is Gone, taking no space, for
        /// any other build.
        /// </summary>
        private void CheckTermsFeature(string packageName)
        {
            if (packageName == "gr.ds.quarolix.asem" || packageName == "gr.ds.quarolix.loop")
            {
                _terms.Visibility = ViewStates.Visible;
            }
            else
            {
                _terms.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// The FAQ link shows only for four fixed package names; the FAQ click subscription also
        /// checks this visibility before acting.
        /// </summary>
        private void CheckFaqFeature(string packageName)
        {
            if (packageName == "io.beldanex.cod" || packageName == "gr.ds.quarolix.asem" || packageName == "io.dravitix.gardarex" || packageName == "gr.ds.quarolix.loop" )
            {
                _faq.Visibility = ViewStates.Visible;
            }
            else
            {
                _faq.Visibility = ViewStates.Gone;
            }
        }


        /// <summary>
        /// The presenter and the subscriptions are set up on every start because OnStop detaches
        /// the presenter.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            
            _presenter = Ioc.Container.Resolve<ProfilePresenter>();
            _presenter.AttachView(this, _expiredView.UiEvents);
            SetupSubscriptions();
            
            // A short-lived scope used only to read the stored language; it is disposed when
            // OnStart returns.
            using var scope = Ioc.Container.BeginLifetimeScope();
            var accountManager = scope.Resolve<IAccountManager>();
            var language = accountManager.GetUserLanguage().ToLanguage();

            // Only a definite mismatch triggers the change: if the activity, resources,
            // configuration or locale is null, the comparison yields null, and null == false is
            // false, so nothing happens.
            if ((Context as MainActivity)?.Resources?.Configuration?.Locale?.Language.Equals(
                    language.Code.ToLocaleString()) == false)
            {
                // Detaching and then attaching this fragment makes the FragmentManager destroy and
                // rebuild its view, so InitView runs again and the strings load in the new
                // language.
                Utils.ChangeLang(language.Code.ToLocaleString(), Context);
                FragmentManager
                    .BeginTransaction()
                    .Detach(this)
                    .Attach(this)
                    .Commit();
            }
        }

        /// <summary>
        /// Detaching keeps the presenter from calling into this view while it is stopped.
        /// </summary>
        public override void OnStop()
        {
            _presenter.DetachView();
            base.OnStop();
        }

        private void SetupSubscriptions()
        {
            // Back presses are ignored while this fragment is hidden, so only the visible screen
            // reacts.
            BackPressedDispatcher.OnBackPressedIntent()
                .Where(_ => !IsHidden)
                .Subscribe(ConsumeBackPressed)
                .DisposeWith(Disposables);
            
            // Clicks are dropped unless the FAQ link is visible, which keeps them in line with
            // CheckFaqFeature.
            Observable.FromEventPattern(h => _faq.Click += h, h => _faq.Click -= h)
                .Where(_ => _faq.Visibility == ViewStates.Visible)
                .Subscribe(_ =>
                {
                    _presenter.FAQClicked();
                }).DisposeWith(Disposables);
            
            Observable.FromEventPattern(h => _close.Click += h, h => _close.Click -= h)
                .Subscribe(_ =>
                {
                    _presenter.LeaveWithoutLogout();
                })
                .DisposeWith(Disposables);

            Observable.FromEventPattern(h => _profileImage.Click += h, h => _profileImage.Click -= h)
                .Subscribe((_) =>
                {
                    _presenter.UploadProfilePicClicked();
                })
                .DisposeWith(Disposables);

            Observable.FromEventPattern(h => _terms.Click += h, h => _terms.Click -= h)
                .Subscribe((_) =>
                {
                    _presenter.TermsClicked();
                })
                .DisposeWith(Disposables);
            
            // The three cards swap this fragment for a sub-screen directly, without going through
            // the presenter.
            Observable.FromEventPattern(h => _profileCard.Click += h, h => _profileCard.Click -= h)
                .Subscribe(_ =>
                {
                    NavigateToInfo();
                })
                .DisposeWith(Disposables);
            
            Observable.FromEventPattern(h => _historyCard.Click += h, h => _historyCard.Click -= h)
                .Subscribe(_ =>
                {
                    NavigateToHistory();
                })
                .DisposeWith(Disposables);

            Observable.FromEventPattern(h => _securityCard.Click += h, h => _securityCard.Click -= h)
                .Subscribe(_ =>
                {
                    NavigateToSecurity();
                })
                .DisposeWith(Disposables);
            
            Observable.FromEventPattern(h => _logout.Click += h, h => _logout.Click -= h)
                .Subscribe(_ =>
                {
                    _presenter.Logout();
                })
                .DisposeWith(Disposables);
            
            Observable.FromEventPattern(h => _settings.Click += h, h => _settings.Click -= h)
                .Subscribe(_ =>
                {
                    _presenter.SettingsClicked();
                })
                .DisposeWith(Disposables);
            
            // Zip pairs the nth rental value with the nth sharing value, so nothing happens until
            // both sides have emitted, and extra values from one side wait for the other. Close is
            // hidden only when both are true; for example, rental true with sharing false leaves
            // it visible.
            _rentalEmitter.AsObservable()
                .Zip(_sharingEmitter.AsObservable(), (hasRental, hasSharing) =>
                {
                    return new { hasRental, hasSharing };
                })
                .Subscribe(zip =>
                {
                    if (zip.hasSharing && zip.hasRental)
                    {
                        _close.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        _close.Visibility = ViewStates.Visible;
                    }
                })
                .DisposeWith(Disposables);
        }

        /// <summary>
        /// The hardware back button behaves like the close button.
        /// </summary>
        private void ConsumeBackPressed(Unit unit)
        {
            _presenter.LeaveWithoutLogout();
        }

        /// <summary>
        /// Loads the icon URL into the powered-by image with Glide, with the request bound to the
        /// activity.
        /// </summary>
        public void ShowPoweredBy(string poweredByIconUrl)
        {
            Glide.With(MainActivity)
                .Load(poweredByIconUrl)
                .Into(_poweredBy);
        }

        /// <summary>
        /// The avatar is a Base64 string, cropped to a circle with a 10-wide outline in the blueish
        /// colour and downsampled to the image view's current height; on success the tint is
        /// cleared so the photo shows in its own colours.
        /// </summary>
        public void ShowUser(string avatar, string email, bool isVerified)
        {
            ImageService.Instance
                .LoadBase64String(avatar)
                .Transform(new CircleTransformation(10, Context.GetString(Resource.Color.blueish)))
                .DownSample(_profileImage.Height)
                .Success(() => _profileImage.Drawable.SetTintList(null))
                .Into(_profileImage);
            _username.Text = email;
            // Verified users see the account label in green; others see a prompt to complete
            // verification in the red pin colour.
            _profileStatus.Text = isVerified ? GetString(Resource.String.account) : GetString(Resource.String.complete_verification);
            _profileStatus.SetTextColor(new Color(AndroidX.Core.Content.ContextCompat.GetColor(
                MainActivity, isVerified ? Resource.Color.green : Resource.Color.redPin)));
        }

        public void ShowUserError(Error error)
        {
        }

        public void ShowUserLoading(bool loading)
        {
        }

        /// <summary>
        /// Hands login navigation to the activity and does nothing once the fragment has no
        /// activity.
        /// </summary>
        public void ShowLogin()
        {
            MainActivity?.HandleNavigationEvent(new ShowLogin());
        }
        
        /// <summary>
        /// Navigates only when IsTabPresented returns false. A null activity gives null, which is
        /// not false, so no event is sent; the false argument is what sets this apart from
        /// NavigateToMapRental.
        /// </summary>
        public void NavigateToMap()
        {
            if (MainActivity?.IsTabPresented() == false)
            {
                MainActivity?.HandleNavigationEvent(new HideProfile(false));
            }
        }

        /// <summary>
        /// Removes this fragment and adds the info screen to profile_container with a slide-left
        /// animation; CommitAllowingStateLoss lets the swap go through even after the activity has
        /// saved its state.
        /// </summary>
        private void NavigateToInfo()
        {
            MainActivity.SupportFragmentManager.BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_left_in, Resource.Animation.slide_out_left)
                .Remove(this)
                .Add(Resource.Id.profile_container, new InfoFragment(), "InfoFragment")
                .CommitAllowingStateLoss();
        }
        
        /// <summary>
        /// Performs the same swap as NavigateToInfo, this time to the history screen.
        /// </summary>
        private void NavigateToHistory()
        {
            MainActivity.SupportFragmentManager.BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_left_in, Resource.Animation.slide_out_left)
                .Remove(this)
                .Add(Resource.Id.profile_container, new HistoryFragment(), "HistoryFragment")
                .CommitAllowingStateLoss();
        }
        
        /// <summary>
        /// Performs the same swap as NavigateToInfo, this time to the security screen.
        /// </summary>
        private void NavigateToSecurity()
        {
            MainActivity.SupportFragmentManager.BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_left_in, Resource.Animation.slide_out_left)
                .Remove(this)
                .Add(Resource.Id.profile_container, new SecurityFragment(), "SecurityFragment")
                .CommitAllowingStateLoss();
        }

        /// <summary>
        /// The two-item dialog is built once and reused; a repeat call re-shows it only when it is
        /// not already on screen, so taps cannot stack dialogs.
        /// </summary>
        public void ShowPickOrTakePhotoDialog()
        {
            if (_photoDialog == null)
            {
                var items = new[]
                {
                    Context.GetString(Resource.String.take_pick),
                    Context.GetString(Resource.String.choose_pick)
                };
                // Show() both builds and displays the dialog; the item callback passes the tapped
                // index to ImageOptionSelected.
                _photoDialog = new AlertDialog.Builder(Context)
                    .SetTitle(Context.GetString(Resource.String.fix_error))
                    .SetItems(items, (sender, args) => { ImageOptionSelected(args.Which); })
                    .Show();
            }
            else
            {
                if (!_photoDialog.IsShowing)
                {
                    _photoDialog.Show();
                }
            }
        }

        private void ImageOptionSelected(int option)
        {
            // Item 0 takes a photo and item 1 picks one from the gallery; either way the dialog
            // closes.
            if (option == 0)
            {
                _presenter.TakePhotoClicked();
            }
            else if (option == 1)
            {
                _presenter.PickPhotoClicked();
            }

            _photoDialog.Dismiss();
            // Clearing the cache makes the next ShowPickOrTakePhotoDialog call build a fresh
            // dialog.
            _photoDialog = null;
        }

        /// <summary>
        /// Uses the same loading chain as ShowUser, here for a picture the presenter reports as
        /// changed.
        /// </summary>
        public void SetImageURLOfProfilePic(string file)
        {
            ImageService.Instance
                .LoadBase64String(file)
                .Transform(new CircleTransformation(10, Context.GetString(Resource.Color.blueish)))
                .DownSample(_profileImage.Height)
                .Success(() => _profileImage.Drawable.SetTintList(null))
                .Into(_profileImage);
        }

        public void ShowProfileUploading(bool loading)
        {
            _loadingProfileImage.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
        }
        /// <summary>
        /// An expired reservation toggles the banner instead of showing a dialog: Reset hides the
        /// banner, otherwise it shows. Every other error goes to the activity's error dialog.
        /// </summary>
        public void ShowError(Error error)
        {
            if (error is ReservationExpired expired)
            {
                 _expiredView.Visibility = expired.Reset ? ViewStates.Gone : ViewStates.Visible;
                return;
            }

            MainActivity.ShowErrorDialog(error, nameof(ShowError));
        }

        public void ProfilePicChanged(string result)
        {
            SetImageURLOfProfilePic(result);
        }

        /// <summary>
        /// A null or empty URL is ignored; otherwise the URL opens with an ACTION_VIEW intent, and
        /// the system picks the app that handles it.
        /// </summary>
        public void ShowTerms(string termsURL)
        {
            if (string.IsNullOrEmpty(termsURL))
            {
                return;
            }
            
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(termsURL));
            MainActivity?.StartActivity(intent);
        }

        /// <summary>
        /// Presenter-driven swap to the FAQ screen, which is created through NewInstance(false).
        /// </summary>
        public void NavigateToFAQ()
        {
            MainActivity.SupportFragmentManager.BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_left_in, Resource.Animation.slide_out_left)
                .Remove(this)
                .Add(Resource.Id.profile_container, FaqFragment.NewInstance(false), "FaqFragment")
                .CommitAllowingStateLoss();
        }

        /// <summary>
        /// Feeds the zip in SetupSubscriptions, where this value is paired with the next SetSharing
        /// value.
        /// </summary>
        public void SetRental(bool hasRental)
        {
            _rentalEmitter.OnNext(hasRental);
        }
        
        /// <summary>
        /// Sends the reservation details state to the activity's navigation handler.
        /// </summary>
        public void ShowAndEndExpiredReservation()
        {
            MainActivity.HandleNavigationEvent(new ReservationDetailsState());
        }

        /// <summary>
        /// Uses the same guard as NavigateToMap but sends HideProfile with true.
        /// </summary>
        public void NavigateToMapRental()
        {
            if (MainActivity?.IsTabPresented() == false)
            {
                MainActivity?.HandleNavigationEvent(new HideProfile(true));
            }
        }
        
        /// <summary>
        /// Supplies the other half of each zipped pair.
        /// </summary>
        public void SetSharing(bool hasSharing)
        {
            _sharingEmitter.OnNext(hasSharing);
        }
        public void NavigateToSettings()
        {
            MainActivity.SupportFragmentManager.BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_left_in, Resource.Animation.slide_out_left)
                .Remove(this)
                .Add(Resource.Id.profile_container, new SettingsFragment(), "SettingsFragment")
                .CommitAllowingStateLoss();
        }

        /// <summary>
        /// Forces the fixed "en" locale, whatever the user's stored language is.
        /// </summary>
        public void ResetLanguage()
        {
            Utils.ChangeLang("en", Context);
        }

        /// <summary>
        /// Swaps the logout button for its spinner and back, so only one of the two is visible at a
        /// time.
        /// </summary>
        public void ToggleLogoutLoading(bool loading)
        {
            _loadingLogout.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
            _logout.Visibility = loading ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
