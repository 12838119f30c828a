/*
 * Holds the views of one vehicle card and turns taps on its price button into
 * PriceDetailsOfVehicleClicked events pushed into the adapter's shared subject.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Presentation.Base;
using Core.Presentation.Map.VehicleCount.UiEvents;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace QuaroLix.Droid.Map.VehicleView
{
    internal class VehicleViewHolder : RecyclerView.ViewHolder
    {
        public ImageView Image    { get; }
        public ImageView FuelType { get; }
        public TextView  Fuel     { get; }
        public TextView  Mileage  { get; }
        public TextView  Title    { get; }
        public TextView  Plate    { get; }
        public Button    ButtonPrice { get; }

        /// <summary>
        /// The click subscription is made once, when the holder is created, and stays with the
        /// holder as it is rebound to other vehicles. The event is created without any vehicle or
        /// position data.
        /// </summary>
        public VehicleViewHolder(View itemView, Subject<UiEvent> emitter)
            : base(itemView)
        {
            Title       = itemView.FindViewById<TextView>(Resource.Id.title);
            Plate       = itemView.FindViewById<TextView>(Resource.Id.plate);
            Image       = itemView.FindViewById<ImageView>(Resource.Id.image);
            Fuel        = itemView.FindViewById<TextView>(Resource.Id.fuel);
            FuelType    = itemView.FindViewById<ImageView>(Resource.Id.fuel_icon);
            Mileage     = itemView.FindViewById<TextView>(Resource.Id.mileage);
            ButtonPrice = itemView.FindViewById<Button>(Resource.Id.price_button);

            Observable.FromEventPattern(handler => ButtonPrice.Click += handler,
                                        handler => ButtonPrice.Click -= handler)
                      .Subscribe(_ => emitter.OnNext(new PriceDetailsOfVehicleClicked()));
        }
    }
}
