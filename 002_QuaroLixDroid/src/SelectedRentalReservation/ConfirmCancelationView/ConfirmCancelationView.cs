/*
 * Hosts the cancellation confirmation sheet. It inflates its layout into itself, and once
 * inflation finishes it looks up the close, confirm and discard buttons and merges their clicks
 * into one UiEvents stream. The close and discard buttons both emit
 * ConfirmCancelationDiscardedClicked, and the confirm button emits CancelReservationClicked.
 * CancelLoading and HideCancelLoading swap the confirm button with a progress spinner, and both
 * rely on the lookups done in OnFinishInflate.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Core.Presentation.Base;
using Core.Presentation.Map.Directions.UiEvents;
using Core.Presentation.RentalReservationDetails.UiEvents;
using EventPattern = System.Reactive.EventPattern<object>;
using System.Reactive.Linq;

namespace QuaroLix.Droid.SelectedRentalReservation.ConfirmCancelationView
{
    public class ConfirmCancelationView : ConstraintLayout
    {
        private View _view;

        private ImageButton _closeButton;

        private Button _confirmCancelButton;

        private Button _cancelButton;

        private ProgressBar _loading;

        /// <summary>
        /// Assigned only in OnFinishInflate, so it is null until that callback has run; subscribers
        /// must wait for it.
        /// </summary>
        public IObservable<UiEvent> UiEvents;

        public ConfirmCancelationView(Context context) : base(context)
        {
            Initialize(context);
        }

        public ConfirmCancelationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public ConfirmCancelationView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        protected ConfirmCancelationView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        private void Initialize(Context context)
        {
            // Passing this as the root attaches the sheet's children directly to this
            // ConstraintLayout, which is why the later lookups can search _view.
            _view = LayoutInflater.From(context).Inflate(Resource.Layout.confirm_cancelation_sheet, this);
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            _closeButton = _view.FindViewById<ImageButton>(Resource.Id.cc_sheet_close_button);
            _confirmCancelButton = _view.FindViewById<Button>(Resource.Id.cc_sheet_cancel_button);
            _cancelButton = _view.FindViewById<Button>(Resource.Id.cc_sheet_cancelation_discarded_button);
            _loading = _view.FindViewById<ProgressBar>(Resource.Id.cc_sheet_cancel_loading);
            // The cast on the first Select makes Merge produce IObservable<UiEvent>, and the other
            // streams join it through covariance. Each subscription attaches its own Click
            // handlers and detaches them when disposed.
            UiEvents =
                Observable.Merge
                (
                    (Observable.FromEventPattern(handler => _closeButton.Click += handler, handler => _closeButton.Click -= handler)).Select(_ => (UiEvent)new ConfirmCancelationDiscardedClicked()),
                    (Observable.FromEventPattern(handler => _confirmCancelButton.Click += handler, handler => _confirmCancelButton.Click -= handler)).Select(_ => new CancelReservationClicked()),
                    (Observable.FromEventPattern(handler => _cancelButton.Click += handler, handler => _cancelButton.Click -= handler)).Select(_ => new ConfirmCancelationDiscardedClicked())
                );
        }

        public void CancelLoading()
        {
            // Invisible rather than Gone keeps the button's space in the layout while the spinner
            // shows.
            _loading.Visibility = ViewStates.Visible;
            _confirmCancelButton.Visibility = ViewStates.Invisible;
        }

        public void HideCancelLoading()
        {
            _loading.Visibility = ViewStates.Invisible;
            _confirmCancelButton.Visibility = ViewStates.Visible;
        }
    }
}
