/*
 * Builds the vehicle group detail screen as a RecyclerView list with a fixed frame of seven rows
 * plus one row per extra. GetItemViewType picks each row's holder type from its position and
 * returns a layout resource id. Data arrives through separate setters that store it in fields. The
 * setters for the vehicle group, the reservation and the cost call NotifyDataSetChanged, so every
 * row is rebound. Every holder that reacts to taps gets the same Subject, and the screen reads
 * their events through UiEvents. SetCurrency and SetIsUserLogged do not notify, so they must be
 * called before a notifying setter for the rows to show their values.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using Core.Presentation.Base;
using Core.Presentation.MapRental.UiEvents.VehicleGroupDetail;
using QuaroLix.Droid.MapRental.StationRentals;

namespace QuaroLix.Droid.MapRental.VehicleGroupDetail.Adapter
{
    public class VehicleGroupDetailAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// AsObservable hides the Subject, so subscribers can listen but cannot push events;
        /// holders and EquipmentsDelegate write to _emitter directly.
        /// </summary>
        public IObservable<UiEvent> UiEvents => _emitter.AsObservable();

        /// <summary>
        /// Fixed rows: header, two section headers, protection, total price, pay now and
        /// register-or-pay; extras are added on top of these.
        /// </summary>
        public const int VehicleDetailsRows = 7;
        private readonly Subject<UiEvent> _emitter = new Subject<UiEvent>();

        /// <summary>
        /// Currency symbol plus a flag: true puts the symbol after the amount and false puts it
        /// before, as the holders format prices.
        /// </summary>
        private (string, bool) _currency;
        private VehicleGroup _vehicleGroup;
        private VehicleGroupToReserve _vehicleGroupToReserve;
        private ReservationCost _reservationCost;
        private bool _userIsLogged;

        public VehicleGroupDetailAdapter()
        {
        }

        /// <summary>
        /// With 2 extras the count is 7 + 2 = 9; with no vehicle group or a null Extras list it
        /// stays at 7.
        /// </summary>
        public override int ItemCount {
            get {
                if (_vehicleGroup?.Extras == null) return VehicleDetailsRows;
                return VehicleDetailsRows + _vehicleGroup.Extras.Count;
            }
        }

        /// <summary>
        /// Each branch returns early when the data its holder needs is still null, leaving that row
        /// unbound until a later setter calls NotifyDataSetChanged.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is VehicleGroupHeaderHolder vehicleGroupHeaderHolder)
            {
                if (_vehicleGroup == null) return;
                vehicleGroupHeaderHolder.Bind(_vehicleGroup, new EquipmentsDelegate(_emitter));
            }
            else if (holder is VehicleGroupRecyclerHeaderHolder vehicleGroupRecyclerHeaderHolder)
            {
                // Position 1 gets the vehicle_detail_extras heading; position 3, the only other
                // header position, gets vehicle_detail_prices.
                vehicleGroupRecyclerHeaderHolder.Bind(position == 1
                    ? vehicleGroupRecyclerHeaderHolder.ItemView.Context.GetString(Resource.String.vehicle_detail_extras)
                    : vehicleGroupRecyclerHeaderHolder.ItemView.Context.GetString(Resource.String.vehicle_detail_prices));
            }
            else if (holder is VehicleGroupProtectionHolder vehicleGroupProtectionHolder)
            {
                if (_vehicleGroupToReserve == null || _vehicleGroupToReserve.Protection == null || _reservationCost == null) return;
                vehicleGroupProtectionHolder.Bind(_vehicleGroupToReserve.Protection, _reservationCost, _currency);
            }
            else if (holder is VehicleGroupExtrasHolder vehicleGroupExtrasHolder)
            {
                if (_vehicleGroupToReserve == null || _reservationCost == null) return;
                // Extras start at position 4, so position 4 reads index 0. The index goes into
                // _vehicleGroupToReserve.Extras while the row count comes from
                // _vehicleGroup.Extras, so the former must hold at least as many entries as the
                // latter.
                vehicleGroupExtrasHolder.Bind(_vehicleGroupToReserve.Extras[position - 4], _currency, _reservationCost);
            }
            else if (holder is VehicleGroupDetailTotalPriceHolder vehicleGroupDetailTotalPriceHolder)
            {
                if (_vehicleGroup == null || _reservationCost == null) return;
                vehicleGroupDetailTotalPriceHolder.Bind(_vehicleGroup, _currency, _reservationCost);
            }
            else if (holder is VehicleGroupDetailPayNowHolder vehicleGroupDetailPayNowHolder)
            {
                if (_vehicleGroupToReserve == null) return;
                vehicleGroupDetailPayNowHolder.Bind(_vehicleGroupToReserve, _vehicleGroup);
            }
            else if (holder is VehicleGroupDetailRegisterOrPayHolder vehicleGroupDetailRegisterOrPayHolder)
            {
                // This row is bound without a null check, so its holder receives whatever the
                // fields hold, including null.
                vehicleGroupDetailRegisterOrPayHolder.Bind(_vehicleGroupToReserve, _vehicleGroup, _userIsLogged);
            }
        }

        /// <summary>
        /// Positions above 3 read _vehicleGroup.Extras; with no vehicle group or no extras list
        /// they are laid out as if there were no extras.
        /// </summary>
        public override int GetItemViewType(int position) {
            // Worked example with 2 extras: 0 header, 1 and 3 section headers, 2 protection, 4–5
            // extras, 6 total price, 7 pay now, 8 register-or-pay.
            var extrasCount = _vehicleGroup?.Extras?.Count ?? 0;
            if (position == 0) {
                return Resource.Layout.item_header_details;
            } else if (position == 1 || position == 3) {
                return Resource.Layout.item_vehicle_details_recycler_header;
            } else if (position == 2) {
                return Resource.Layout.item_vehicle_details_protection;
            } else if (position > 3 && position <= 3 + extrasCount) {
                return Resource.Layout.item_vehicle_details_extras;
            } else if (position > 3 + extrasCount && position <= 3 + extrasCount + 1) {
                return Resource.Layout.item_vehicle_group_detail_total_price;
            } else if (position > 3 + extrasCount + 1 && position <= 3 + extrasCount + 2) {
                return Resource.Layout.item_vehicle_group_detail_pay_now;
            } else if (position > 3 + extrasCount + 2) {
                return Resource.Layout.item_vehicle_group_detail_register_or_pay;
            }

            // Reached only for negative positions, since every position from 0 upward matches one
            // of the branches above.
            return Resource.Layout.item_header_details;
        }

        /// <summary>
        /// viewType is the layout resource id from GetItemViewType, so it is inflated directly;
        /// every holder except the header and the section header gets the shared _emitter.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) {
            switch (viewType) {
                case Resource.Layout.item_header_details:
                    return new VehicleGroupHeaderHolder(LayoutInflater.From(parent.Context).Inflate(viewType, parent, false));
                case Resource.Layout.item_vehicle_details_recycler_header:
                    return new VehicleGroupRecyclerHeaderHolder(LayoutInflater.From(parent.Context).Inflate(viewType, parent, false));
                case Resource.Layout.item_vehicle_details_protection:
                    return new VehicleGroupProtectionHolder(LayoutInflater.From(parent.Context).Inflate(viewType, parent, false), _emitter);
                case Resource.Layout.item_vehicle_details_extras:
                    return new VehicleGroupExtrasHolder(LayoutInflater.From(parent.Context).Inflate(viewType, parent, false), _emitter);
                case Resource.Layout.item_vehicle_group_detail_total_price:
                    return new VehicleGroupDetailTotalPriceHolder(LayoutInflater.From(parent.Context).Inflate(viewType, parent, false), _emitter);
                case Resource.Layout.item_vehicle_group_detail_pay_now:
                    return new VehicleGroupDetailPayNowHolder(LayoutInflater.From(parent.Context).Inflate(viewType, parent, false), _emitter);
                case Resource.Layout.item_vehicle_group_detail_register_or_pay:
                    return new VehicleGroupDetailRegisterOrPayHolder(LayoutInflater.From(parent.Context).Inflate(viewType, parent, false), _emitter);
            }

            // Any unknown view type falls back to the header holder, inflated with that same id.
            return new VehicleGroupHeaderHolder(LayoutInflater.From(parent.Context).Inflate(viewType, parent, false));
        }

        public void SetVehicleGroup(VehicleGroup vehicleGroup)
        {
            _vehicleGroup = vehicleGroup;
            NotifyDataSetChanged();
        }

        public void SetVehicleGroupToReserve(VehicleGroupToReserve vehicleGroupToReserve)
        {
            _vehicleGroupToReserve = vehicleGroupToReserve;
            NotifyDataSetChanged();
        }

        public void SetCurrency((string, bool) currency)
        {
            // Does not call NotifyDataSetChanged; the new currency shows only at the next rebind.
            _currency = currency;
        }

        public void SetCost(ReservationCost cost)
        {
            _reservationCost = cost;
            NotifyDataSetChanged();
        }

        public void SetIsUserLogged(bool isLogged)
        {
            // Does not notify either; the register-or-pay row sees the new value only when another
            // setter rebinds the list.
            _userIsLogged = isLogged;
        }
    }

    /// <summary>
    /// Passes equipment tile taps into the shared stream; a new instance wrapping _emitter is
    /// created on each header bind.
    /// </summary>
    public class EquipmentsDelegate : IEquipmentsDelegate
    {
        private Subject<UiEvent> _emitter;
        public EquipmentsDelegate(Subject<UiEvent> emitter)
        {
            _emitter = emitter;
        }
        public void MoreSelected(System.Collections.Generic.List<Equipment> equipments)
        {
            // Pushes a ShowMoreEquipmentsClicked carrying the list to every UiEvents subscriber.
            _emitter.OnNext(new ShowMoreEquipmentsClicked(equipments));
        }
    }
}
