/*
 * Binds one price line: quantity prefix and title on the left, the preformatted cost on the right.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using QuaroLix.Droid.Base;

namespace QuaroLix.Droid.MapRental.VehicleGroupDetail.PriceDetails.Adapter
{
    public class PriceDetailsElementHolder : RecyclerView.ViewHolder
    {
        private readonly TextView _textPriceTitle;
        private readonly TextView _textPriceValue;

        public PriceDetailsElementHolder(View itemView) : base(itemView)
        {
            _textPriceTitle = itemView.FindViewById<TextView>(Resource.Id.txtPricesDesc);
            _textPriceValue = itemView.FindViewById<TextView>(Resource.Id.txtPricesVal);
        }

        internal void Bind(PriceElement priceElement)
        {
            // Value and title are joined with a space, e.g. "1x" and the title; summary rows have
            // an empty Value, so their text starts with that space.
            _textPriceTitle.Text = priceElement.Value + " " + StringsExtensions.FirstCharToUpper(priceElement.Title);
            _textPriceValue.Text = priceElement.Cost;
        }
    }
}
