/*
 * Hosts the bottom-tab screen: a rental map, a share map and a user tab that shows either a login
 * screen or a profile. The four child fragments are created once and swapped into one frame
 * through the activity's fragment manager. _active records which fragment is shown and _currentId
 * records which tab it belongs to. Both tab taps and calls from TabItemsComponent go through
 * LoadFragment. A TabsPresenter state stream, fed by the merged events of three components, is
 * shared among their Render methods. Login state arriving on that stream updates the user tab's
 * title, icon and content, and the app language.
 */
using System;
using System.Reactive.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using Autofac;
using Core.Data.Di;
using Core.Data.DTO;
using Core.Domain.Profile;
using Core.Extensions;
using Core.Presentation.TabsPresenter;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.CardPayment;
using QuaroLix.Droid.Map.Location;
using QuaroLix.Droid.Map.Update;
using QuaroLix.Droid.MapRental;
using static QuaroLix.Droid.Profile.Info.PaymentsFragment;
using QuaroLix.Droid.TabsApp.Components;

namespace QuaroLix.Droid.TabsApp
{
    public class TabsAppFragment : ZALNODORFragment, IUserLogged
    {
        /// <summary>
        /// Each child fragment is created once per instance and reused on every tab switch, so a
        /// tab always keeps the same fragment object.
        /// </summary>
        private AndroidX.Fragment.App.Fragment _rentalMapFragment = new MapRentalFragment();
        private AndroidX.Fragment.App.Fragment _shareMapFragment = new Map.MapFragment(true, false);
        private AndroidX.Fragment.App.Fragment _loginFragment = new Login.LoginFragment();
        private AndroidX.Fragment.App.Fragment _profileFragment = new Profile.ProfileFragment();

        private TabsPresenter _presenter;
        private UpdateComponent _updateComponent;
        private TabItemsComponent _tabItemsComponent;
        private LocationComponent _locationComponent;

        private AndroidX.Fragment.App.Fragment _active;

        /// <summary>
        /// Starts on the rental map tab; SetTabIndex can change this value and the login flag.
        /// </summary>
        private int _currentId = Resource.Id.click_list;
        private bool _userIsLogged;

        private AndroidX.Fragment.App.FragmentManager _fragmentManager;

        private Google.Android.Material.BottomNavigation.BottomNavigationView _bottomNavigation;
        private Android.Views.Menu _menu;

        private AndroidX.AppCompat.View.Menu.ActionMenuItemView _profileItem;

        protected override int LayoutResource => Resource.Layout.fragment_tabs_app;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Activity.Window.SetSoftInputMode(SoftInput.AdjustPan);

            _fragmentManager = MainActivity.SupportFragmentManager;
            
            _active = _rentalMapFragment;
            // Tag for the first fragment: 1 rental, 2 share, 3 login, 4 profile.
            var activeName = 1;
            
            // Picks the first fragment from _currentId, so SetTabIndex must be called before
            // OnCreate to change it. An unknown id falls through to the profile.
            switch (_currentId)
            {
                case Resource.Id.click_list:
                    _active = _rentalMapFragment;
                    activeName = 1;
                    break;
                case Resource.Id.click_map:
                    _active = _shareMapFragment;
                    activeName = 2;
                    break;
                case Resource.Id.click_user:
                    if (_userIsLogged)
                    {
                        _active = _profileFragment;
                        activeName = 4;
                    }
                    else
                    {
                        _active = _loginFragment;
                        activeName = 3;
                    }
                    break;
                default:
                    _active = _profileFragment;
                    activeName = 4;
                    break;
            }
            _fragmentManager
                .BeginTransaction()
                .Replace(Resource.Id.frameLayout, _active,
                    activeName.ToString())
                .CommitAllowingStateLoss();
        }

        internal override View InitView(View view)
        {
            _bottomNavigation = view.FindViewById<Google.Android.Material.BottomNavigation.BottomNavigationView>(Resource.Id.nav_host_fragment);

            // SetupSubscription merges these three components' events and renders states on them,
            // so all three must exist before it runs. TabItemsComponent gets this fragment as its
            // IUserLogged host.
            _updateComponent = new UpdateComponent(FragmentManager);
            _tabItemsComponent = new TabItemsComponent(this);
            _locationComponent = new LocationComponent(view);

            _presenter = Ioc.Container.Resolve<TabsPresenter>();
            _bottomNavigation.SelectedItemId = _currentId;

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // Subscriptions are made again on every start; the bar subscription goes to the base
            // fragment's Disposables.
            SetupSubscription();
        }

        public override void OnStop()
        {
            base.OnStop();
            // The state subscriptions made in SetupSubscription are held by the presenter's
            // Disposables.
            _presenter?.Stop();
        }

        public void SetTabIndex(int index, bool isUserLogged = true)
        {
            // Only stores the values. OnCreate reads them to choose the first tab, and later
            // switches read them through LoadFragment.
            _currentId = index;
            _userIsLogged = isUserLogged;
        }

        private void SetupSubscription()
        {

            Observable.FromEventPattern<Google.Android.Material.BottomNavigation.BottomNavigationView.NavigationItemSelectedEventArgs>(
                    h => _bottomNavigation.NavigationItemSelected += h,
                    h => _bottomNavigation.NavigationItemSelected -= h)
                .Subscribe(args =>
                {
                    LoadFragment(args.EventArgs.Item.ItemId, true);
                })
                .DisposeWith(Disposables);

            // Publish shares one subscription to the presenter's state stream among the three
            // Render subscriptions below.
            var stateObs = _presenter.Start(Observable.Merge(_tabItemsComponent?.UiEvents,
                _updateComponent?.UiEvents, _locationComponent?.UiEvents)).Publish();


            stateObs
                .Subscribe(_updateComponent.Render)
                .DisposeWith(_presenter.Disposables);


            stateObs
                .Subscribe(_tabItemsComponent.Render)
                .DisposeWith(_presenter.Disposables);

            stateObs
                .Subscribe(_locationComponent.Render)
                .DisposeWith(_presenter.Disposables);

                // Connect runs last so all three subscribers are attached before the first state
                // arrives.
                stateObs.Connect()
                .DisposeWith(_presenter.Disposables);
        }

        private AndroidX.Fragment.App.Fragment GetFragmentById(int id)
        {
            // Any id other than the two map tabs goes to the user tab, whose fragment depends on
            // _userIsLogged.
            return id switch
            {
                Resource.Id.click_list => _rentalMapFragment,
                Resource.Id.click_map => _shareMapFragment,
                _ => _userIsLogged ? _profileFragment : _loginFragment
            };
        }

        private void LoadFragment(int id, bool fromButtonTap)
        {
            AndroidX.Fragment.App.Fragment newFragment = GetFragmentById(id);
            // A tap on the current tab is ignored when the shown fragment is not the one the id
            // now maps to. For example, the login screen may still be showing after _userIsLogged
            // became true; the swap is left to the non-tap call from UserIsLogged.
            if (id == _currentId && fromButtonTap && _active != newFragment)
            {
                return;
            }
            if (_active == newFragment)
            {
                return;
            }

            switch (id)
            {
                case Resource.Id.click_list:
                    _fragmentManager
                        .BeginTransaction()
                        .SetCustomAnimations(Resource.Animation.slide_from_right,
                            Resource.Animation.slide_to_left)
                        .Replace(Resource.Id.frameLayout, _rentalMapFragment, "_fragment1")
                        .SetReorderingAllowed(true)
                        .CommitAllowingStateLoss();
                    _active = _rentalMapFragment;
                    _currentId = Resource.Id.click_list;
                    // Only programmatic switches move the bar's selection, since a tap has already
                    // selected the tab. Setting SelectedItemId can raise NavigationItemSelected;
                    // because _active is already updated, the nested LoadFragment call stops at
                    // the guard above.
                    if (!fromButtonTap) { _bottomNavigation.SelectedItemId = Resource.Id.click_list; }
                    break;
                case Resource.Id.click_map:
                    _fragmentManager
                        .BeginTransaction()
                        .SetCustomAnimations(Resource.Animation.slide_from_right,
                            Resource.Animation.slide_to_left)
                        .Replace(Resource.Id.frameLayout, _shareMapFragment, "_fragment2")
                        .SetReorderingAllowed(true)
                        .CommitAllowingStateLoss();
                    _active = _shareMapFragment;
                    _currentId = Resource.Id.click_map;
                    if (!fromButtonTap) { _bottomNavigation.SelectedItemId = Resource.Id.click_map; }
                    break;
                case Resource.Id.click_user:
                    if (_userIsLogged)
                    {
                        _fragmentManager
                            .BeginTransaction()
                            .SetCustomAnimations(Resource.Animation.slide_from_right,
                                Resource.Animation.slide_to_left)
                            .Replace(Resource.Id.frameLayout, _profileFragment, "_fragment4")
                            .SetReorderingAllowed(true)
                            .CommitAllowingStateLoss();
                        _active = _profileFragment;
                    }
                    else
                    {
                        _fragmentManager
                            .BeginTransaction()
                            .SetCustomAnimations(Resource.Animation.slide_from_right,
                                Resource.Animation.slide_to_left)
                            .Replace(Resource.Id.frameLayout, _loginFragment, "_fragment3")
                            .SetReorderingAllowed(true)
                            .CommitAllowingStateLoss();
                        _active = _loginFragment;
                    }
                    if (!fromButtonTap) { _bottomNavigation.SelectedItemId = Resource.Id.click_user; }
                    _currentId = Resource.Id.click_user;
                    break;
            }
        }

        public void UserIsLogged(Language language)
        {
            _userIsLogged = true;
            _bottomNavigation.Menu.FindItem(Resource.Id.click_user).SetTitle(GetString(Resource.String.title_user));
            _bottomNavigation.Menu.FindItem(Resource.Id.click_user).SetIcon(MainActivity.GetDrawable(Resource.Drawable.ic_user_logged));
            // Reloads only when the user tab is current, which swaps the login screen for the
            // profile.
            if (_currentId == Resource.Id.click_user)
            {
                LoadFragment(_currentId, false);
            }

            Utils.ChangeLang(language.Code.ToLocaleString(), Context);
        }

        public void UserIsNotLogged()
        {
            _userIsLogged = false;
            _bottomNavigation.Menu.FindItem(Resource.Id.click_user).SetTitle(GetString(Resource.String.title_user_login));
            _bottomNavigation.Menu.FindItem(Resource.Id.click_user).SetIcon(MainActivity.GetDrawable(Resource.Drawable.ic_user_notlogged));

            // Swaps the profile back to the login screen when the user tab is open.
            if (_currentId == Resource.Id.click_user)
            {
                LoadFragment(_currentId, false);
            }

            // A logged-out user always gets English.
            Utils.ChangeLang("en", Context);
        }

        public void HideTabs()
        {
            // Invisible keeps the bar's space in the layout, unlike Gone.
            _bottomNavigation.Visibility = ViewStates.Invisible;
        }

        public void ShowTabs()
        {
            _bottomNavigation.Visibility = ViewStates.Visible;
        }

        public void GoToMapRental()
        {
            // Passing false makes LoadFragment also select the matching tab in the bar.
            LoadFragment(Resource.Id.click_list, false);
        }

        public void GoToMapShare()
        {
            LoadFragment(Resource.Id.click_map, false);
        }
  
        public void GoToProfile()
        {
            LoadFragment(Resource.Id.click_user, false);
        }
    }
}
