/*
 * Turns error and payment-failure states into error dialogs or navigation on the main activity,
 * and raises no UI events of its own. Payment failures get a dialog only while no fragment tagged
 * "MapRentalFragment" is attached. An UnauthorizedUser error leads to login or to the user tab
 * instead of a dialog, unless a LoginFragment is already shown.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Widget;
using AndroidX.Fragment.App;
using Core.Domain.Errors;
using Core.Presentation.Base;
using Core.Presentation.Map.States;
using Core.Presentation.MapRental.States;
using Core.Presentation.PaymentPresenter.UiStates;
using Core.Presentation.Splash.States;
using Core.Presentation.UserLocation.States;
using QuaroLix.Droid.Login;
using QuaroLix.Droid.Main;

namespace QuaroLix.Droid.MapRental.Components
{

    public class ErrorComponent
    {
        private MainActivity _activity;
        public IObservable<UiEvent> UiEvents { get; }
        /// <summary>
        /// Set once at construction; it decides where an unauthorized user is sent.
        /// </summary>
        private readonly bool _hasRental;

        public ErrorComponent(MainActivity activity, bool hasRental)
        {
            _activity = activity;
            // Never emits and never completes, so merging this stream adds nothing.
            UiEvents = System.Reactive.Linq.Observable.Never<UiEvent>();
            _hasRental = hasRental;
        }
        
        public void Render(UiState state)
        {
            switch (state)
            {
                // Permission results need no error display here, so matching them does nothing.
                case Denied st:
                    break;
                case Granted st:
                    break;
                case PaymentErrored st:
                    // While the map rental fragment is attached, the dialog is skipped entirely.
                    if (_activity?.SupportFragmentManager?.FindFragmentByTag("MapRentalFragment") != null)
                        return;
                    _activity?.ShowErrorDialog(st.Error);
                    break;
                case PaymentDuringReservationErrored st:
                    if (_activity?.SupportFragmentManager?.FindFragmentByTag("MapRentalFragment") != null)
                        return;
                    _activity?.ShowErrorDialog(st.Error);
                    break;
                case ErrorState st:
                    // Expired reservations are recognised by the error's string form and get no
                    // dialog here.
                    if (st.Error.ToString().Equals("error_reservation_expired"))
                        return;
                    if (st.Error is UnauthorizedUser)
                    {
                        // The ?? false makes a null activity, manager or fragment list count as
                        // login not shown.
                        var isLoginShown = _activity?.SupportFragmentManager?.Fragments?.Any(x => x is LoginFragment) ?? false;
                        if (!isLoginShown)
                        {
                            if (!_hasRental)
                                _activity?.HandleNavigationEvent(new ShowLogin());
                            else
                                _activity?.HandleNavigationEvent(new NavigateToTabs(Resource.Id.click_user, false));
                            return;
                        }
                    }
                    // Also reached when the login screen is already up, so a repeated unauthorized
                    // error shows a dialog instead of opening login again.
                    _activity?.ShowErrorDialog(st.Error);
                    break;
            }
        }
    }
}
