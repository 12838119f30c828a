/*
 * Row for one optional extra in the vehicle group detail, showing its name, its daily and total
 * price, and either a checkbox or a count. The row, the checkbox and the count text all emit
 * ChooseExtrasClicked with the extra stored by the latest Bind.
 */
using System;
using System.Linq;
using Android.Views;
using Android.Widget;
using Core.Data.DTO;
using AndroidX.RecyclerView.Widget;
using System.Reactive.Subjects;
using Core.Presentation.Base;
using Core.Presentation.MapRental.UiEvents.VehicleGroupDetail;
using System.Reactive.Linq;
using QuaroLix.Droid.Base;

namespace QuaroLix.Droid.MapRental.VehicleGroupDetail.Adapter
{
    public class VehicleGroupExtrasHolder : RecyclerView.ViewHolder
    {
        #region Fields

        /// <summary>
        /// Set in Bind and read by the click handlers at click time.
        /// </summary>
        ExtrasInVehicleGroup _extras;
        readonly CheckBox _checkedExtra;
        readonly TextView _textNumberExtra;
        readonly TextView _textExtra;
        readonly TextView _textPrice;

        #endregion

        #region Constructor

        public VehicleGroupExtrasHolder(View itemView, Subject<UiEvent> emitter) : base(itemView)
        {
            _checkedExtra = itemView.FindViewById<CheckBox>(Resource.Id.CheckedExtra);
            _textNumberExtra = itemView.FindViewById<TextView>(Resource.Id.TextNumberExtra);
            _textExtra = itemView.FindViewById<TextView>(Resource.Id.TextExtra);
            _textPrice = itemView.FindViewById<TextView>(Resource.Id.TextPrice);

            itemView.Click += (sender, args) => emitter?.OnNext(new ChooseExtrasClicked(_extras));
            _checkedExtra.Click += (sender, args) => emitter?.OnNext(new ChooseExtrasClicked(_extras));
            _textNumberExtra.Click += (sender, args) => emitter?.OnNext(new ChooseExtrasClicked(_extras));
        }

        #endregion

        internal void Bind(ExtrasInVehicleGroup extra, (string symbol, bool changeDirection) currency, ReservationCost cost)
        {
            _extras = extra;
            // Prices are matched to the extra by Id; with no match, the price text is cleared.
            var priceDetail = cost.Extras.Data.FirstOrDefault(x => x.Id == extra.Id);
            if (priceDetail != null)
            {
                _textPrice.Text = string.Empty;
                // The first line is the daily price followed by the day string, and the second
                // line is the total. When changeDirection is true, the symbol goes after the
                // amount, as in 5.00€; otherwise it goes before, as in €5.00.
                _textPrice.Text = currency.changeDirection ? string.Format("{0:0.00}{1}{2}", priceDetail.Day.Gross, currency.symbol, _textPrice.Context.GetString(Resource.String.day)) :
                string.Format("{0}{1:0.00}{2}", currency.symbol, priceDetail.Day.Gross, _textPrice.Context.GetString(Resource.String.day));

                _textPrice.Text += "\n";

                _textPrice.Text += currency.changeDirection ? string.Format("{0:0.00}{1}", priceDetail.Total.Gross, currency.symbol) :
                string.Format("{0}{1:0.00}", currency.symbol, priceDetail.Total.Gross);
            }
            else
            {
                _textPrice.Text = string.Empty;
            }

            _textExtra.Text = extra.Alias.FirstCharToUpper();

            _textNumberExtra.Alpha = 0;
            // Only an extra with Toggle true shows the checkbox, checked when Count is 1. Toggle
            // null or false falls through to the count display. Hiding uses Alpha, so both views
            // keep their layout space and stay clickable.
            if (extra.Toggle.HasValue)
            {
                if (extra.Toggle.Value)
                {
                    _textNumberExtra.Alpha = 0;
                    _checkedExtra.Alpha = 1;
                    _checkedExtra.Checked = extra.Count == 1;
                    return;
                }
            }

            _textNumberExtra.Alpha = 1;
            _checkedExtra.Alpha = 0;
            // Count shown as plain text, for example 2 for two units.
            _textNumberExtra.Text = extra.Count.ToString();
        }
    }
}
