/*
 * Turns presentation-layer UI states into fragment transactions on one FragmentManager, and
 * decides which screen fills the main container or the tabs container. HandleEvent is the entry
 * point: it matches the state's runtime type and calls one Show or Hide method, and most Hide
 * methods route back to a map screen. Many methods first look for a TabsAppFragment among the
 * current fragments, either to pick the target container or to clear every fragment before a
 * full-screen flow. Every transaction commits with state loss allowed, so it can run after the
 * activity has saved its state, but the change may then be dropped on restore.
 */
using System;
using System.Linq;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Core.Presentation.Base;
using Core.Presentation.Login.States;
using Core.Presentation.LivePrice.States;
using Core.Presentation.LockUnlock.States;
using Core.Presentation.Map.States;
using Core.Presentation.Map.Trip.States;
using Core.Presentation.MapRental.States;
using Core.Presentation.MapRental.States.Reservations;
using Core.Presentation.Profile.UiStates;
using Core.Presentation.RentalReservationDetails.UiStates;
using Core.Presentation.Splash.States;
using Core.Presentation.Verification.States;
using QuaroLix.Droid.Companies;
using QuaroLix.Droid.Damages;
using QuaroLix.Droid.Filter;
using QuaroLix.Droid.Login;
using QuaroLix.Droid.LivePrice;
using QuaroLix.Droid.Map;
using QuaroLix.Droid.MapRental;
using QuaroLix.Droid.Profile;
using QuaroLix.Droid.Reservation.ConfirmDialog;
using QuaroLix.Droid.SelectedRentalReservation;
using QuaroLix.Droid.Splash;
using QuaroLix.Droid.TabsApp;
using QuaroLix.Droid.VehicleUnlock;
using QuaroLix.Droid.Verification;

namespace QuaroLix.Droid.Main
{
    /// <summary>
    /// Holds no screen state of its own; every decision is made by reading the FragmentManager's
    /// fragment list at the moment of the call.
    /// </summary>
    public class Navigation
    {
        /// <summary>
        /// Shared by every method: both the transactions and each lookup of the current fragments
        /// go through this one manager.
        /// </summary>
        private readonly FragmentManager _supportFragmentManager;

        public Navigation(FragmentManager supportFragmentManager)
        {
            _supportFragmentManager = supportFragmentManager;
        }

        /// <summary>
        /// Replaces whatever fills the main container with a new splash screen sliding in from the
        /// right; SetReorderingAllowed lets the manager collapse redundant operations across
        /// pending transactions.
        /// </summary>
        internal void ShowSplash()
        {
            _supportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left)
                .Replace(Resource.Id.main_fragment_container, new SplashFragment(), "SplashFragment")
                .SetReorderingAllowed(true)
                .CommitAllowingStateLoss();
        }

        /// <summary>
        /// With the defaults, ShowShareMap() builds MapFragment(false, false, 0, 0, 0). Returning
        /// from filters passes true and the saved position, so HideFilters(37.9, 23.7, 500f)
        /// without tabs ends in MapFragment(false, true, 37.9, 23.7, 500f). The first constructor
        /// argument is false here and true in ShowTabShareMap; that and the container are the only
        /// differences.
        /// </summary>
        internal void ShowShareMap(bool fromFilter = false, double latitude = 0, double longitude = 0, float mapRadius = 0)
        {
            _supportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left)
                .Replace(Resource.Id.main_fragment_container, new MapFragment(false, fromFilter, latitude: latitude, longitude: longitude, mapRadius: mapRadius), "MapFragment")
                .SetReorderingAllowed(true)
                .CommitAllowingStateLoss();
        }

        /// <summary>
        /// Places the same map screen in the tabs container inside TabsAppFragment, so it only fits
        /// while that fragment is present; HideFilters and HidePinVerification check for it before
        /// calling this.
        /// </summary>
        internal void ShowTabShareMap(bool fromFilter = false, double latitude = 0, double longitude = 0, float mapRadius = 0)
        {
            _supportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left)
                .Replace(Resource.Id.tabs_app_container, new MapFragment(true, fromFilter, latitude: latitude, longitude: longitude, mapRadius: mapRadius), "MapFragment")
                .SetReorderingAllowed(true)
                .CommitAllowingStateLoss();
        }

        /// <summary>
        /// The rental map uses the tag "MapFragment" as well, so a lookup by that tag returns
        /// whichever map screen is current.
        /// </summary>
        internal void ShowRentalMap()
        {
            _supportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left)
                .Replace(Resource.Id.main_fragment_container, new MapRentalFragment(), "MapFragment")
                .SetReorderingAllowed(true)
                .CommitAllowingStateLoss();
        }

        /// <summary>
        /// Swaps the main container without a tabs check, so a TabsAppFragment sitting there is
        /// replaced along with everything it hosts.
        /// </summary>
        internal void ShowCompanies()
        {
            _supportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left)
                .Replace(Resource.Id.main_fragment_container, new CompaniesFragment(), "CompaniesFragment")
                .SetReorderingAllowed(true)
                .CommitAllowingStateLoss();
        }

        /// <summary>
        /// The fragment instance is created before the transaction so that the same object can
        /// receive the tab index and login flag after the commit.
        /// </summary>
        internal void ShowTabs(int id, bool isUserLogged)
        {
            var tabsApp = new TabsAppFragment();
            // The login and profile sub-screens (FAQ, security, settings...) sit in containers over
            // the main one, so the tabs come back without them.
            _supportFragmentManager.Fragments.Where(f => f.Id == Resource.Id.profile_container || f.Id == Resource.Id.container).ToList()
                .ForEach(screen => _supportFragmentManager.BeginTransaction().Remove(screen).CommitAllowingStateLoss());

            // The overlay removals above and this replace are separate transactions, committed in
            // that order.
            _supportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left)
                .Replace(Resource.Id.main_fragment_container, tabsApp, "TabsApp")
                .SetReorderingAllowed(true)
                .CommitAllowingStateLoss();

            // Commit only schedules the transaction, so this call reaches the new instance before
            // it is attached or has a view.
            tabsApp.SetTabIndex(id, isUserLogged);
        }

        /// <summary>
        /// Clears every top-level fragment, each in its own transaction, and then adds the
        /// reservation details. It uses Add instead of Replace because the removals have already
        /// emptied the container.
        /// </summary>
        internal void ShowSelectedRentalReservation()
        {
            var allFragments = _supportFragmentManager.Fragments;
            // ToList takes a snapshot of the fragments to remove, and the null-conditional skips
            // the loop when the list is null.
            allFragments?.ToList().ForEach(fragment =>
            {
                _supportFragmentManager
                    .BeginTransaction()
                    .SetCustomAnimations(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right)
                    .Remove(fragment)
                    .SetReorderingAllowed(true)
                    .CommitAllowingStateLoss();
            });

            // Uses the same left-side slide animations as the removals above.
            _supportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right)
                .Add(Resource.Id.main_fragment_container, new SelectedRentalReservationFragment(), "SelectedRentalReservationFragment")
                .SetReorderingAllowed(true)
                .CommitAllowingStateLoss();
        }

        /// <summary>
        /// Opens the filters where the user already is: inside the tabs container when
        /// TabsAppFragment is present, otherwise over the whole main container.
        /// </summary>
        internal void ShowFilters(double latitude, double longitude, float mapRadius)
        {
            // Fragments reflects only executed transactions, so a TabsAppFragment committed
            // moments ago may not be counted yet.
            var tabsApp = _supportFragmentManager.Fragments.Any(x => x is TabsAppFragment);

            if (tabsApp)
            {
                _supportFragmentManager
                    .BeginTransaction()
                    .SetCustomAnimations(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right)
                    .Replace(Resource.Id.tabs_app_container, new FilterFragment(latitude, longitude, mapRadius), "FilterFragment")
                    .SetReorderingAllowed(true)
                    .CommitAllowingStateLoss();

                // Returning here stops the main-container replace below from also running.
                return;
            }

            _supportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right)
                .Replace(Resource.Id.main_fragment_container, new FilterFragment(latitude, longitude, mapRadius), "FilterFragment")
                .SetReorderingAllowed(true)
                .CommitAllowingStateLoss();
        }

        /// <summary>
        /// Closing the filters rebuilds the map with fromFilter true and the position and radius
        /// handed back by the filter screen. The container is chosen by the same tabs test as in
        /// ShowFilters.
        /// </summary>
        internal void HideFilters(double latitude, double longitude, float mapRadius)
        {
            var tabsApp = _supportFragmentManager.Fragments.Any(x => x is TabsAppFragment);

            if (tabsApp)
            {
                ShowTabShareMap(true, latitude, longitude, mapRadius);
            }
            else
            {
                ShowShareMap(true, latitude, longitude, mapRadius);
            }
        }

        /// <summary>
        /// Replaces the main container outright, so a TabsAppFragment in it is removed as well.
        /// </summary>
        internal void ShowLogin()
        {
            _supportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right)
                .Replace(Resource.Id.main_fragment_container, new LoginFragment(), "LoginFragment")
                .SetReorderingAllowed(true)
                .CommitAllowingStateLoss();
        }

        /// <summary>
        /// When goToRental is true the user lands on the rental map; when it is false they land on
        /// the share map at the default position 0,0 with radius 0.
        /// </summary>
        internal void HideLogin(bool goToRental)
        {
            if (goToRental)
            {
                ShowRentalMap();
            }
            else
            {
                ShowShareMap();
            }
        }

        internal void ShowProfile()
        {
            _supportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right)
                .Replace(Resource.Id.main_fragment_container, new ProfileFragment(), "ProfileFragment")
                .SetReorderingAllowed(true)
                .CommitAllowingStateLoss();
        }

        /// <summary>
        /// Routes the same way as HideLogin, driven by the profile state's flag.
        /// </summary>
        internal void HideProfile(bool goToRental)
        {
            if (goToRental)
            {
                ShowRentalMap();
            }
            else
            {
                ShowShareMap();
            }
        }

        /// <summary>
        /// Shows the confirm dialog in only two layouts, and only when no dialog with that tag
        /// exists yet: exactly one fragment, or exactly two fragments with one of them a
        /// TabsAppFragment. For example, [MapFragment] shows it and [TabsAppFragment, MapFragment]
        /// shows it, while three fragments, or two without tabs, show nothing. The tag check
        /// prevents a second dialog; once Show executes, the dialog itself is one of the fragments.
        /// </summary>
        internal void ShowReservationReport()
        {
            if ((_supportFragmentManager.Fragments).Count == 1 &&
                _supportFragmentManager.FindFragmentByTag("ConfirmReservationFragment") == null)
            {
                new ConfirmReservationFragment().Show(_supportFragmentManager, "ConfirmReservationFragment");
            }
            else if (_supportFragmentManager.Fragments.Count == 2)
            {
                var tabsApp = _supportFragmentManager.Fragments.Any(x => x is TabsAppFragment);

                if (tabsApp && _supportFragmentManager.FindFragmentByTag("ConfirmReservationFragment") == null)
                {
                    new ConfirmReservationFragment().Show(_supportFragmentManager, "ConfirmReservationFragment");
                }
            }
        }

        /// <summary>
        /// With tabs up, every top-level fragment is removed first so the unlock screen starts from
        /// an empty manager; without tabs, the replace alone swaps the main container.
        /// </summary>
        internal void ShowUnlock()
        {
            var tabsApp = _supportFragmentManager.Fragments.Any(x => x is TabsAppFragment);

            if (tabsApp)
            {
                var allFragments = _supportFragmentManager.Fragments;
                allFragments?.ToList().ForEach(fragment =>
                {
                    _supportFragmentManager
                        .BeginTransaction()
                        .SetCustomAnimations(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right)
                        .Remove(fragment)
                        .SetReorderingAllowed(true)
                        .CommitAllowingStateLoss();
                });
            }

            // The back animation variants are used here and in ShowLivePrice. ShowLock shows the
            // same VehicleUnlockFragment with the bottom-to-top animation instead.
            _supportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_in_left_back, Resource.Animation.slide_out_right_back)
                .Replace(Resource.Id.main_fragment_container, new VehicleUnlockFragment(), "VehicleUnlockFragment")
                .SetReorderingAllowed(true)
                .CommitAllowingStateLoss();
        }

        /// <summary>
        /// Always lands on the main-container share map with default arguments; no tabs test is
        /// made here.
        /// </summary>
        internal void HideLockUnlock()
        {
            ShowShareMap();
        }

        /// <summary>
        /// Picks the container with the same tabs test as ShowFilters.
        /// </summary>
        internal void ShowPinVerification()
        {
            var tabsApp = _supportFragmentManager.Fragments.Any(x => x is TabsAppFragment);

            if (tabsApp)
            {
                _supportFragmentManager
                    .BeginTransaction()
                    .SetCustomAnimations(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right)
                    .Replace(Resource.Id.tabs_app_container, new VerificationFragment(), "VerificationFragment")
                    .SetReorderingAllowed(true)
                    .CommitAllowingStateLoss();
            }
            else
            {
                _supportFragmentManager
                    .BeginTransaction()
                    .SetCustomAnimations(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right)
                    .Replace(Resource.Id.main_fragment_container, new VerificationFragment(), "VerificationFragment")
                    .SetReorderingAllowed(true)
                    .CommitAllowingStateLoss();
            }
        }

        /// <summary>
        /// Returns to the map in whichever container the tabs test selects, using all-default
        /// arguments, so no filter position is carried over.
        /// </summary>
        internal void HidePinVerification()
        {
            var tabsApp = _supportFragmentManager.Fragments.Any(x => x is TabsAppFragment);

            if (tabsApp)
            {
                ShowTabShareMap();
            }
            else
            {
                ShowShareMap();
            }
        }
        
        /// <summary>
        /// Runs the same clear-then-replace sequence as ShowUnlock, with the live price screen as
        /// the target.
        /// </summary>
        internal void ShowLivePrice()
        {
            var tabsApp = _supportFragmentManager.Fragments.Any(x => x is TabsAppFragment);

            if (tabsApp)
            {
                var allFragments = _supportFragmentManager.Fragments;
                allFragments?.ToList().ForEach(fragment =>
                {
                    _supportFragmentManager
                        .BeginTransaction()
                        .SetCustomAnimations(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right)
                        .Remove(fragment)
                        .SetReorderingAllowed(true)
                        .CommitAllowingStateLoss();
                });
            }

            _supportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_in_left_back, Resource.Animation.slide_out_right_back)
                .Replace(Resource.Id.main_fragment_container, new LivePriceFragment(), "LivePriceFragment")
                .SetReorderingAllowed(true)
                .CommitAllowingStateLoss();
        }

        /// <summary>
        /// Dispatches on the state's runtime type; a state that matches no case is ignored and
        /// leaves the screens unchanged.
        /// </summary>
        internal void HandleEvent(UiState state)
        {
            switch (state)
            {
                case ShowLogin _:
                    ShowLogin();
                    break;
                case HideLogin loginState:
                    HideLogin(loginState.GoToRental);
                    break;
                case ShowFilters showFilters:
                    ShowFilters(showFilters.Latitude, showFilters.Longitude, showFilters.RadiusOnFilterClick);
                    break;
                case HideFilters hideFilters:
                    HideFilters(hideFilters.Latitude, hideFilters.Longitude, hideFilters.RadiusOnFilterClick);
                    break;
                case ShowProfile _:
                    ShowProfile();
                    break;
                case HideProfile profileState:
                    HideProfile(profileState.GoToRental);
                    break;
                case ShowPinVerification _:
                    ShowPinVerification();
                    break;
                case HidePinVerification _:
                    HidePinVerification();
                    break;
                // IsRentalReservation chooses between the reservation details screen and the
                // vehicle unlock screen; both open with the bottom-to-top animation.
                case ShowLock lockState:
                    if (lockState.IsRentalReservation)
                    {
                        ShowLockInRentalReservation();
                    }
                    else
                    {
                        ShowLock();
                    }

                    break;
                case ShowUnlock _:
                    ShowUnlock();
                    break;
                case HideLockUnlock _:
                    HideLockUnlock();
                    break;
                case ShowLivePrice _:
                    ShowLivePrice();
                    break;
                case HideLivePrice _:
                    HideLivePrice();
                    break;
                case ShowDamages _:
                    ShowDamages();
                    break;
                // Any ReservationState reaches ShowReservationReport, which may itself decide to
                // show nothing.
                case ReservationState _:
                    ShowReservationReport();
                    break;
                case NavigateToShareMap _:
                    ShowShareMap();
                    break;
                case NavigateToRentalMap _:
                    ShowRentalMap();
                    break;
                case NavigateToTabs tabsState:
                    ShowTabs(tabsState.Index, tabsState.IsUserLogged);
                    break;
                // With tabs, Resource.Id.click_list is passed as the tab index and the user is
                // treated as logged in; without tabs, the rental map fills the main container.
                case RentalReservationDeselected reservationState:
                    if (reservationState.HasTabs)
                    {
                        ShowTabs(Resource.Id.click_list, true);
                    }
                    else
                    {
                        ShowRentalMap();
                    }

                    break;
                case ReservationDetailsState _:
                    ShowSelectedRentalReservation();
                    break;
                case NavigateToCompanies _:
                    ShowCompanies();
                    break;
            }
        }

        /// <summary>
        /// Runs the same tabs clear-out as the lock flows, then builds the screen through
        /// DamagesFragment.NewInstance(true) instead of a constructor.
        /// </summary>
        private void ShowDamages()
        {
            var tabsApp = _supportFragmentManager.Fragments.Any(x => x is TabsAppFragment);

            if (tabsApp)
            {
                var allFragments = _supportFragmentManager.Fragments;
                allFragments?.ToList().ForEach(fragment =>
                {
                    _supportFragmentManager
                        .BeginTransaction()
                        .SetCustomAnimations(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right)
                        .Remove(fragment)
                        .SetReorderingAllowed(true)
                        .CommitAllowingStateLoss();
                });
            }

            _supportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_in_translate_from_bottom, Resource.Animation.slide_out_translate_to_top)
                .Replace(Resource.Id.main_fragment_container, DamagesFragment.NewInstance(true), "DamagesFragment")
                .SetReorderingAllowed(true)
                .CommitAllowingStateLoss();
        }

        /// <summary>
        /// Like HideLockUnlock, this always lands on the main-container share map with default
        /// arguments.
        /// </summary>
        internal void HideLivePrice()
        {
            ShowShareMap();
        }

        internal void ShowLock()
        {
            var tabsApp = _supportFragmentManager.Fragments.Any(x => x is TabsAppFragment);

            if (tabsApp)
            {
                var allFragments = _supportFragmentManager.Fragments;
                allFragments?.ToList().ForEach(fragment =>
                {
                    _supportFragmentManager
                        .BeginTransaction()
                        .SetCustomAnimations(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right)
                        .Remove(fragment)
                        .SetReorderingAllowed(true)
                        .CommitAllowingStateLoss();
                });
            }

            _supportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_in_translate_from_bottom, Resource.Animation.slide_out_translate_to_top)
                .Replace(Resource.Id.main_fragment_container, new VehicleUnlockFragment(), "VehicleUnlockFragment")
                .SetReorderingAllowed(true)
                .CommitAllowingStateLoss();
        }

        /// <summary>
        /// Differs from ShowLock only in the fragment it adds: reservation details instead of
        /// vehicle unlock.
        /// </summary>
        internal void ShowLockInRentalReservation()
        {
            var tabsApp = _supportFragmentManager.Fragments.Any(x => x is TabsAppFragment);

            if (tabsApp)
            {
                var allFragments = _supportFragmentManager.Fragments;
                allFragments?.ToList().ForEach(fragment =>
                {
                    _supportFragmentManager
                        .BeginTransaction()
                        .SetCustomAnimations(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right)
                        .Remove(fragment)
                        .SetReorderingAllowed(true)
                        .CommitAllowingStateLoss();
                });
            }

            _supportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_in_translate_from_bottom, Resource.Animation.slide_out_translate_to_top)
                .Replace(Resource.Id.main_fragment_container, new SelectedRentalReservationFragment(), "SelectedRentalReservationFragment")
                .SetReorderingAllowed(true)
                .CommitAllowingStateLoss();
        }
    }
}
