/*
 * Shows the final total as a single text of heading and cost.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using QuaroLix.Droid.Base;

namespace QuaroLix.Droid.MapRental.VehicleGroupDetail.PriceDetails.Adapter
{
    public class PriceDetailsFinalHolder : RecyclerView.ViewHolder
    {
        private readonly TextView _textPriceFinal;

        public PriceDetailsFinalHolder(View itemView) : base(itemView)
        {
            _textPriceFinal = itemView.FindViewById<TextView>(Resource.Id.txtPricesFinalVal);
        }

        internal void Bind(PriceElement priceElement)
        {
            // Text is the heading, a space, then the cost, e.g. the upper-cased total heading
            // followed by the formatted total gross.
            _textPriceFinal.Text = priceElement.Title.FirstCharToUpper() + " " + priceElement.Cost;
        }
    }
}
