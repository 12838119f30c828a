/*
 * Shows the user's reservation history as the view of ReservationHistoryPresenter. The presenter
 * is resolved from the container and attached in OnStart, then detached in OnStop, so it drives
 * ShowLoading, ShowError and ShowReservationHistory only between those calls. InitView builds the
 * list and its adapter beforehand. Both the system back key and the on-screen back button lead
 * back to the profile.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Autofac;
using Core.Data.Di;
using Core.Data.DTO;
using Core.Domain.Errors;
using Core.Extensions;
using Core.Presentation.Profile.History;
using Core.Presentation.Splash.States;
using QuaroLix.Droid.Base;

namespace QuaroLix.Droid.Profile.History
{
    /// <summary>
    /// The user's past reservations, opened from the profile. Back returns to the profile the
    /// same way the security screen does.
    /// </summary>
    public class HistoryFragment : ZALNODORFragment, IReservationHistoryView
    {
        /// <summary>
        /// Null outside the OnStart–OnStop span.
        /// </summary>
        ReservationHistoryPresenter _historyPresenter;

        ImageButton _back;
        ProgressBar _historyLoading;
        RecyclerView _historyRecycler;
        HistoryAdapter _historyAdapter;

        protected override int LayoutResource => Resource.Layout.history_fragment;

        public override void OnStart()
        {
            base.OnStart();
            _historyPresenter = Ioc.Container.Resolve<ReservationHistoryPresenter>();
            _historyPresenter.AttachView(this);

            // The Where filter skips back presses while this fragment is hidden, so a hidden
            // instance does not navigate.
            BackPressedDispatcher.OnBackPressedIntent()
                .Where(_ => !IsHidden)
                .Subscribe(_ => BackPressed())
                .DisposeWith(Disposables);

            Observable.FromEventPattern(h => _back.Click += h, h => _back.Click -= h)
                .Subscribe(_ => BackPressed())
                .DisposeWith(Disposables);
        }

        public override void OnStop()
        {
            base.OnStop();
            _historyPresenter.DetachView();
            _historyPresenter = null;
        }

        internal override View InitView(View view)
        {
            // A clickable root consumes taps, so touches do not fall through to views beneath the
            // fragment.
            view.Clickable = true;

            _back = view.FindViewById<ImageButton>(Resource.Id.back);
            _historyLoading = view.FindViewById<ProgressBar>(Resource.Id.history_loading);
            _historyRecycler = view.FindViewById<RecyclerView>(Resource.Id.history_recycler);

            // The list is vertical and not reversed, so rows follow the order the presenter
            // supplies.
            _historyRecycler.SetLayoutManager(new LinearLayoutManager(Context.ApplicationContext, RecyclerView.Vertical, false));
            _historyAdapter = new HistoryAdapter();
            _historyRecycler.SetAdapter(_historyAdapter);

            return view;
        }

        private void BackPressed()
        {
            // With the tab bar present, navigation goes to the user tab. Otherwise this fragment
            // is swapped for a new ProfileFragment in profile_container, sliding right.
            if (MainActivity?.IsTabPresented() == true)
            {
                MainActivity?.HandleNavigationEvent(new NavigateToTabs(Resource.Id.click_user, true));
            }
            else
            {
                // CommitAllowingStateLoss lets the swap run even after the activity has saved its
                // state.
                MainActivity.SupportFragmentManager.BeginTransaction()
                    .SetCustomAnimations(Resource.Animation.slide_right_in, Resource.Animation.slide_out_right)
                    .Remove(this)
                    .Add(Resource.Id.profile_container, new ProfileFragment(), "ProfileFragment")
                    .CommitAllowingStateLoss();
            }
        }

        public void ShowLoading(bool loading)
        {
            // The spinner and the list are shown in turn, never together.
            _historyLoading.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
            _historyRecycler.Visibility = loading ? ViewStates.Gone : ViewStates.Visible;
        }

        public void ShowError(Error error)
        {
            MainActivity.ShowErrorDialog(error);
        }

        public void ShowReservationHistory(ImmutableList<ReservationHistory> result, (string Symbol, bool SymbolAfterAmount) currency)
        {
            // The currency is set before the items, so the rows bound through UpdateItems already
            // use it.
            _historyAdapter.Currency = currency;
            _historyAdapter.UpdateItems(result);
        }
    }
}
