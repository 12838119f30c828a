/*
 * Binds past reservations to RecyclerView rows. OnCreateViewHolder inflates history_row_layout
 * into a HistoryViewHolder that looks up its three text views once, and OnBindViewHolder fills
 * them from the item at that position.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using QuaroLix.Droid.Base;

namespace QuaroLix.Droid.Profile.History
{
    /// <summary>
    /// One row per past reservation: vehicle, start time and gross price. Currency must be set
    /// before UpdateItems, as in ChargesAdapter.
    /// </summary>
    public class HistoryAdapter : ZALNODORBaseAdapter<ReservationHistory>
    {
        /// <summary>
        /// The symbol plus its placement: showRight true puts the symbol after the amount.
        /// </summary>
        public (string currency, bool showRight) Currency { get; internal set; }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var holder = (HistoryViewHolder)viewHolder;
            var item = Items[position];

            // A missing vehicle leaves the text as a single space.
            holder.Vehicle.Text = $"{item.ReservationHistoryVehicle?.Brand} {item.ReservationHistoryVehicle?.Model}";
            holder.Date.Text = item.Information?.StartDateTime;
            var gross = item.Information?.Price?.Gross ?? 0;
            // Missing price info shows as 0. With ("€", true) and a gross of 12 the row reads
            // "12€"; with ("$", false) it reads "$12".
            holder.Price.Text = Currency.showRight ? $"{gross}{Currency.currency}" : $"{Currency.currency}{gross}";
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new HistoryViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.history_row_layout, parent, false));
        }
    }

    class HistoryViewHolder : RecyclerView.ViewHolder
    {
        public TextView Vehicle { get; }
        public TextView Date { get; }
        public TextView Price { get; }

        public HistoryViewHolder(View itemView) : base(itemView)
        {
            Vehicle = itemView.FindViewById<TextView>(Resource.Id.history_row_vehicle);
            Date = itemView.FindViewById<TextView>(Resource.Id.history_row_date);
            Price = itemView.FindViewById<TextView>(Resource.Id.history_row_price);
        }
    }
}
