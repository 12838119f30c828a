/*
 * Binds the reservation-details screen to presenter states and turns some of them into navigation
 * or external intents. It uses three views found under the given root: the details panel, a
 * match-conditions panel shown after the end report arrives, and a payment loading overlay. Events
 * from the first two are merged with a local subject, through which the component raises events
 * itself. Render switches on the state type. Some cases only toggle visibility or spinners, while
 * others open a browser, the dialer, a maps app or the damages screen, or hand the state to
 * MainActivity.
 */
using Android.Content.PM;
using Android.Net;
using Android.Views;
using FFImageLoading;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using QuaroLix.Droid.MapRental.VehicleGroupDetail.PaymentLoading;
using QuaroLix.Droid.Rating;
using QuaroLix.Droid.SelectedRentalReservation.RentalReservationDetailsView;
using System;
using System.Globalization;
using Android.Content;
using AndroidX.Fragment.App;
using Core.Presentation.Base;
using Core.Presentation.Map.States;
using Core.Presentation.MapRental.States;
using Core.Presentation.MapRental.States.Reservations;
using Core.Presentation.PaymentPresenter.UiStates;
using Core.Presentation.RentalReservationDetails.UiStates;
using QuaroLix.Droid.Damages;
using QuaroLix.Droid.Main;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace QuaroLix.Droid.SelectedRentalReservation.Components
{
    public class RentalReservationDetailsComponent
    {
        private readonly RentalReservationDetailsView.RentalReservationDetailsView _uiView;
        private readonly MatchConditions _matchConditionsView;
        private readonly PaymentLoading _loadingView;
        private readonly MainActivity _mainActivity;
        private readonly FragmentManager _fragmentManager;
        public IObservable<UiEvent> UiEvents { get; }
        /// <summary>
        /// Lets Render push events into UiEvents; it is used when an extension completes to request
        /// payment.
        /// </summary>
        private readonly Subject<UiEvent> _emitter = new Subject<UiEvent>();
        
        public RentalReservationDetailsComponent(View view, MainActivity mainActivity, FragmentManager fragmentManager)
        {
            _fragmentManager = fragmentManager;
            _mainActivity = mainActivity;
            _uiView = view.FindViewById<RentalReservationDetailsView.RentalReservationDetailsView>(Resource.Id.viewRentalReservationDetails);
            _matchConditionsView = view.FindViewById<MatchConditions>(Resource.Id.viewMatchConditions);
            _loadingView = view.FindViewById<PaymentLoading>(Resource.Id.viewPaymentLoading);
            // The details view gets the fragment manager and activity before any state is
            // rendered.
            _uiView.SetFragmentManager(_fragmentManager, mainActivity);
            
            UiEvents = this._uiView.UiEvents
                .Merge(this._matchConditionsView.UiEvents)
                .Merge(_emitter.AsObservable());
        }

        public void Show()
        {
            _uiView.Visibility = ViewStates.Visible;
        }
        
        public void Hide()
        {
            _uiView.Visibility = ViewStates.Gone;
        }

        internal void Render(UiState state)
        {
            switch (state)
            {
                // Deselection is navigation, so it goes to MainActivity instead of changing any
                // view here.
                case RentalReservationDeselected _:
                    _mainActivity.HandleNavigationEvent(state);
                    break;
                case ReservationDetails details:
                    _uiView.BindReservation(details.Reservation, details.Currency);
                    break;
                // Matched but ignored here; the confirmation panel itself is driven by
                // ConfirmCancelationComponent.
                case ConfirmCancelationState _:
                    break;
                // Closing the cancel confirmation or the extension steps brings the details panel
                // back.
                case CancelationStateDiscarded _:
                case HideExtendReservationState _:
                    _uiView.Visibility = ViewStates.Visible;
                    break;
                // Viva, express and presenter payments share one overlay. Each has a matching
                // finished state below that hides it, and the payment error states hide it too.
                case VivaIsPaying _ :
                case PaymentExpressPaying _:
                case PaymentStarted _:
                    _loadingView.Visibility = ViewStates.Visible;
                    break;
                case VivaFinishedPaying _:
                case PaymentExpressPaid _:
                case PaymentFinished _:
                    _loadingView.Visibility = ViewStates.Gone;
                    break;
                case UnlockLoading _:
                    _uiView.ShowLockLoading();
                    break;
                case UnlockSucceeded _:
                    this._uiView.HideLockLoading();
                    break;
                // A failed payment clears both the overlay and the lock spinner.
                case PaymentDuringReservationErrored _:
                case PaymentErrored _:
                    _loadingView.Visibility = ViewStates.Gone;
                    _uiView.HideLockLoading();
                    break;
                // When the end report arrives, the conditions panel takes the details panel's
                // place. Invisible keeps the details panel's layout space, unlike Gone, and
                // RentalReservationEnded swaps the two back.
                case ReservationEndedReportReceived _:
                    this._matchConditionsView.Visibility = ViewStates.Visible;
                    this._uiView.Visibility = ViewStates.Invisible;
                    break;
                // Sets how many preconditions the panel will show; AnimateConditions then marks
                // one condition together with its error.
                case PrepareConditionsDialog prepareConditionsDialog:
                    this._matchConditionsView.PrepareConditionsDialog(prepareConditionsDialog.NumberOfPreconditionsToMeet);
                    break;
                case AnimateConditions animateConditions:
                    this._matchConditionsView.AnimateCondition(animateConditions.Condition, animateConditions.Error);
                    break;
                case RentalReservationEnded _:
                    this._matchConditionsView.Visibility = ViewStates.Gone;
                    this._uiView.Visibility = ViewStates.Visible;
                    break ;
                case EnableRentalLocking _:
                    this._uiView.EnableUnlock();
                    break;
                case DisableRentalLocking _:
                    this._uiView.DisableUnlock();
                    break;
                // A finished extension raises PayRentalReservationClicked through _emitter, just
                // as a pay tap would, while both extension step views hide on this same state.
                case ReservationExtended _:
                    this._emitter.OnNext(new PayRentalReservationClicked());
                    this._uiView.Visibility = ViewStates.Visible;
                    break;
                // If the view has no Context, the null-conditional skips starting the browser.
                case ShowInfo showInfo:
                    var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(showInfo.InfoUrl));
                    this._uiView.Context?.StartActivity(intent);
                    break;
                case CallCompany callCompany:
                    // For a TelephoneNumber of 123 the URI is tel:123. ActionDial opens the dialer
                    // with the number filled in and does not place the call.
                    var phoneIntent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + callCompany.TelephoneNumber));
                    this._uiView.Context?.StartActivity(phoneIntent);
                    break;
                // Replaces the activity's main content frame with a new DamagesFragment that
                // slides in from the right. CommitAllowingStateLoss lets the commit run even after
                // the activity has saved its state, but then this transaction may not be restored.
                case ShowDamages _ :
                    _mainActivity
                        .SupportFragmentManager
                        .BeginTransaction()
                        .SetCustomAnimations(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left)
                        .Replace(Resource.Id.mainContentFrame, DamagesFragment.NewInstance(false), "DamagesFragment")
                        .SetReorderingAllowed(true)
                        .CommitAllowingStateLoss();
                    break;
                case OpenDirections directions:
                    
                    // With latitude 37.98 and longitude 23.72 this gives geo:0,0?q=37.98,
                    // 23.72(label), where label is the text_destination string. InvariantCulture
                    // keeps the decimal point; a comma-decimal locale would otherwise write 37,98.
                    var geoUri = "geo:0,0?q="
                                 + directions.Latitude.ToString(CultureInfo.InvariantCulture)
                                 + ", " + directions.Longitude.ToString(CultureInfo.InvariantCulture)
                                 + "(" + this._uiView.Context?.GetString(Resource.String.text_destination) + ")";
                    var gmmIntentUri = Android.Net.Uri.Parse(geoUri);

                    // If Maps is not found, a dialog is shown through MainActivity and no intent
                    // is started.
                    if (!IsGoogleMapsInstalled())
                    {
                        (this._uiView.Context as MainActivity)?.ShowGenericDialog(this._uiView.Context?.GetString(Resource.String.error_install_google_maps_to_see_routes));
                        break;
                    }
               
                    // The maps intent is started with ClearTop. If no activity can handle the URI,
                    // ActivityNotFoundException is caught and nothing further happens.
                    try
                    {
                        var mapIntent = new Intent(Intent.ActionView, gmmIntentUri);
                        mapIntent.SetFlags(ActivityFlags.ClearTop);
                        _uiView.Context.StartActivity(mapIntent);

                    }
                    catch (ActivityNotFoundException)
                    {
                    }

                    break;
            }
        }

        /// <summary>
        /// Looks for the Google Maps package by asking the package manager for its application
        /// info. NameNotFoundException means the package is absent, and the returned info is not
        /// used.
        /// </summary>
        private bool IsGoogleMapsInstalled()
        {
            try
            {
               var info = (this._uiView.Context as MainActivity)
                    ?.PackageManager
                    .GetApplicationInfo("com.google.android.apps.maps", 0);
               return true;
            }
            catch (PackageManager.NameNotFoundException)
            {
                return false;
            }
        }
    }
}
