/*
 * Hosts the company-selection screen. On each start it resolves a fresh presenter, attaches itself
 * as that presenter's view, and wires the retry dialog and the adapter's selection stream. When
 * push is enabled in settings and Play Services are present, it also asks Firebase for the
 * instance id, whose token comes back through OnSuccess to the presenter. Picking a company sets
 * the environment and then swaps in a newly resolved presenter flagged FromEnvironment, which then
 * handles notification registration. The presenter calls back into the view methods for loading,
 * retry, navigation and topic subscription. SetupSubscriptions uses the adapter built in InitView,
 * so InitView must run before OnStart.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Autofac;
using Core.Data.Di;
using Core.Domain.App;
using Core.Domain.Errors;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.Environments;
using Core.Presentation.Settings;
using Core.Presentation.Splash;
using Core.Presentation.Splash.States;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.Companies.Adapter;
using QuaroLix.Droid.Splash;
using Android.Runtime;
using Firebase.Iid;
using Java.Lang;
using Android.Gms.Tasks;
using Firebase.Messaging;
using Android.Gms.Common;
using Android.App;
using Core.Presentation.Register;

namespace QuaroLix.Droid.Companies
{
    public class CompaniesFragment : ZALNODORFragment, ICompaniesView, IOnSuccessListener
    {
        /// <summary>
        /// Replaced on every start and after every company pick; null between OnStop and the next
        /// OnStart.
        /// </summary>
        CompaniesPresenter _presenter;

        /// <summary>
        /// A new dialog is created on each start, and its UIEvents are routed to the presenter's
        /// Retry.
        /// </summary>
        private RetryDialogFragment _updateView;
        /// <summary>
        /// Channel id under which the FCM notification channel is registered on API 26 and later.
        /// </summary>
        internal static readonly string CHANNEL_ID = "my_notification_channel";
        internal static readonly int NOTIFICATION_ID = 100;

        private ProgressBar _loading;
        private RecyclerView _companiesList;

        private CompaniesAdapter _companiesAdapter;

        protected override int LayoutResource => Resource.Layout.fragment_companies;

        public override void OnStart()
        {
            base.OnStart();
            // The dialog must exist before SetupSubscriptions subscribes to its events.
            _updateView = new RetryDialogFragment();

            // The presenter is resolved and attached before the subscriptions are wired, so their
            // callbacks reach a live presenter.
            _presenter = Ioc.Container.Resolve<CompaniesPresenter>();
            _presenter.AttachView(this);
            SetupSubscriptions();

            // The token arrives asynchronously in OnSuccess, on the activity passed as listener
            // scope.
            if (IsPlayServicesAvailable() && Constants.Settings.HasPush)
            {
                FirebaseInstanceId.Instance.GetInstanceId()
                    .AddOnSuccessListener(MainActivity, this);
            }
        }

        protected void SetupSubscriptions()
        {
            // Subscriptions are added to the base class's Disposables, so they are released with
            // it.
            _updateView.UIEvents.Subscribe(_ => _presenter.Retry()).DisposeWith(Disposables);

            _companiesAdapter.SelectedEnvironmentObs.Subscribe(company =>
            {
                // SetEnvironment runs on the current presenter, before it is replaced, using the
                // tuple's third item.
                _presenter.SetEnvironment(company.Item3, new PlatformRegistrations(Constants.CurrentAddress, Context));

                // The old presenter is detached before a new one is resolved. FromEnvironment is
                // set before AttachView, so the flag is already in place when the view is
                // attached.
                _presenter.DetachView();
                _presenter = null;
                _presenter = Ioc.Container.Resolve<CompaniesPresenter>();
                _presenter.FromEnvironment = true;
                _presenter.AttachView(this);
                if (Constants.Settings.HasPush)
                {
                    if (IsPlayServicesAvailable())
                    {
                        // The channel is created before registering, so notifications have a
                        // channel on API 26 and later.
                        CreateNotificationChannel();
                        _presenter.CheckAndRegisterToNotifications();
                        FirebaseInstanceId.Instance.GetInstanceId()
                       .AddOnSuccessListener(MainActivity, this);
                    }
                    else
                    {
                        // Without Play Services, push is switched off through the presenter
                        // instead.
                        _presenter.DisableNotifications();
                    }
                }

            }).DisposeWith(Disposables);
        }

        public override void OnStop()
        {
            base.OnStop();

            // Clearing the presenter is why OnSuccess guards it with a null check.
            _presenter.DetachView();
            _presenter = null;
        }

        internal override View InitView(View view)
        {
            _loading = view.FindViewById<ProgressBar>(Resource.Id.fragment_companies_loading);
            _companiesList = view.FindViewById<RecyclerView>(Resource.Id.fragment_companies_list);
            // Vertical list with a divider between rows.
            _companiesList.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));
            _companiesList.AddItemDecoration(new DividerItemDecoration(Context, LinearLayoutManager.Vertical));

            // The adapter is created here, ahead of the subscription made to it in OnStart.
            _companiesAdapter = new CompaniesAdapter();
            _companiesList.SetAdapter(_companiesAdapter);

            return view;
        }

        public void ShowLoading(bool loading)
        {
            // Invisible keeps the bar's space in the layout, unlike Gone.
            _loading.Visibility = loading ? ViewStates.Visible : ViewStates.Invisible;
        }

        public void ShowRetry(Error error)
        {
            // The retry dialog opens only when none is tagged as the retry dialog, so it never
            // stacks.
            if (FragmentManager.FindFragmentByTag(nameof(RetryDialogFragment)) == null)
            {
                _updateView.Show(FragmentManager, nameof(RetryDialogFragment));
            }
        }

        public void NavigateToMapWithTabs()
        {
            // A null MainActivity means the fragment is detached, and the navigation is then
            // skipped.
            MainActivity?.HandleNavigationEvent(new NavigateToTabs(Resource.Id.click_list, true));
        }

        public void NavigateToRentalMap()
        {
            MainActivity?.HandleNavigationEvent(new NavigateToRentalMap());
        }

        public void NavigateToShareMap()
        {
            MainActivity?.HandleNavigationEvent(new NavigateToShareMap());
        }

        public void ShowEnvironments(List<(string, string, Constants.Variant)> companies)
        {
            _presenter.SetEnvironment(Constants.Variant.Velsarex, new PlatformRegistrations(Constants.CurrentAddress, Context));
        }

        public void RegisterToNotifications()
        {
#pragma warning disable XA0001 // Find issues with Android API usage
            // Every device that has push enabled joins the same "All" topic;
            // UnRegisterFromNotifications leaves it.
            FirebaseMessaging.Instance.SubscribeToTopic("All");
#pragma warning restore XA0001 // Find issues with Android API usage
        }

        public void UnRegisterFromNotifications()
        {
#pragma warning disable XA0001 // Find issues with Android API usage
            FirebaseMessaging.Instance.UnsubscribeFromTopic("All");
#pragma warning restore XA0001 // Find issues with Android API usage
        }

        internal bool IsPlayServicesAvailable()
        {
#pragma warning disable XA0001 // Find issues with Android API usage
            var code = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Context);
#pragma warning restore XA0001 // Find issues with Android API usage
            // Any result other than Success counts as unavailable.
            if (code != ConnectionResult.Success)
            {
#pragma warning disable XA0001 // Find issues with Android API usage
                GoogleApiAvailability.Instance.IsUserResolvableError(code);
#pragma warning restore XA0001 // Find issues with Android API usage
                return false;
            }
            return true;
        }

        void CreateNotificationChannel()
        {
            // Notification channels exist only from API 26; earlier versions skip this step.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
            {
                var channel = new NotificationChannel(CHANNEL_ID, "FCM Notifications", NotificationImportance.Default)
                {
                    Description = "Firebase Cloud Messages appear in this channel"
                };

                var notificationManager = (NotificationManager)Context.GetSystemService(Android.Content.Context.NotificationService);
                notificationManager.CreateNotificationChannel(channel);
            }
        }

        public void OnSuccess(Java.Lang.Object result)
        {
            // The result is only typed as a Java object, so getToken is looked up and invoked by
            // reflection and its value turned into a string.
            var token = result.Class.GetMethod("getToken").Invoke(result).ToString();
            // The token can arrive after OnStop has cleared the presenter; in that case it is
            // dropped.
            _presenter?.SentFCMToken(token);
        }
    }
}
