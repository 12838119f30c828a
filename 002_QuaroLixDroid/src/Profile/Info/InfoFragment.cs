/*
 * Shows a tabbed profile-info screen whose pager holds driver, billing and, optionally, payments
 * pages, with back and refresh buttons above it. InitView caches the widgets and tab titles, then
 * OnViewCreated resolves a presenter from the Autofac container and attaches this view. The pager
 * gets its adapter and tab wiring only in HidePaymentsTab, so it has no pages until that is
 * called. OnStart subscribes the hardware back intent and both buttons into the base type's
 * Disposables. Either back path goes through BackPressed: first the payments page, then tab
 * navigation, and otherwise a swap back to ProfileFragment.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using AndroidX.Fragment.App;
using AndroidX.Core.Content;
using Core.Data.Di;
using Core.Extensions;
using Core.Presentation.ProfileTabsPresenter;
using QuaroLix.Droid.Base;
using Autofac;
using Core.Presentation.Splash.States;
using Fragment = AndroidX.Fragment.App.Fragment;
using System.Reactive.Subjects;
using Google.Android.Material.Tabs;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using Java.Lang;

namespace QuaroLix.Droid.Profile.Info
{
    /// <summary>
    /// Acts as the presenter's view and as the pager's page-change listener, which drives
    /// refresh-button visibility.
    /// </summary>
    public class InfoFragment
        : ZALNODORFragment
        , IProfileTabsView
        , ViewPager.IOnPageChangeListener
    {
        /// <summary>
        /// Resolved in OnViewCreated and detached in OnDestroyView, so it is attached only while
        /// the view hierarchy exists.
        /// </summary>
        private ProfileTabsPresenter _profileTabsPresenter;

        private ImageButton _back;
        private ImageButton _refresh;
        private TabLayout _tabLayout;
        private ViewPager _viewPager;

        /// <summary>
        /// Tab titles read from resources in InitView and handed to each adapter that
        /// HidePaymentsTab creates.
        /// </summary>
        private string _driver;
        private string _billing;
        private string _payments;

        public override void OnStart()
        {
            base.OnStart();
            // Subscriptions are created on every start and collected in Disposables from the base
            // type.
            SetupSubscriptions();
        }

        public override void OnStop()
        {
            base.OnStop();
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            base.OnViewCreated(view, savedInstanceState);
            _profileTabsPresenter = Ioc.Container.Resolve<ProfileTabsPresenter>();
            _profileTabsPresenter.AttachView(this);
        }

        public override void OnDestroyView()
        {
            // Detaches before the base tears the view down, so the presenter stops referring to
            // this view and its widgets.
            _profileTabsPresenter.DetachView();
            base.OnDestroyView();
        }

        protected override int LayoutResource => Resource.Layout.fragment_info;

        internal override View InitView(View view)
        {
            // A clickable root consumes taps on empty areas, so they do not reach views beneath
            // this fragment.
            view.Clickable = true;

            _back = view.FindViewById<ImageButton>(Resource.Id.back_button);

            _refresh = view.FindViewById<ImageButton>(Resource.Id.refresh_button);

            _tabLayout = view.FindViewById<TabLayout>(Resource.Id.tab_layout);

            _viewPager = view.FindViewById<ViewPager>(Resource.Id.vpContainer);

            // The first colour is for unselected tabs, the second for the selected tab.
            _tabLayout.SetTabTextColors(ContextCompat.GetColor(MainActivity, Resource.Color.light_gray),
                ContextCompat.GetColor(MainActivity, Resource.Color.blue_button));
            _tabLayout.SetSelectedTabIndicatorColor(ContextCompat.GetColor(MainActivity, Resource.Color.blue_button));

            _driver = Context.GetString(Resource.String.driver);
            _billing = Context.GetString(Resource.String.billing);
            _payments = Context.GetString(Resource.String.payments);

            return view;
        }

        private void SetupSubscriptions()
        {
            // The filter keeps a hidden instance of this fragment from reacting to system back
            // presses.
            this.BackPressedDispatcher.OnBackPressedIntent()
                .Where(_ => !IsHidden)
                .Subscribe(ConsumeBackPressed)
                .DisposeWith(Disposables);

            // FromEventPattern attaches the Click handler on subscribe and detaches it when the
            // subscription is disposed.
            Observable.FromEventPattern(handler => _back.Click += handler, handler => _back.Click -= handler)
                .Subscribe(_ => BackPressed())
                .DisposeWith(Disposables);

            Observable.FromEventPattern(handler => _refresh.Click += handler, handler => _refresh.Click -= handler)
                .Subscribe(_ => RefreshClicked())
                .DisposeWith(Disposables);
        }

        private void ConsumeBackPressed(Unit unit)
        {
            BackPressed();
        }

        public void BackPressed()
        {
            // Only a payments page gets a chance to consume the back press; other pages fall
            // through.
            var paymentTabPresented = GetCurrentChildFragment();
            if (paymentTabPresented != null)
            {
                if (paymentTabPresented is PaymentsFragment paymentsFragment)
                {
                    // A true result means the payments page handled back itself, so no navigation
                    // happens here.
                    if (paymentsFragment.BackPressed())
                    {
                        return;
                    }
                }
            }

            // Compared with true because the null-conditional yields a null bool when MainActivity
            // is null.
            if (MainActivity?.IsTabPresented() == true)
            {
                MainActivity?.HandleNavigationEvent(new NavigateToTabs(Resource.Id.click_user, IsUserLogged: true));
                return;
            }
            
            // Otherwise this fragment is replaced by a new ProfileFragment in the profile tab
            // container; CommitAllowingStateLoss lets the commit go through even after the
            // activity state was saved.
            MainActivity.SupportFragmentManager.BeginTransaction()
                .SetCustomAnimations(
                    Resource.Animation.enter_in_2,
                    Resource.Animation.exit_out_2)
                .Remove(this)
                .Add(Resource.Id.tab_content_profile, new ProfileFragment(), nameof(ProfileFragment))
                .CommitAllowingStateLoss();
        }

        public Fragment GetCurrentChildFragment()
        {
            // FragmentPagerAdapter tags pages as "android:switcher:<pager id>:<item id>", the item
            // id being the position by default; e.g. CurrentItem 1 finds the BillingFragment.
            // Returns null if that page has not been created yet.
            return ChildFragmentManager.FindFragmentByTag("android:switcher:" + Resource.Id.vpContainer + ":" + _viewPager.CurrentItem);
        }

        private void RefreshClicked()
        {
            var message = ChildFragmentManager.FindFragmentByTag("android:switcher:" + Resource.Id.vpContainer + ":" + _viewPager.CurrentItem);
            if (message == null) return;

            // Page 0 clears the driver form and page 1 the billing form; other pages do nothing.
            // The "as" casts make a page of another type a silent no-op.
            switch (_viewPager.CurrentItem)
            {
                case 0:
                    (message as DriverFragment)?.ClearChanges();
                    break;
                case 1:
                    (message as BillingFragment)?.ClearChanges();
                    break;
            }
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels) {
            var currentFragment = MainActivity.SupportFragmentManager.FindFragmentByTag("android:switcher:" + Resource.Id.vpContainer + ":" + _viewPager.CurrentItem);
        }

        public void OnPageScrollStateChanged(int state) { }


        /// <summary>
        /// Shows refresh only on the two pages that RefreshClicked handles.
        /// </summary>
        public void OnPageSelected(int position)
        {
            switch (position)
            {
                case 0:
                    _refresh.Visibility = ViewStates.Visible;
                    break;
                case 1:
                    _refresh.Visibility = ViewStates.Visible;
                    break;
                default:
                    _refresh.Visibility = ViewStates.Gone;
                    break;
            }
        }

        public void HidePaymentsTab(bool show)
        {
            // true gives 2 pages (driver, billing) and false gives 3, adding payments. Setting
            // OffscreenPageLimit to one less than the page count keeps every page alive, so the
            // tag lookups above find them and their state survives swiping.
            var tabs = show ? 2 : 3;
            _viewPager.OffscreenPageLimit = tabs - 1;
            _viewPager.AddOnPageChangeListener(this);
            _viewPager.Adapter = new InfoViewPagerAdapter(ChildFragmentManager, tabs, _driver, _billing, _payments);
            _tabLayout.SetupWithViewPager(_viewPager);
        }

        /// <summary>
        /// Builds pages by position and labels them with the titles passed in.
        /// </summary>
        internal class InfoViewPagerAdapter : FragmentPagerAdapter
        {
            private string _driver;
            private string _billing;
            private string _payments;

            /// <summary>
            /// The initial 3 is always overwritten by the constructor.
            /// </summary>
            private readonly int Tabs = 3;

            public InfoViewPagerAdapter(FragmentManager fm, int tabs, string driver, string billing, string payments) : base(fm)
            {
                Tabs = tabs;
                _driver = driver;
                _billing = billing;
                _payments = payments;
            }

            public override int Count => Tabs;

            /// <summary>
            /// Any position past 1 yields PaymentsFragment. FragmentPagerAdapter calls GetItem only
            /// when no fragment with that page's tag exists yet.
            /// </summary>
            public override Fragment GetItem(int position)
            {
                switch (position)
                {
                    case 0:
                        return new DriverFragment();
                    case 1:
                        return new BillingFragment();
                    default:
                        return new PaymentsFragment();
                }
            }

            /// <summary>
            /// TabLayout.SetupWithViewPager reads these titles as the tab labels.
            /// </summary>
            public override ICharSequence GetPageTitleFormatted(int position)
            {
                switch (position)
                {
                    case 0:
                        return new Java.Lang.String(_driver);
                    case 1:
                        return new Java.Lang.String(_billing);
                    default:
                        return new Java.Lang.String(_payments);
                }
            }
        }
    }
}
