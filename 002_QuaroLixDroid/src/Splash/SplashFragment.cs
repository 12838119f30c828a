/*
 * Splash screen that lists two backend environments, development and production, and hands the
 * chosen one to a SplashPresenter. The presenter is resolved and attached on every OnStart, then
 * detached and dropped on OnStop, so it exists only while the fragment is started. InitView builds
 * the list and its adapter, and SetupSubscriptions depends on that adapter. The presenter drives
 * the view through the ISplashView methods: showing the list, selecting production, moving on to
 * companies and applying the user's language.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Autofac;
using Core.Data.Di;
using Core.Domain.App;
using Core.Extensions;
using Core.Presentation.Splash;
using Core.Presentation.Splash.States;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.Splash.Adapter;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;
using Android.Views.InputMethods;
using Android.App;
using AndroidX.AppCompat.App;

namespace QuaroLix.Droid.Splash
{
    public class SplashFragment : ZALNODORFragment, ISplashView
    {
        private SplashPresenter _presenter;

        private RecyclerView _environmentsList;
        private EnvironmentsAdapter _environmentsAdapter;

        internal static readonly string CHANNEL_ID = "my_notification_channel";
        internal static readonly int NOTIFICATION_ID = 100;

        protected override int LayoutResource => Resource.Layout.fragment_splash;

        public override void OnStart()
        {
            base.OnStart();
            _presenter = Ioc.Container.Resolve<SplashPresenter>();
            _presenter.AttachView(this);
            SetupSubscriptions();
        }

        protected void SetupSubscriptions()
        {
            // Needs the _environmentsAdapter created by InitView. The subscription is added to the
            // base fragment's Disposables.
            _environmentsAdapter.SelectedEnvironmentObs
                .Subscribe(address =>
                {
                    _presenter.SetEnvironment(new PlatformRegistrations(address, Context));
                    // FromEnvironment is set between detach and attach, so the presenter is
                    // attached again with the flag already true.
                    _presenter.DetachView();
                    _presenter.FromEnvironment = true;
                    _presenter.AttachView(this);
                })
                .DisposeWith(Disposables);
        }

        public override void OnStop()
        {
            base.OnStop();
            _presenter.DetachView();
            _presenter = null;
        }

        internal override View InitView(View view)
        {
            _environmentsList = view.FindViewById<RecyclerView>(Resource.Id.environments_list);
            _environmentsList.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));
            _environmentsList.AddItemDecoration(new DividerItemDecoration(Context, LinearLayoutManager.Vertical));
            _environmentsAdapter = new EnvironmentsAdapter();
            _environmentsList.SetAdapter(_environmentsAdapter);
            return view;
        }

        public void ShowEnvironments()
        {
            // The list order sets the rows: development first, production second.
            _environmentsAdapter.UpdateItems(new List<string> {Constants.DevAddress, Constants.ProdAddress}.ToImmutableList());
        }

        public void SetupProductionEnvironment()
        {
            // Sets the environment the same way a tap on the production row does, but without
            // detaching and reattaching the presenter.
            _presenter.SetEnvironment(new PlatformRegistrations(Constants.ProdAddress, Context));
        }

        public void NavigateToCompanies()
        {
            MainActivity?.HandleNavigationEvent(new NavigateToCompanies());
        }
        public void ShowUserLanguage(Core.Data.DTO.Language language)
        {
            // The language code is turned into a locale string before it is applied to this
            // Context.
            Utils.ChangeLang(language.Code.ToLocaleString(), Context);
        }
    }
}
