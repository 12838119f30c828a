/*
 * Binds the vehicles assigned to a station into list rows. StationsAdapter takes its items from
 * the ZALNODORBaseAdapter base and passes the two subjects it was given to every row holder it
 * creates. Each StationVehicleViewHolder sends its bound Vehicle into one subject when its select
 * button is tapped. On a tap of its price button it sends a PriceDetailsOfVehicleInStationClicked
 * carrying the vehicle id into the other.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Presentation.Base;
using Core.Presentation.Map.VehicleCount.UiEvents;
using FFImageLoading;
using QuaroLix.Droid.Base;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace QuaroLix.Droid.Map
{
    internal class StationsAdapter : ZALNODORBaseAdapter<Vehicle>
    {
        private readonly Subject<Vehicle> _selectStationVehicle;
        private readonly Subject<UiEvent> _emitter;

        public (string, bool) Currency { get; internal set; }

        public StationsAdapter(Subject<Vehicle> selectStationVehicle, Subject<UiEvent> emitter)
        {
            // The subjects belong to the caller; the adapter only forwards them, so every row
            // shares the same two streams.
            _emitter = emitter;
            _selectStationVehicle = selectStationVehicle;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new StationVehicleViewHolder(
                LayoutInflater.From(parent.Context).Inflate(Resource.Layout.stations_vehicles_list_item, parent, false),
                _selectStationVehicle, _emitter);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Holders of any other type are left unbound.
            if (holder is not StationVehicleViewHolder stationVehicleViewHolder) { return; }

            // Position indexes the base adapter's Items directly, so that list must match the
            // count the base adapter reports.
            stationVehicleViewHolder.Bind(Items[position]);
        }
    }

    internal class StationVehicleViewHolder : RecyclerView.ViewHolder
    {
        public Button Select { get; }
        public TextView Title { get; }
        public TextView Plate { get; }
        public TextView FuelType { get; }
        public ImageView Image { get; }
        public Button ButtonPrice { get; }

        private Vehicle _vehicle;

        public StationVehicleViewHolder(View itemView, Subject<Vehicle> selectStationVehicle, Subject<Core.Presentation.Base.UiEvent> emitter) : base(itemView)
        {
            Select = itemView.FindViewById<Button>(Resource.Id.vehicle_select_button);
            Title = itemView.FindViewById<TextView>(Resource.Id.vehicle_title);
            Plate = itemView.FindViewById<TextView>(Resource.Id.plate);
            FuelType = itemView.FindViewById<TextView>(Resource.Id.vehicle_fuel_type);
            Image = itemView.FindViewById<ImageView>(Resource.Id.icon_car);
            ButtonPrice = itemView.FindViewById<Button>(Resource.Id.price_button);

            // Subscriptions are made once per holder and read _vehicle only at tap time, so a
            // recycled holder reports whichever vehicle was bound to it last.
            Observable.FromEventPattern(
                handler => Select.Click += handler,
                handler => Select.Click -= handler)
                .Subscribe(_ => selectStationVehicle.OnNext(_vehicle));

            Observable.FromEventPattern(
                handler => ButtonPrice.Click += handler,
                handler => ButtonPrice.Click -= handler)
                .Subscribe(_ => emitter.OnNext(new PriceDetailsOfVehicleInStationClicked(_vehicle.Id)));
        }

        internal void Bind(Vehicle vehicle)
        {
            // The click subscriptions read this field, so it must be set before the row's buttons
            // can report a vehicle.
            _vehicle = vehicle;
            this.Title.Text = _vehicle.Brand + " " + _vehicle.Model;
            this.Plate.Text = _vehicle.Plate;
            this.FuelType.Text = _vehicle.FuelType;
            // The image URL is built from the vehicle id and loaded into the row's ImageView
            // through FFImageLoading.
            ImageService.Instance.LoadUrl(Constants.VehicleImagesAddress(_vehicle.Id.ToString())).Into(this.Image);
        }
    }
}
