/*
 * Adapter for the station's vehicle group list. Each row is a StationRentalViewHolder that shares
 * one subject for click events. Each bind passes the row's group, the stored context and the
 * current Currency.
 */
using System.Reactive.Subjects;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using Core.Presentation.Base;

namespace QuaroLix.Droid.MapRental.StationRentals
{
    class VehicleGroupsAdapter : Base.ZALNODORBaseAdapter<VehicleGroup>
    {
        #region Fields

        readonly Subject<UiEvent> _selectStationVehicle;
        readonly Context _context;

        #endregion

        /// <summary>
        /// Read on every bind, so rows bound after a change show the new currency. Rows already on
        /// screen keep their old text until they are rebound.
        /// </summary>
        public (string symbol, bool changeDirection) Currency { get; internal set; }

        public VehicleGroupsAdapter(Context context, Subject<UiEvent> selectStationVehicle)
        {
            _context = context;
            _selectStationVehicle = selectStationVehicle;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new StationRentalViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.StationRentalCell, parent, false), _selectStationVehicle);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (!(holder is StationRentalViewHolder viewHolder)) return;

            viewHolder.Bind(_context, Items[position], Currency);
        }
    }
}
