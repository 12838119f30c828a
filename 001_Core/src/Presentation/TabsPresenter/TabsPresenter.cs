/*
 * Presenter for the tab bar. It turns UI events into store actions or into UI states pushed
 * through _emitter. It also merges login, update, location-permission and locally emitted states
 * into one stream for the view. MergeUiStates first requests country codes if the store lacks
 * them. Any exception in the stream becomes a single ErrorState. Error states reset the store
 * error, except when the error is a lost internet connection.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Domain.Location;
using Core.Domain.Profile;
using Core.Domain.Tabs;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.Map.States;
using Core.Presentation.Map.UpdateView.States;
using Core.Presentation.Map.UpdateView.UiEvents;
using Core.Presentation.TabsPresenter.UiEvents;
using Core.Presentation.UserLocation.States;

namespace Core.Presentation.TabsPresenter
{
    public class TabsPresenter : ComponentPresenter
    {
        private readonly IAccountManager _accountManager;
        private readonly ProfileActionCreator _profileActionCreator;

        public TabsPresenter(ProfileActionCreator profileActionCreator, IAccountManager accountManager) 
        {
            _profileActionCreator = profileActionCreator;
            _accountManager = accountManager;
        }

        protected override void HandleUiEvents(UiEvent uiEvent)
        {
            // GoToStore reaches the view through _emitter, which is one of the merged sources
            // below.
            if (uiEvent is GoToStoreClicked)
                _emitter.OnNext(new GoToStore());

            if (!(uiEvent is UiEvents.TabClicked tabClicked))
                return;

            // Choosing the profile tab with no stored token first switches the user state to
            // Login, before the tab action is dispatched.
            if (tabClicked.CurrentTab == Tabs.ProfileLogin && string.IsNullOrEmpty(_accountManager.GetToken()))
                ZALNODORApp.Store.Dispatch(_profileActionCreator.ChangeUserState(LoginFrom.Login));

            // The presentation event becomes the domain TabClicked action carrying the same tab.
            ZALNODORApp.Store.Dispatch(new Domain.Tabs.TabClicked(tabClicked.CurrentTab));
        }

        protected override IObservable<UiState> MergeUiStates()
        {
            // Also true when ProfileState itself is null, because the null-conditional chain then
            // yields null.
            if (ZALNODORApp.Store.GetState()?.ProfileState?.CountryCodes.Result == null)
                ZALNODORApp.Store.Dispatch(_profileActionCreator.RequestCodes(Disposables));

            return Observable.Merge
            (
                new[]
                    {
                        AppInteractor.IsUserLogged(_accountManager),
                        InitInteractor.NeedsUpdate(_accountManager),
                        UserLocationInteractor.CheckingPermissions,
                        UserLocationInteractor.PermissionsState,
                        _emitter.AsObservable()
                    }
                )
                .Catch<UiState, Exception>
                    (exception => Observable.Return(new ErrorState(ErrorFactory.CreateError(exception))))
                .Do(ResetErrors).Do(_ => _accountManager.GetToken())
                .ManageThreading();
        }

        private void ResetErrors(UiState state)
        {
            // InternetConnectionFailed errors stay in the store; any other ErrorState dispatches
            // ResetError as it passes through.
            if (state is ErrorState && !(((ErrorState)state).Error is InternetConnectionFailed))
                ZALNODORApp.Store.Dispatch(new ResetError());
        }

        public void UserSetFaceIdCorrectly()
        {
            // Sets only the already-has-Face-ID flag; the enabled flag and the device-user email
            // are left unchanged.
            _accountManager.SaveHasAlreadyFaceId(true);
        }
    }
}
