/*
 * Row holder that shows one section heading string in the vehicle group detail list.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace QuaroLix.Droid.MapRental.VehicleGroupDetail.Adapter
{
    public class VehicleGroupRecyclerHeaderHolder : RecyclerView.ViewHolder
    {
        private readonly TextView _textHeader;

        public VehicleGroupRecyclerHeaderHolder(View itemView) : base(itemView)
        {
            _textHeader = itemView.FindViewById<TextView>(Resource.Id.textSectionHeader);
        }

        /// <summary>
        /// Called with the extras or prices heading, chosen by the row's position.
        /// </summary>
        internal void Bind(string header)
        {
            _textHeader.Text = header;
        }
    }
}
