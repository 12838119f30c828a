/*
 * Shows one vehicle group in the station rental list: title, image, a small grid of equipment
 * tiles, and the day and total prices. The constructor finds the views once and wires the row
 * click. That click emits VehicleGroupSelected for whichever group Bind stored last. Bind fills
 * every view from the group and builds a fresh EquipmentsAdapter each time, so a recycled row
 * never reuses the previous row's tiles.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Presentation.Base;
using Core.Presentation.MapRental.UiEvents;
using AndroidX.RecyclerView.Widget;
using QuaroLix.Droid.Base;
using FFImageLoading;
using FFImageLoading.Work;

namespace QuaroLix.Droid.MapRental.StationRentals
{
    class StationRentalViewHolder : RecyclerView.ViewHolder

    {
        #region Fields

        VehicleGroup _vehicleGroup;
        EquipmentsAdapter _equipmentsAdapter;

        #endregion
        #region Properties

        public TextView Title { get; }
        public ImageView Image { get; }
        public RecyclerView EquipmentsView { get; }
        public TextView Price { get; }
        public TextView PricePerDay { get; }
        public TextView PerDay { get; }

        #endregion
        public StationRentalViewHolder(View itemView, Subject<UiEvent> selectStationVehicle) : base(itemView)
        {
            Title = itemView.FindViewById<TextView>(Resource.Id.StationName);
            Image = itemView.FindViewById<ImageView>(Resource.Id.VehicleImage);
            EquipmentsView = itemView.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.Equipments);
            PricePerDay = itemView.FindViewById<TextView>(Resource.Id.PricePerDay);
            PerDay = itemView.FindViewById<TextView>(Resource.Id.TextView08);
            Price = itemView.FindViewById<TextView>(Resource.Id.Pricing);

            // Reads the field at click time, so the event carries the group from the latest Bind.
            itemView.Click += (sender, args) => selectStationVehicle?.OnNext(new VehicleGroupSelected(_vehicleGroup));
        }

        internal void Bind(Context context, VehicleGroup vehicleGroup, (string symbol, bool changeDirection) currency)
        {
            _vehicleGroup = vehicleGroup;

            Title.Text = vehicleGroup.Information.Description;
            // The local placeholder is set before the download so a recycled row does not keep
            // showing the previous vehicle's image. The loader then applies its own placeholder
            // while loading and on error, and downsamples to the screen width.
            Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.car_placeholder));

            ImageService.Instance.LoadUrl(Constants.VehicleGroupImagesAddress(vehicleGroup.Id.ToString()))
               .LoadingPlaceholder("vehicle_placeholder.png", FFImageLoading.Work.ImageSource.ApplicationBundle)
               .ErrorPlaceholder("vehicle_placeholder.png", FFImageLoading.Work.ImageSource.ApplicationBundle)
               .DownSample(width: Image.Resources.DisplayMetrics.WidthPixels)
               .Into(Image);

            // This runs on every bind: layout manager and adapter are replaced; the
            // divider decoration is added only once.
            EquipmentsView.SetBackgroundColor(Color.ParseColor(context.GetString(Resource.Color.colorWhite)));
            // Four columns in vertical orientation, matching LimitWithMoreTile(4) below, so the
            // tiles fill a single row.
            EquipmentsView.SetLayoutManager(new AndroidX.RecyclerView.Widget.GridLayoutManager(context, 4, 1, false));
            if (EquipmentsView.ItemDecorationCount == 0) EquipmentsView.AddItemDecoration(new DividerItemDecoration(context, 0));

            _equipmentsAdapter = new EquipmentsAdapter(true);
            // The order matters: reset, append built-in tiles and extras, then limit, then attach
            // the adapter and publish the shortened list.
            _equipmentsAdapter.InitializeEquipments();

            // Each built-in tile is added only when its value exists, so a group without gearbox
            // data shows one tile fewer.
            if (!string.IsNullOrEmpty(vehicleGroup.Information.FuelType)) _equipmentsAdapter.SetFuelType(vehicleGroup.Information.FuelType);

            if (!string.IsNullOrEmpty(vehicleGroup.Information.GearBox)) _equipmentsAdapter.SetGear(vehicleGroup.Information.GearBox);

            if (vehicleGroup.Information.PassengerSeats.HasValue) _equipmentsAdapter.SetSeats(context, (int)vehicleGroup.Information.PassengerSeats.Value);

            if (vehicleGroup.Information.SuitcasesSeats.HasValue) _equipmentsAdapter.SetSuitcaseSeats(context, (int)vehicleGroup.Information.SuitcasesSeats.Value);

            if (vehicleGroup.Equipments != null) _equipmentsAdapter.AddExtraEquipments(vehicleGroup.Equipments);

            _equipmentsAdapter.LimitWithMoreTile(4);

            EquipmentsView.SetAdapter(_equipmentsAdapter);
            // GetItems returns the list after LimitWithMoreTile, which holds at most four tiles
            // including More.
            _equipmentsAdapter.UpdateItems(_equipmentsAdapter.GetItems().ToImmutableList());

            // When changeDirection is true, the symbol goes after the amount. A day price of 39.5
            // with "€" reads "39.50€" when true and "€39.50" when false.
            PricePerDay.Text = currency.changeDirection ? vehicleGroup.PricingModel.DayPrice.Gross.ToString("0.00") + currency.symbol : currency.symbol + vehicleGroup.PricingModel.DayPrice.Gross.ToString("0.00");

            // Same ordering rule, followed by a space and the localized total string.
            Price.Text = currency.changeDirection ? vehicleGroup.TotalCost.Gross.ToString("0.00") + currency.symbol + " " + context.GetString(Resource.String.total) : currency.symbol + vehicleGroup.TotalCost.Gross.ToString("0.00") + " " + context.GetString(Resource.String.total);
        }
    }
}
