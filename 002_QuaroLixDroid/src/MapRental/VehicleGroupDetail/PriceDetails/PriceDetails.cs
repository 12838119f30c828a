/*
 * Custom panel that inflates the price details layout into itself and shows the breakdown in a
 * vertical list. It exposes a tap on the close button as a HidePriceDetailsClicked event. Views,
 * adapter and UiEvents are set up only in OnFinishInflate, so binding data before then has no
 * effect and subscribing before then finds a null stream. Data goes straight through to
 * PriceDetailsAdapter, and the title must be set before the cost.
 */
using System;
using System.Reactive.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using Core.Presentation.Base;
using Core.Presentation.MapRental.UiEvents.VehicleGroupDetail;
using QuaroLix.Droid.MapRental.VehicleGroupDetail.PriceDetails.Adapter;

namespace QuaroLix.Droid.MapRental.VehicleGroupDetail.PriceDetails
{
    public class PriceDetails : ConstraintLayout
    {
        private View _view;
        private ImageButton _close;
        private RecyclerView _priceDetails;
        private PriceDetailsAdapter _priceDetailsAdapter;

        /// <summary>
        /// Null until OnFinishInflate; each subscription attaches its own Click handler to the
        /// close button and removes it on dispose.
        /// </summary>
        public IObservable<UiEvent> UiEvents;

        public PriceDetails(Context context) : base(context)
        {
            Initialize(context);
        }

        public PriceDetails(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public PriceDetails(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        /// <summary>
        /// Used when wrapping an existing Java object; no layout is inflated here.
        /// </summary>
        protected PriceDetails(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private void Initialize(Context context)
        {
            // Inflating with this as the root adds the layout's views as children, and the
            // returned _view is this panel.
            _view = LayoutInflater.From(context).Inflate(Resource.Layout.view_price_details, this);
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            _close = _view.FindViewById<ImageButton>(Resource.Id.close);
            _priceDetails = _view.FindViewById<RecyclerView>(Resource.Id.priceDetailsList);

            // The adapter reads its strings through the list's context.
            _priceDetailsAdapter = new PriceDetailsAdapter(_priceDetails.Context);
            _priceDetails.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));
            _priceDetails.SetAdapter(_priceDetailsAdapter);

            UiEvents = Observable.FromEventPattern(
                handler => _close.Click += handler,
                handler => _close.Click -= handler)
                .Select(_ => new HidePriceDetailsClicked());
        }

        public void BindData(ReservationCost cost, Price vehicleGroupPrice, (string, bool) currency)
        {
            // The null-conditional call makes this a no-op until OnFinishInflate has created the
            // adapter.
            _priceDetailsAdapter?.BindCost(cost, vehicleGroupPrice, currency);
        }

        public void BindVehicleGroupTitle(string title)
        {
            // Call before BindData, because the adapter copies the title into the first row only
            // when the cost is bound.
            _priceDetailsAdapter?.BindVehicleGroupTitle(title);
        }
    }
}
