/*
 * Two RecyclerView holders for the pricing list: one shows only a section title, the other a title
 * and its value. Each looks up its TextViews once at creation, so Bind, which the adapter calls on
 * every reuse, only assigns text.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace QuaroLix.Droid.Map.PricingView.Adapter
{
    public class PriceHeaderViewHolder : RecyclerView.ViewHolder
    {
        TextView _title;

        public PriceHeaderViewHolder(View itemView)
            : base(itemView)
        {
            _title = itemView.FindViewById<TextView>(Resource.Id.pricingheaderitem_title);
        }

        internal void Bind(string title)
        {
            _title.Text = title;
        }
    }

    public class PriceValueViewHolder : RecyclerView.ViewHolder
    {
        TextView _title, _value;

        public PriceValueViewHolder(View itemView)
            : base(itemView)
        {
            _title = itemView.FindViewById<TextView>(Resource.Id.pricingvalueitem_title);
            _value = itemView.FindViewById<TextView>(Resource.Id.pricingvalueitem_value);
        }

        internal void Bind(string title, string value)
        {
            _title.Text = title;
            _value.Text = value;
        }
    }
}
