/*
 * A custom popup view for an expired rental reservation. It inflates its layout into itself and
 * exposes clicks on the end-reservation button as UiEvents, mapping each click to
 * ExpiredRentalReservationEndClicked.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Android.Content;
using Android.Locations;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Core.Data;
using Core.Presentation.Base;
using Core.Presentation.RentalReservationDetails.UiEvents;
using QuaroLix.Droid.MapRental.ReservationPopup;

namespace QuaroLix.Droid.MapRental.ExpiredReservation
{
    public class RentalReservationExpired : ConstraintLayout
    {
        private View _view;
        private Button _endReservation;

        public IObservable<UiEvent> UiEvents;

        public RentalReservationExpired(Context context) : base(context)
        {
            Initialize(context);
        }

        /// <summary>
        /// The Android runtime uses this constructor to wrap an existing Java view, so no layout is
        /// inflated here.
        /// </summary>
        protected RentalReservationExpired(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public RentalReservationExpired(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public RentalReservationExpired(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        private void Initialize(Context context)
        {
            _view = LayoutInflater.From(context).Inflate(Resource.Layout.map_rental_reservation_expired_popup, this);
        }

        /// <summary>
        /// The button is looked up only after inflation finishes, so UiEvents stays null until
        /// then. The observable is cold: each subscriber attaches its own Click handler, and
        /// disposing the subscription detaches it again.
        /// </summary>
        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            _endReservation = _view.FindViewById<Button>(Resource.Id.expiredButton);

            UiEvents = Observable.FromEventPattern(handler => _endReservation.Click += handler, handler => _endReservation.Click -= handler)
               .Select(_ => new ExpiredRentalReservationEndClicked());
        }

    }
}
