/*
 * Wires the call button and the login/profile button into one UI event stream, and updates them
 * from user and company states. Clicks become TelephoneClicked or ProfileClicked events. A
 * CallCompany state hands its number to the injected call delegate. Login states swap the profile
 * icon, and the sharing state hides that button when sharing is on.
 */
using System;
using System.Reactive.Linq;
using Android.Views;
using Android.Widget;
using static Core.Domain.Auth.UserStates;
using Core.Presentation.Base;
using Core.Presentation.Map.NavigationBar.UiEvents;
using Core.Presentation.Map.States;
using Core.Presentation.MapRental.States;
using Core.Presentation.MapRental.UiEvents;

namespace QuaroLix.Droid.MapRental.Components
{

    public class TelephoneComponent
    {

        private readonly ImageButton _callButton;
        private readonly ImageButton _loginProfileButton;
        private ICallDelegate _callDelegate;
        public IObservable<UiEvent> UiEvents { get; }

        public TelephoneComponent(Android.Views.View view, ICallDelegate callDelegate)
        {
            _callDelegate = callDelegate;
            _callButton = view.FindViewById<ImageButton>(Resource.Id.call_button);

            _loginProfileButton = view.FindViewById<ImageButton>(Resource.Id.login_profile_button);
            // FromEventPattern attaches each click handler per subscription and detaches it when
            // that subscription is disposed, so clicks made before anyone subscribes are not
            // reported.
            UiEvents = Observable.Merge(
                Observable.FromEventPattern(
                    handler => _callButton.Click += handler,
                    handler => _callButton.Click -= handler)
                    .Select(_ => new TelephoneClicked() as UiEvent),
                Observable.FromEventPattern(
                    handler => _loginProfileButton.Click += handler,
                    handler => _loginProfileButton.Click -= handler)
                    .Select(_ => new ProfileClicked() as UiEvent)
            );
        }

        public void Render(UiState state)
        {
            switch (state)
            {
                case CallCompany telephoneState:
                    // The call is placed from Render, so each CallCompany state that is rendered
                    // starts a call, and rendering the same state again would call again.
                    _callDelegate.CallPhone(telephoneState.TelephoneNumber);
                    break;
                case UserIsLogged st:
                    _loginProfileButton.SetImageDrawable(_loginProfileButton.Context.GetDrawable(Resource.Drawable.ic_menu_profile_logged));
                    break;
                // Auto-login shows the same logged-in icon as a normal login.
                case UserIsAutoLogged st:
                    _loginProfileButton.SetImageDrawable(_loginProfileButton.Context.GetDrawable(Resource.Drawable.ic_menu_profile_logged));
                    break;
                case UserNotLogged st:
                    _loginProfileButton.SetImageDrawable(_loginProfileButton.Context.GetDrawable(Resource.Drawable.ic_menu_profile));
                    break;
                case ShowSharingState st:
                    // HasSharing true hides the profile button; false shows it.
                    _loginProfileButton.Visibility = st.HasSharing ? ViewStates.Gone : ViewStates.Visible;
                    break;
            }
        }

    }
}
