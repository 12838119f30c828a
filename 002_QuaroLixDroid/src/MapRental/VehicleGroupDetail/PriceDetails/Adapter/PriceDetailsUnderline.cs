/*
 * Holder for the divider row between item and summary prices; it carries no data, so Bind does
 * nothing.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace QuaroLix.Droid.MapRental.VehicleGroupDetail.PriceDetails.Adapter
{
    public class PriceDetailsUnderline : RecyclerView.ViewHolder
    {
        public PriceDetailsUnderline(View itemView) : base(itemView)
        {
        }

        internal void Bind()
        {
        }
    }
}
