/*
 * Shows a list of FAQ entries supplied by a presenter and routes the user back to the screen they
 * came from. A boolean launch argument, read in OnCreate, picks between the login flow and the
 * profile flow when going back. The presenter is resolved and attached in OnStart and detached in
 * OnStop, and it drives the view through BindFAQs, Loading and ShowError. The hardware back press
 * and the on-screen back arrow both end in the same BackPressed routine, which either hands off to
 * the tabs or swaps this fragment for the login or profile fragment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Autofac;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.Transitions;
using Core.Data.Di;
using Core.Data.DTO;
using Core.Domain.Errors;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.FAQ;
using Core.Presentation.Splash.States;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.Login;
using QuaroLix.Droid.Profile;
using System.Collections.Immutable;
using AndroidX.Core.Widget;

namespace QuaroLix.Droid.Faq
{
    internal class FaqFragment : ZALNODORFragment,
        IFAQView
    {
        private FaqAdapter _faqAdapter;
        private FAQPresenter _presenter;
        private ConstraintLayout _root;
        private ProgressBar _loading;
        private RecyclerView _faq;
        private ImageView _back;
        protected override int LayoutResource => Resource.Layout.fragment_faq;

        /// <summary>
        /// Set only from the launch arguments; stays false when the fragment has no Arguments
        /// bundle.
        /// </summary>
        private bool _fromLogin;
        /// <summary>
        /// Bundle key shared by NewInstance (writer) and OnCreate (reader), so the two must stay in
        /// sync.
        /// </summary>
        private const string From = "parent";

        
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if(Arguments != null)
            {
                // Reading from Arguments rather than a constructor parameter lets the value come
                // back when Android recreates the fragment, because the framework restores its
                // arguments bundle.
                _fromLogin = Arguments.GetBoolean(From);
            }
        }

        internal override View InitView(View view)
        {
            // Makes the root consume taps, so touches on empty parts of this screen do not fall
            // through to views laid out behind it.
            view.Clickable = true;
            _root = view as ConstraintLayout;
            
            _loading = view.FindViewById<ProgressBar>(Resource.Id.faqLoading);
            _back = view.FindViewById<ImageView>(Resource.Id.faqBack);
            _faq = view.FindViewById<RecyclerView>(Resource.Id.faqList);
            _faq.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));
            _faq.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));
            _faqAdapter = new FaqAdapter();
            _faq.SetAdapter(_faqAdapter);
            
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // A presenter is resolved from the container on every start and attached before
            // subscriptions are set up, so its calls back into BindFAQs or Loading find the views
            // already built by InitView.
            _presenter = Ioc.Container.Resolve<FAQPresenter>();
            _presenter.AttachView(this);
            SetupSubscription();
        }

        public override void OnStop()
        {
            base.OnStop();
            // Detaching on stop pairs with the attach in OnStart.
            _presenter.DetachView();
        }

        private void SetupSubscription()
        {
            BackPressedDispatcher.OnBackPressedIntent()
                .Where(_ => !IsHidden)
                .Subscribe(ConsumeBackPressed)
                .DisposeWith(Disposables);
            
            Observable
                .FromEventPattern(
                    handler => _back.Click += handler,
                    handler => _back.Click -= handler)
                .Subscribe(_ => BackPressed())
                .DisposeWith(Disposables);
        }

        private void BackPressed()
        {
            // With tabs on screen the fragment only raises a tab navigation event, whose flag is
            // false here and true in the non-login branch. Otherwise it removes itself and adds
            // the login or profile fragment into the login container, with a left-to-right slide.
            if(_fromLogin)
            {
                if(MainActivity?.IsTabPresented() ?? false) {
                    MainActivity?.HandleNavigationEvent(new NavigateToTabs(Resource.Id.click_user, false));
                } else {
                    MainActivity.SupportFragmentManager.BeginTransaction()
                        .SetCustomAnimations(
                            Resource.Animation.slide_in_from_left,
                            Resource.Animation.slide_out_to_right)
                        .Remove(this)
                        .Add(Resource.Id.loginFragmentContainer, new LoginFragment(), nameof(LoginFragment))
                        .CommitAllowingStateLoss();
                }
            }
            else
            {
                if(MainActivity?.IsTabPresented() ?? false) {
                    MainActivity?.HandleNavigationEvent(new NavigateToTabs(Resource.Id.click_user, true));
                } else {
                    MainActivity.SupportFragmentManager.BeginTransaction()
                        .SetCustomAnimations(
                            Resource.Animation.slide_in_from_left,
                            Resource.Animation.slide_out_to_right)
                        .Remove(this)
                        .Add(Resource.Id.loginFragmentContainer, new ProfileFragment(), nameof(ProfileFragment))
                        .CommitAllowingStateLoss();
                }
            }
        }
        
        private void ConsumeBackPressed(Unit unit)
        {
            BackPressed();
        }

        public void BindFAQs(ImmutableList<FAQItem> faq)
        {
            // Animating the root makes the spinner fade out and the list appear together rather
            // than switching at once.
            TransitionManager.BeginDelayedTransition(_root);
            _loading.Visibility = ViewStates.Gone;
            _faq.Visibility = ViewStates.Visible;
            _faqAdapter.UpdateItems(faq);
        }

        public void Loading(bool loading)
        {
            TransitionManager.BeginDelayedTransition(_root);
            // The list and spinner are always opposite: true shows only the spinner, false shows
            // only the list.
            _faq.Visibility = loading ? ViewStates.Gone : ViewStates.Visible;
            _loading.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
        }

        public void ShowError(Error error)
        {
            MainActivity.ShowErrorDialog(error);
        }

        /// <summary>
        /// Defaults to the login flow, so callers from the profile side must pass false explicitly.
        /// </summary>
        internal static FaqFragment NewInstance(bool fromLogin = true)
        {
            var bundle = new Bundle();
            bundle.PutBoolean(From, fromLogin);
            
            var fragment = new FaqFragment
            {
                Arguments = bundle
            };

            return fragment;
        }
    }
}
