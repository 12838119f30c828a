/*
 * Binds Vehicle items into paged cards, each showing name, plate, fuel level, a fuel-type icon,
 * estimated range and a remote image. Item storage comes from ZALNODORBaseAdapter (Items,
 * ItemCount, UpdateItems). This class adds the currency pair, a DisableClicking flag that
 * VehicleComponent's reserve filter reads, and one Subject into which every view holder pushes
 * price clicks.
 */
using System;
using Android.Graphics.Drawables;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Presentation.Base;
using Core.Presentation.Map.VehicleCount.UiEvents;
using FFImageLoading;
using QuaroLix.Droid.Base;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using FFImageLoading.Work;
using JavaObject = Java.Lang.Object;

namespace QuaroLix.Droid.Map.VehicleView
{
    public class VehicleDetailsAdapter : ZALNODORBaseAdapter<Vehicle>
    {
        public (string Symbol, bool SymbolAfterAmount) Currency { get; internal set; }
        public bool DisableClicking { get; internal set; }
        /// <summary>
        /// A single subject serves all rows. It is handed to each holder in OnCreateViewHolder and
        /// exposed read-only through Emitter.
        /// </summary>
        Subject<UiEvent> _emitter = new Subject<UiEvent>();
        public IObservable<UiEvent> Emitter => _emitter.AsObservable();
        
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder,
                                              int position)
        {
            var viewHolder = holder as VehicleViewHolder;
            // The item is taken from position rather than AdapterPosition. During pending layout
            // changes AdapterPosition can be NO_POSITION (-1), and indexing with it would throw.
            var vehicle = Items[position];

            viewHolder.Title.Text = vehicle.Name;
            viewHolder.Plate.Text = vehicle.Plate;
            
            // Fuel and mileage are written only when present, so rows rely on OnViewRecycled to
            // clear old values. For example, a fuel level of 57.5 shows as 57.50%.
            if (vehicle.Telemetry.FuelLevel != null)
                viewHolder.Fuel.Text = $"{vehicle.Telemetry.FuelLevel.Value:0.00}%";

            // The lower-cased comparison matches "electric" in any letter case, and every other
            // fuel type gets the petrol icon.
            if (vehicle.FuelType.ToLower().Equals("electric"))
                viewHolder.FuelType.SetImageDrawable(viewHolder.FuelType.Context.GetDrawable(Resource.Mipmap.charge_icon));
            else 
                viewHolder.FuelType.SetImageDrawable(viewHolder.FuelType.Context.GetDrawable(Resource.Mipmap.petrol_icon));
            
            if (vehicle.EstimatedMileage != null)
                viewHolder.Mileage.Text = $"~ {System.Math.Round(vehicle.EstimatedMileage.Value, 0)} km";

            // The image URL is built from the vehicle Id. The bundled placeholder covers both
            // loading and failure, and decoding is downsampled to the screen width in pixels.
            ImageService.Instance
                        .LoadUrl(Constants.VehicleImagesAddress(vehicle.Id.ToString()))
                        .LoadingPlaceholder("vehicle_placeholder.png", ImageSource.ApplicationBundle)
                        .ErrorPlaceholder("vehicle_placeholder.png", ImageSource.ApplicationBundle)
                        .DownSample(width: viewHolder.Image.Resources.DisplayMetrics.WidthPixels)
                        .Into(viewHolder.Image);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent,
                                                                    int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context)
                                          .Inflate(Resource.Layout.vehicle_list_item_view, parent, false);

            return new VehicleViewHolder(itemView, _emitter);
        }

        public override void OnViewRecycled(JavaObject holder)
        {
            base.OnViewRecycled(holder);

            // Clears the texts so that a holder reused for a vehicle without fuel or mileage data
            // does not show the previous vehicle's values.
            if (holder is VehicleViewHolder viewHolder)
            {
                viewHolder.Title.Text   = string.Empty;
                viewHolder.Plate.Text   = string.Empty;
                viewHolder.Fuel.Text    = string.Empty;
                viewHolder.Mileage.Text = string.Empty;

                viewHolder.Image.Background = null;
            }
        }
    }
}
