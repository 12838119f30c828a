/*
 * Shows the first extension step for a rental reservation: a close button, a more-options button
 * and two fixed extension buttons, each extension button with its own progress spinner. After
 * inflation, OnFinishInflate finds the controls and merges their clicks into UiEvents, mapping
 * each button to one event type. Callers then fill in the prices through SetSmallCost and
 * SetBigCost. While a request runs, callers swap a button for its spinner using the Show and Hide
 * loading pairs.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Core.Presentation.Base;
using Core.Presentation.RentalReservationDetails.UiEvents;
using System.Reactive.Linq;

namespace QuaroLix.Droid.SelectedRentalReservation.ExtendStep1View
{
    public class RentalReservationExtendStep1View : ConstraintLayout
    {
        private View _view;

        private ImageButton _closeButton;

        private Button _moreOptionsButton;

        private Button _smallExtendButton;

        private Button _bigExtendButton;

        private ProgressBar _loadingBig;

        private ProgressBar _loadingSmall;

        /// <summary>
        /// Null until OnFinishInflate runs, because the buttons it listens to are looked up there.
        /// </summary>
        public IObservable<UiEvent> UiEvents;

        public RentalReservationExtendStep1View(Context context) : base(context)
        {
            Initialize(context);
        }

        public RentalReservationExtendStep1View(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public RentalReservationExtendStep1View(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        protected RentalReservationExtendStep1View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        private void Initialize(Context context)
        {
            // Attaches the step layout to this view; the controls are not looked up here but after
            // inflation finishes.
            _view = LayoutInflater.From(context).Inflate(Resource.Layout.re_details_extend_step_1_view, this);
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            _closeButton = _view.FindViewById<ImageButton>(Resource.Id.re_details_extend_step_1_close_button);
            _moreOptionsButton = _view.FindViewById<Button>(Resource.Id.re_details_extend_step_1_more_options_button);
            _smallExtendButton = _view.FindViewById<Button>(Resource.Id.re_details_extend_step_1_small_time_extend);
            _bigExtendButton = _view.FindViewById<Button>(Resource.Id.re_details_extend_step_1_big_time_extend);
            _loadingBig = _view.FindViewById<ProgressBar>(Resource.Id.re_details_extend_step_1_big_extend_loading);
            _loadingSmall = _view.FindViewById<ProgressBar>(Resource.Id.re_details_extend_step_1_small_extend_loading);
            // The UiEvent cast types the merged stream. The four sources map close, more options,
            // small extend and big extend clicks to their own events, and each subscription adds
            // and later removes its Click handlers.
            UiEvents =
                Observable.Merge
                (
                    (Observable.FromEventPattern(handler => _closeButton.Click += handler, handler => _closeButton.Click -= handler)).Select(_ => (UiEvent)new RentalReservationExtendStep1CloseClicked()),
                    (Observable.FromEventPattern(handler => _moreOptionsButton.Click += handler, handler => _moreOptionsButton.Click -= handler)).Select(_ => new SetCustomDateInExtendClicked()),
                    (Observable.FromEventPattern(handler => _smallExtendButton.Click += handler, handler => _smallExtendButton.Click -= handler)).Select(_ => new RentalReservationSmallExtendAsked()),
                    (Observable.FromEventPattern(handler => _bigExtendButton.Click += handler, handler => _bigExtendButton.Click -= handler)).Select(_ => new RentalReservationBigExtendAsked())
                    
                );
        }

        public void SetSmallCost(double cost)
        {
            // Builds the label from a string resource, the cost in parentheses and a euro sign.
            // The double uses default current-culture formatting, so 12.5 shows as (12.5)€ and 12
            // as (12)€.
            _smallExtendButton.Text = $"{_smallExtendButton.Context.GetString(Resource.String.rd_reservation_extend_step_1_time_card_big_title)} ({cost})€";
        }

        public void SetBigCost(double cost)
        {
            _bigExtendButton.Text = $"{_bigExtendButton.Context.GetString(Resource.String.rd_reservation_extend_step_1_time_card_big_title2)} ({cost})€";
        }

        /// <summary>
        /// Hides the button with Invisible so its space stays while the spinner shows; the Hide
        /// methods later remove the spinner with Gone.
        /// </summary>
        public void ShowBigLoading()
        {
            _loadingBig.Visibility = ViewStates.Visible;
            _bigExtendButton.Visibility = ViewStates.Invisible;
        }

        public void ShowSmallLoading()
        {
            _loadingSmall.Visibility = ViewStates.Visible;
            _smallExtendButton.Visibility = ViewStates.Invisible;
        }

        public void HideBigLoading()
        {
            // Undoes ShowBigLoading by setting both visibilities outright, so it gives the same
            // result whether or not a show came first.
            _loadingBig.Visibility = ViewStates.Gone;
            _bigExtendButton.Visibility = ViewStates.Visible;
        }

        public void HideSmallLoading()
        {
            _loadingSmall.Visibility = ViewStates.Gone;
            _smallExtendButton.Visibility = ViewStates.Visible;
        }
    }
}
