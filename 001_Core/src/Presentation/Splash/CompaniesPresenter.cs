using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Core.Data.Di;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Domain.Auth;
using Core.Domain.Notifications;
using Core.Extensions;
using Core.Presentation.Base;
using static Core.Domain.App.Constants;

namespace Core.Presentation.Splash
{
    /// <summary>
    /// Companies screen presenter: loads the init data of the chosen company and opens the maps
    /// its company supports. It also sets up push notifications.
    /// </summary>
    public class CompaniesPresenter : BasePresenter<ICompaniesView>
    {
        private readonly IAccountManager _accountManager;
        private readonly FCMTokenActionCreator _fCMTokenActionCreator;

        public CompaniesPresenter(IAccountManager accountManager, AppActionCreator appActionCreator, FCMTokenActionCreator fCMTokenActionCreator) : base(appActionCreator)
        {
            _accountManager = accountManager;
            _fCMTokenActionCreator = fCMTokenActionCreator;
        }

        /// <summary>
        /// Set when the environment was already chosen before the view attached again.
        /// </summary>
        public bool FromEnvironment { get; set; }

        /// <summary>
        /// Skip(1) drops the init status current at subscription, so only a load started from here
        /// navigates; the subscription is made on this thread, before that load starts. Without a
        /// chosen environment the view gets the list and calls back SetEnvironment.
        /// </summary>
        public override void StartSubscriptions()
        {
            ZALNODORApp.Store.Select(state => state.InitState.Init)
                .DistinctUntilChanged()
                .Skip(1)
                .ObserveOn(ZALNODORApp.MainThreadPolicy.Scheduler)
                .Subscribe(OnInit)
                .DisposeWith(Disposables);

            if (FromEnvironment)
                ZALNODORApp.Store.Dispatch(AppActionCreator.RequestInitialization(Disposables, true));
            else
                View?.ShowEnvironments(new List<(string, string, Variant)> { ("Velsarex", Constants.CurrentAddress, Variant.Velsarex) });
        }

        public void SetEnvironment(Variant variant, IPlatformRegistration platformRegistration)
        {
            SplashPresenter.ApplyEnvironment(platformRegistration);
            ZALNODORApp.Store.Dispatch(AppActionCreator.RequestInitialization(Disposables, true));
        }

        public void Retry()
        {
            ZALNODORApp.Store.Dispatch(AppActionCreator.RequestInitialization(Disposables, true));
        }

        /// <summary>
        /// Rental and sharing together open the tabs; otherwise the one map the company supports.
        /// </summary>
        private void OnInit(Async<InitData> async)
        {
            View?.ShowLoading(async.Loading);
            if (async.Error != null)
            {
                View?.ShowRetry(async.Error);
                return;
            }

            if (async.Result == null)
                return;

            var info = async.Result.Company?.Info;
            if (info != null && info.RentalSupport && info.SharingSupport)
                View?.NavigateToMapWithTabs();
            else if (info != null && info.RentalSupport)
                View?.NavigateToRentalMap();
            else
                View?.NavigateToShareMap();
        }

        /// <summary>
        /// Follows the stored choice: a user who turned notifications off stays unsubscribed.
        /// </summary>
        public void CheckAndRegisterToNotifications()
        {
            if (_accountManager.GetNotificationsSubscribedStatus() == NotificationsStatus.Disabled)
            {
                DisableNotifications();
                return;
            }

            View?.RegisterToNotifications();
            ZALNODORApp.Store.Dispatch(new EnableNotifications());
        }

        public void DisableNotifications()
        {
            View?.UnRegisterFromNotifications();
            ZALNODORApp.Store.Dispatch(new Domain.Notifications.DisableNotifications());
        }

        /// <summary>
        /// The token is kept for the next login; a logged-in member with notifications on also
        /// sends it to the server now.
        /// </summary>
        public void SentFCMToken(string token)
        {
            _accountManager.SaveFCMToken(token);
            if (!string.IsNullOrEmpty(_accountManager.GetToken()) &&
                _accountManager.GetNotificationsSubscribedStatus() != NotificationsStatus.Disabled)
                ZALNODORApp.Store.Dispatch(_fCMTokenActionCreator.UpdateToken(token, _accountManager, Disposables, true));
        }
    }
}
