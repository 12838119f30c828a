/*
 * Fills the top row of the vehicle group detail list with a vehicle image, loaded by group id, and
 * a four-column grid of equipment tiles. On each call, Bind builds a fresh EquipmentsAdapter and
 * feeds it whichever of the fuel, gearbox, seat and suitcase values are present, plus the group's
 * equipment list. It then caps the adapter with a more tile and attaches it to the inner
 * RecyclerView. EquipmentsCollectionAdapter turns the same kind of data into Equipment entries
 * with negative ids. EquipmentCollectionViewHolder maps those ids, and two positive ones, to
 * icons.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using FFImageLoading;
using QuaroLix.Droid;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.MapRental.StationRentals;
using Core.Domain.App;
using System.Collections.Immutable;

namespace QuaroLix.Droid.MapRental.VehicleGroupDetail.Adapter
{
    public class VehicleGroupHeaderHolder : RecyclerView.ViewHolder
    {
        private readonly ImageView _imageVehicle;
        private readonly RecyclerView _recyclerElements;

        private EquipmentsAdapter _equipmentsAdapter;

        public VehicleGroupHeaderHolder(View itemView) : base(itemView)
        {
            _imageVehicle = itemView.FindViewById<ImageView>(Resource.Id.imageVehicleDetail);
            _recyclerElements = itemView.FindViewById<RecyclerView>(Resource.Id.recyclerElements);
        }

        internal void Bind(VehicleGroup vehicleGroup, IEquipmentsDelegate equipmentsDelegate)
        {
            // The image URL is built from the group id. The same placeholder shows while loading
            // and on failure, and the bitmap is downsampled to the screen width in pixels.
            ImageService.Instance.LoadUrl(Constants.VehicleGroupImagesAddress(vehicleGroup.Id.ToString()))
                        .LoadingPlaceholder("vehicle_placeholder.png", FFImageLoading.Work.ImageSource.CompiledResource)
                        .ErrorPlaceholder("vehicle_placeholder.png", FFImageLoading.Work.ImageSource.CompiledResource)
                        .DownSample(_imageVehicle.Resources.DisplayMetrics.WidthPixels)
                        .Into(_imageVehicle);

            // A new four-column vertical grid layout manager is set on every bind.
            _recyclerElements.SetLayoutManager(new GridLayoutManager(_imageVehicle.Context, 4, GridLayoutManager.Vertical, false));
            // The count check stops a recycled holder from adding another divider decoration each
            // time it is rebound.
            if (_recyclerElements.ItemDecorationCount == 0) _recyclerElements.AddItemDecoration(new DividerItemDecoration(_imageVehicle.Context, DividerItemDecoration.Horizontal));

            // A new adapter per bind, so tiles from a previously bound group do not carry over.
            _equipmentsAdapter = new EquipmentsAdapter(false);
            _equipmentsAdapter.SetDelegate(equipmentsDelegate);
            _equipmentsAdapter.InitializeEquipments();
            // vehicleGroup.Information is dereferenced without a null check, so it must be set;
            // each field adds a tile only when it is present.
            if (!string.IsNullOrEmpty(vehicleGroup.Information.FuelType)) {
                _equipmentsAdapter.SetFuelType(vehicleGroup.Information.FuelType);
            }
            if (!string.IsNullOrEmpty(vehicleGroup.Information.GearBox)) {
                _equipmentsAdapter.SetGear(vehicleGroup.Information.GearBox);
            }
            if (vehicleGroup.Information.PassengerSeats != null) {
                // PassengerSeats is nullable; the cast runs only after the null check.
                _equipmentsAdapter.SetSeats(_recyclerElements.Context, (int)vehicleGroup.Information.PassengerSeats);
            }
            if (vehicleGroup.Information.SuitcasesSeats != null) {
                _equipmentsAdapter.SetSuitcaseSeats(_recyclerElements.Context, (int)vehicleGroup.Information.SuitcasesSeats);
            }
            if (vehicleGroup.Equipments != null) {
                _equipmentsAdapter.AddExtraEquipments(vehicleGroup.Equipments);
            }


            // Called with 4, the same number as the grid's column count, before the adapter is
            // attached.
            _equipmentsAdapter.LimitWithMoreTile(4);
            _recyclerElements.SetAdapter(_equipmentsAdapter);
            // UpdateItems receives an immutable copy of GetItems().
            _equipmentsAdapter.UpdateItems(_equipmentsAdapter.GetItems().ToImmutableList());
        }
    }

    /// <summary>
    /// Collects equipment entries in _items. Pseudo entries for fuel, gearbox, seats and suitcases
    /// use ids -1 to -4 so the view holder can choose their icons.
    /// </summary>
    class EquipmentsCollectionAdapter : ZALNODORBaseAdapter<Equipment>
    {
        public List<Equipment> _items { get; private set; }

        public EquipmentsCollectionAdapter() : base()
        {
            _items = new List<Equipment>();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new EquipmentCollectionViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_equipment, parent, false));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Holders of any other type are left untouched.
            if (!(holder is EquipmentCollectionViewHolder viewHolder)) return;

            viewHolder.Bind(Items[position]);
        }

        public void SetFuelType(string fuelType)
        {
            // Id -1 marks the fuel tile; the fuel text is shown with its first character
            // upper-cased.
            _items.Add(new Equipment
            {
                Id = -1,
                Type = fuelType.FirstCharToUpper()
            });
        }

        public void SetGear(string gear)
        {
            _items.Add(new Equipment
            {
                Id = -2,
                Type = gear.FirstCharToUpper()
            });
        }

        public void SetSeats(Context context, int seats)
        {
            // Only exactly 1 takes the singular string; 0 and 2 or more use the plural, e.g. 5
            // gives "5 " followed by vehicle_detail_seats.
            _items.Add(new Equipment
            {
                Id = -3,
                Type = seats == 1 ? $"{seats} {context.GetString(Resource.String.vehicle_detail_seat)}" : $"{seats} {context.GetString(Resource.String.vehicle_detail_seats)}"
            });
        }

        public void SetSuitcaseSeats(Context context, int suitcaseSeats)
        {
            // Same rule as for seats: 1 takes vehicle_detail_suitcase, any other count
            // vehicle_detail_suitcases.
            _items.Add(new Equipment
            {
                Id = -4,
                Type = suitcaseSeats == 1 ? $"{suitcaseSeats} {context.GetString(Resource.String.vehicle_detail_suitcase)}": $"{suitcaseSeats} {context.GetString(Resource.String.vehicle_detail_suitcases)}"
            });
        }

        public void AddExtraEquipments(List<Equipment> equipments)
        {
            // Appended after whatever pseudo entries were added already, so call order sets tile
            // order.
            _items.AddRange(equipments);
        }

        public int GetNumberOfEquipments()
        {
            // Counts _items, including the pseudo entries.
            return _items.Count;
        }
    }

    class EquipmentCollectionViewHolder : RecyclerView.ViewHolder
    {
        public EquipmentCollectionViewHolder(View itemView) : base(itemView)
        {
            Title = itemView.FindViewById<TextView>(Resource.Id.detailTitle);
            Image = itemView.FindViewById<ImageView>(Resource.Id.noteIcon);
        }

        public TextView Title { get; }
        public ImageView Image { get; }

        /// <summary>
        /// Ids -1 to -4 are the pseudo entries added by the setters. Ids 1 and 3 have their own
        /// icons, and every other id shows the generic check icon.
        /// </summary>
        internal void Bind(Equipment equipment)
        {
            Title.Text = equipment.Type;
            switch (equipment.Id)
            {
                case -1:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.icn_equipment_fuel));
                    break;
                case -2:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.icn_equipment_gearbox));
                    break;
                case -3:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.icn_equipment_seat));
                    break;
                case -4:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.icn_equipment_suitcase));
                    break;
                case 1:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.icn_equipment_ac));
                    break;
                case 3:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.icn_equipment_navigation));
                    break;

                default:
                    Image.SetImageDrawable(Image.Context.GetDrawable(Resource.Drawable.icn_equipment_check_booked));
                    break;
            }
        }
    }
}
