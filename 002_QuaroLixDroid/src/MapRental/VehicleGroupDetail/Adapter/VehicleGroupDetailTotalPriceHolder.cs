/*
 * Shows the reservation's total and the group's daily price, and emits PriceDetailsClicked when
 * the row is tapped.
 */
using System;
using System.Text;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Core.Data.DTO;
using Core.Presentation.Base;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Core.Presentation.MapRental.UiEvents.VehicleGroupDetail;

namespace QuaroLix.Droid.MapRental.VehicleGroupDetail.Adapter
{
    public class VehicleGroupDetailTotalPriceHolder : RecyclerView.ViewHolder
    {
        #region Fields

        readonly TextView _textTotalPrice;
        readonly TextView _textPricePerDay;

        #endregion

        #region Constructor

        public VehicleGroupDetailTotalPriceHolder(View itemView, Subject<UiEvent> emitter) : base(itemView)
        {
            _textTotalPrice = itemView.FindViewById<TextView>(Resource.Id.TextTotalPrice);
            _textPricePerDay = itemView.FindViewById<TextView>(Resource.Id.TextPricePerDay);

            itemView.Click += (sender, args) => emitter?.OnNext(new PriceDetailsClicked());
        }

        #endregion

        internal void Bind(VehicleGroup vehicleGroup, (string symbol, bool changeDirection) currency, ReservationCost cost)
        {
            // Without a cost, both texts are left as they were.
            if (cost != null)
            {
                // The total comes from the reservation cost. With symbol "$" and 120, it reads
                // "120.00$" when changeDirection is true and "$120.00" otherwise.
                _textTotalPrice.Text = currency.changeDirection ? string.Format("{0:0.00}{1}", cost.Total.Gross, currency.symbol) :
                    string.Format("{0}{1:0.00}", currency.symbol, cost.Total.Gross);
                // The daily price comes from the group's pricing model, not the cost. It reads the
                // localized price_per string, a space, the amount with the symbol on the chosen
                // side, then the day string with no space before it, e.g. price_per $30.00
                // followed by day.
                _textPricePerDay.Text =
                    currency.changeDirection
                        ? string.Format("{0} {1:0.00}{2}{3}", _textPricePerDay.Context.GetString(Resource.String.price_per),
                            vehicleGroup.PricingModel.DayPrice.Gross, currency.symbol, _textPricePerDay.Context.GetString(Resource.String.day))
                        : string.Format("{0} {1}{2:0.00}{3}",
                            _textPricePerDay.Context.GetString(Resource.String.price_per), currency.symbol,
                            vehicleGroup.PricingModel.DayPrice.Gross,
                            _textPricePerDay.Context.GetString(Resource.String.day));
            }
        }
    }
}
