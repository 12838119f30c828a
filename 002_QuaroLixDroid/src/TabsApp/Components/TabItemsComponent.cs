/*
 * Turns login states from the tabs presenter into calls on an IUserLogged host. Logged and
 * auto-logged states are handled the same way: the user's language is reported first, then the tab
 * named by LoginFrom is opened. UserNotLogged reports a logged-out user, and any other state is
 * ignored.
 */
using System;
using System.Reactive.Linq;
using Android.Graphics.Drawables;
using Core.Data.DTO;
using static Core.Domain.Auth.UserStates;
using Core.Domain.Profile;
using Core.Presentation.Base;
using QuaroLix.Droid.CardPayment;
using QuaroLix.Droid.Map.Location;
using QuaroLix.Droid.Map.Update;
using static QuaroLix.Droid.Profile.Info.PaymentsFragment;
using Android.Webkit;

namespace QuaroLix.Droid.TabsApp.Components
{
    public class TabItemsComponent
    {
        private readonly IUserLogged _userLogged;

        public IObservable<UiEvent> UiEvents { get; }

        public TabItemsComponent(IUserLogged userLogged)
        {
            _userLogged = userLogged;
            // The component sends no events; a stream that never emits lets it still be merged
            // with the other components' events.
            UiEvents = Observable.Never<UiEvent>();
        }

        public void Render(UiState state)
        {
            if (state is UserIsAutoLogged autoLoggedState)
            {
                // This call must come before navigation. In TabsAppFragment it marks the user as
                // logged in, so GoToProfile then opens the profile rather than the login screen.
                _userLogged.UserIsLogged(autoLoggedState.Language);
                // A LoginFrom value outside these three cases opens no tab.
                switch (autoLoggedState.LoginFrom)
                {
                    case LoginFrom.MapRental:
                        _userLogged.GoToMapRental();
                        break;
                    case LoginFrom.MapShare:
                        _userLogged.GoToMapShare();
                        break;
                    case LoginFrom.Profile:
                        _userLogged.GoToProfile();
                        break;
                }
            }
            else if(state is UserIsLogged loggedState)
            {
                _userLogged.UserIsLogged(loggedState.Language);
                switch (loggedState.LoginFrom)
                {
                    case LoginFrom.MapRental:
                        _userLogged.GoToMapRental();
                        break;
                    case LoginFrom.MapShare:
                        _userLogged.GoToMapShare();
                        break;
                    case LoginFrom.Profile:
                        _userLogged.GoToProfile();
                        break;
                }
            }
            else if (state is UserNotLogged)
            {
                _userLogged.UserIsNotLogged();
            }
        }
    }
}
