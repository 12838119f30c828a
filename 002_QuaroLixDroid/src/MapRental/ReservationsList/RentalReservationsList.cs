/*
 * Hosts a reservations panel made of a title, a loading spinner and a vertical list of
 * reservations. The view creates one Subject and gives it to the list adapter. In OnFinishInflate
 * it merges that subject with clicks on the title into the public UiEvents stream, so row taps and
 * title taps reach the same subscriber. BindReservations loads the rows and then caps the list's
 * height from the screen size, while OpenTable and CloseTable only toggle the list's visibility.
 * ShowLoading blanks the title, and HideLoading restores the text last given to SetTitle.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using Core.Presentation.Base;
using QuaroLix.Droid.Main;
using QuaroLix.Droid.MapRental.ReservationsList.Adapter;

namespace QuaroLix.Droid.MapRental.ReservationsList
{
    public class RentalReservationsList : ConstraintLayout
    {
        View _view;
        TextView _reservationsTitle;
        RecyclerView _rentalReservationsRecyclerView;
        RentalReservationsListAdapter _reservationsAdapter;
        ProgressBar _loading;

        /// <summary>
        /// Shared with the adapter and its holders; row clicks flow through it into UiEvents.
        /// </summary>
        Subject<UiEvent> _emitter = new Subject<UiEvent>();
        /// <summary>
        /// Null until OnFinishInflate runs, so subscribers must attach after inflation finishes.
        /// </summary>
        public IObservable<UiEvent> UiEvents;
        /// <summary>
        /// Remembers the last SetTitle text so HideLoading can restore it after ShowLoading cleared
        /// the title.
        /// </summary>
        private string _tempText;
        private ConstraintSet _constraintSet;
        private ConstraintLayout _constraintLayout;

        public RentalReservationsList(Context context) : base(context) { Initialize(context); }

        public RentalReservationsList(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(context); }

        public RentalReservationsList(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(context); }

        /// <summary>
        /// This constructor does not call Initialize, so no layout is inflated on this path.
        /// </summary>
        protected RentalReservationsList(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        void Initialize(Context context)
        {
            // Passing this as the root attaches the inflated layout to the view, and the returned
            // root is what the later FindViewById calls search.
            _view = LayoutInflater.From(context).Inflate(Resource.Layout.RentalReservationsList, this);
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            _constraintLayout = _view.FindViewById<ConstraintLayout>(Resource.Id.root);
            _reservationsTitle = _view.FindViewById<TextView>(Resource.Id.reservations_title);
            _rentalReservationsRecyclerView = _view.FindViewById<RecyclerView>(Resource.Id.rental_reservations_recycler_view);
            _loading = _view.FindViewById<ProgressBar>(Resource.Id.loading);

            _rentalReservationsRecyclerView.SetBackgroundColor(Color.ParseColor(Context.GetString(Resource.Color.backgroundContainers)));
            _rentalReservationsRecyclerView.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));
            _rentalReservationsRecyclerView.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));

            _reservationsAdapter = new RentalReservationsListAdapter(_emitter);

            _rentalReservationsRecyclerView.SetAdapter(_reservationsAdapter);

            // Title taps become ReservationsArrowClicked events and are merged with the row events
            // coming through the shared subject.
            UiEvents = Observable
                .Merge(
            Observable
                    .FromEventPattern(handler => _reservationsTitle.Click += handler,
                        handler => _reservationsTitle.Click -= handler)
                    .Select(_ => new Core.Presentation.MapRental.UiEvents.Reservations.ReservationsArrowClicked()),
            _emitter.AsObservable());
        }

        public void SetTitle(string text)
        {
            _reservationsTitle.Text = text;
            _tempText = text;
        }

        public void BindReservations(List<Core.Data.DTO.Reservation> reservations, MainActivity mainActivity)
        {
            // The adapter gets an immutable copy, so later changes to the passed list do not reach
            // it.
            _reservationsAdapter.UpdateItems(System.Collections.Immutable.ImmutableList.ToImmutableList(reservations));
            DisplayMetrics displaymetrics = new DisplayMetrics();
            mainActivity.WindowManager.DefaultDisplay.GetMetrics(displaymetrics);

            // Measuring with zero (unspecified) specs yields the title's natural height even
            // before layout has run.
            _reservationsTitle.Measure(0, 0);
            var titleHeight = _reservationsTitle.MeasuredHeight;

            _constraintSet = new ConstraintSet();
            _constraintSet.Clone(_constraintLayout);
            var titleLayoutParams = (ConstraintLayout.LayoutParams)_reservationsTitle.LayoutParameters;
            // The cap is the screen height minus density times the title height plus both title
            // margins. For example, 1920 px, density 2, title 60 and margins 8 and 8 give 1920 -
            // (120 + 16) = 1784.
            _constraintSet.ConstrainMaxHeight(Resource.Id.rental_reservations_recycler_view, (int) (displaymetrics.HeightPixels - (displaymetrics.Density * titleHeight + titleLayoutParams.BottomMargin + titleLayoutParams.TopMargin)));
            _constraintSet.ApplyTo(_constraintLayout);
        }


        public void OpenTable()
        {
            _rentalReservationsRecyclerView.Visibility = ViewStates.Visible;
        }

        public void CloseTable()
        {
            _rentalReservationsRecyclerView.Visibility = ViewStates.Gone;
        }

        public void ShowLoading()
        {
            _loading.Visibility = ViewStates.Visible;
            _reservationsTitle.Text = string.Empty;
        }

        public void HideLoading()
        {
            _loading.Visibility = ViewStates.Gone;
            _reservationsTitle.Text = _tempText;
        }
    }
}
