/*
 * Shows a panel listing a vehicle's prices with numbered footnotes, driven by UI states and
 * reporting taps on its close button as UI events. Render maps ShowPriceDetails to Show followed
 * by BindData, and HidePriceDetails to Hide. Any other state leaves the panel as it is. BindData
 * hands the pricing model and currency tuple to PricingAdapter for the rows, then writes up to two
 * footnotes into the footer itself.
 */
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using Core.Presentation.Base;
using Core.Presentation.Map.VehicleCount.States;
using Core.Presentation.Map.VehicleCount.UiEvents;
using QuaroLix.Droid.Map.PricingView.Adapter;
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace QuaroLix.Droid.Map.PricingView
{
    public class PricingComponent
    {
        private readonly ConstraintLayout _pricingView;
        private readonly RecyclerView _prices;
        private readonly TextView _footer;
        private readonly ImageButton _close;
        private readonly PricingAdapter _pricingAdapter;

        public PricingComponent(View container)
        {
            _pricingView = container.FindViewById<ConstraintLayout>(Resource.Id.pricing_view);
            _prices = container.FindViewById<RecyclerView>(Resource.Id.prices);
            _prices.SetLayoutManager(new LinearLayoutManager(container.Context, LinearLayoutManager.Vertical, false));
            _pricingAdapter = new PricingAdapter();
            _prices.SetAdapter(_pricingAdapter);
            _footer = container.FindViewById<TextView>(Resource.Id.footer_pricing);
            _close = container.FindViewById<ImageButton>(Resource.Id.icon_close_pricing);

            // Each subscriber attaches its own Click handler and detaches it when the subscription
            // is disposed, and every click yields a new ClosePriceDetailsOfVehicleClicked.
            UiEvents = Observable.FromEventPattern(
                                handler => _close.Click += handler,
                                handler => _close.Click -= handler)
                                .Select(_ => new ClosePriceDetailsOfVehicleClicked());
        }

        public IObservable<UiEvent> UiEvents { get; }

        public void BindData(PricingModel priceDetails, (string, bool) currency)
        {
            // The adapter gets the list's context before it prepares rows from the model, and
            // NotifyDataSetChanged then redraws the whole list rather than individual rows.
            _pricingAdapter.SetContext(_prices.Context);
            _pricingAdapter.PrepareData(priceDetails, currency);
            _pricingAdapter.NotifyDataSetChanged();
            // The footer is cleared first because the day-limit note is appended with +=, so text
            // from an earlier binding would otherwise remain.
            _footer.Text = string.Empty;

            if (priceDetails.MinReservationCharge is not null)
            {
                // Item2 picks the format. With Gross 5 and Item1 "€", true gives "1. Minimum
                // charge 5€", while false gives "1. " plus the localized minimum_fee text and then
                // "€5".
                _footer.Text = currency.Item2 ? $"1. Minimum charge {priceDetails.MinReservationCharge.Gross}{currency.Item1}" : $"1. {_footer.Context.GetString(Resource.String.minimum_fee)} {currency.Item1}{priceDetails.MinReservationCharge.Gross}";
            }
            // Both null and zero skip the note. A limit of 1 uses the singular day string and any
            // other value uses the plural, so 3 gives "2. " plus the up_to text, then "3" and the
            // plural days text.
            if (priceDetails.DayLimit is not null && priceDetails.DayLimit != 0)
            {
                var day = priceDetails.DayLimit == 1 ? _footer.Context.GetString(Resource.String.day) : _footer.Context.GetString(Resource.String.days);
                _footer.Text += $"\n2. {_footer.Context.GetString(Resource.String.up_to)} {priceDetails.DayLimit} {day}";
            }
        }

        public void Show() => _pricingView.Visibility = ViewStates.Visible;

        public void Hide() => _pricingView.Visibility = ViewStates.Gone;

        public void Render(UiState state)
        {
            switch (state)
            {
                case ShowPriceDetails showPriceDetails:
                    Show();
                    BindData(showPriceDetails.PricingModel, showPriceDetails.Currency);
                    break;
                case HidePriceDetails _:
                    Hide();
                    break;
            }
        }
    }
}
