/*
 * Fills a RecyclerView with reservation rows and turns row taps into UI events. The adapter
 * receives a Subject<UiEvent> from its owner and passes that same subject to every holder it
 * creates, so all rows push into one stream. Each holder subscribes to its row's Click once, in
 * its constructor. Bind only swaps the reservation that a later click reports, so a recycled
 * holder reports whichever reservation was bound to it last.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Presentation.Base;
using FFImageLoading;
using QuaroLix.Droid.Base;

namespace QuaroLix.Droid.MapRental.ReservationsList.Adapter
{
    using Reservation = Core.Data.DTO.Reservation;
    public class RentalReservationsListAdapter : ZALNODORBaseAdapter<Reservation>
    {
        private readonly Subject<UiEvent> _emitter;

        public RentalReservationsListAdapter(Subject<UiEvent> emitter)
        {
            _emitter = emitter;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new RentalReservationsHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.RentalReservationItemList, parent, false), _emitter);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Holders of any other type are left untouched.
            if (!(holder is RentalReservationsHolder reservationsHolder)) return;

            reservationsHolder.Bind(Items[position]);
        }
    }

    public class RentalReservationsHolder : RecyclerView.ViewHolder
    {
        public TextView Status { get; }
        public TextView Dates { get; }
        public TextView VehicleGroup { get; }
        public ImageView ImageVehicleGroup { get; }

        /// <summary>
        /// Set by Bind and read by the click subscription, so the click reports the Id of the
        /// reservation the row currently shows.
        /// </summary>
        Reservation _reservation;

        public RentalReservationsHolder(View itemView, Subject<UiEvent> emitter) : base(itemView)
        {
            Status = itemView.FindViewById<TextView>(Resource.Id.reservation_state);
            Dates = itemView.FindViewById<TextView>(Resource.Id.reservation_dates);
            VehicleGroup = itemView.FindViewById<TextView>(Resource.Id.reservation_vehicle_name);
            ImageVehicleGroup = itemView.FindViewById<ImageView>(Resource.Id.reservation_image_vehicle_group);
            Observable.FromEventPattern(handler => itemView.Click += handler, handler => itemView.Click -= handler)
                .Subscribe(_ => emitter.OnNext(new Core.Presentation.MapRental.UiEvents.Reservations.RentalReservationClicked(_reservation.Id)));
        }

        internal void Bind(Reservation reservation)
        {
            _reservation = reservation as Reservation;
            // Closed takes precedence: a closed reservation shows the closed text even when Paid
            // is set, and otherwise Paid chooses between paid and booked. Closed or paid rows use
            // the accent colour and booked rows use the error colour.
            Status.Text = reservation.State == Constants.States.Closed ? ItemView.Context.GetString(Resource.String.closed).ToUpper() : reservation.ReservationInformation.Paid ? ItemView.Context.GetString(Resource.String.paid).ToUpper() : ItemView.Context.GetString(Resource.String.booked).ToUpper();
            Status.SetTextColor(new Color(reservation.State == Constants.States.Closed || reservation.ReservationInformation.Paid ? ItemView.Context.GetColor(Resource.Color.accent) : ItemView.Context.GetColor(Resource.Color.errorColor)));
            // Both ends use day, abbreviated month and four-digit year in the current culture, and
            // the whole range is upper-cased.
            Dates.Text = $"{reservation.ReservationInformation.StartDateTime.ToString("dd MMM yyyy")} - {reservation.ReservationInformation.StopDateTime.ToString("dd MMM yyyy")}".ToUpper();

            // Without a reserved vehicle the text falls back to the description alone, so a group
            // described as Compact shows Compact rather than Compact followed by a dangling
            // separator.
            VehicleGroup.Text = (reservation.VehicleGroup?.Information?.Description ?? string.Empty) + " - " + (reservation.ReservedVehicleDetails?.Name ?? string.Empty);
            if(reservation.ReservedVehicleDetails == null)
                VehicleGroup.Text = reservation.VehicleGroup?.Information?.Description ?? string.Empty;

            // The Active suffix is appended after the upper-casing, so it keeps its own casing.
            if (reservation.State == Constants.States.Active)
                Status.Text += " (Active, go to your vehicle to start!)";

            // No image is requested without a vehicle group. Otherwise the group's Id builds the
            // URL, the bundled placeholder shows while loading and on failure, and the bitmap is
            // downsampled to the screen width.
            if (reservation.VehicleGroup != null)
                ImageService.Instance.LoadUrl(Constants.VehicleGroupImagesAddress(reservation.VehicleGroup.Id.ToString()))
                    .LoadingPlaceholder("vehicle_placeholder.png", FFImageLoading.Work.ImageSource.CompiledResource)
                    .ErrorPlaceholder("vehicle_placeholder.png", FFImageLoading.Work.ImageSource.CompiledResource)
                    .DownSample(ImageVehicleGroup.Resources.DisplayMetrics.WidthPixels)
                    .Into(ImageVehicleGroup);
        }
    }
}
