/*
 * Builds the list of equipment tiles shown in a vehicle group's equipment grid. A caller first
 * resets the list with InitializeEquipments, then appends built-in tiles (fuel, gear, seats,
 * suitcases) and any extra equipment. It finally calls LimitWithMoreTile, which saves the full
 * list and may shorten the shown list so it ends with a "More" tile. Each created holder gets the
 * delegate and the saved full list. Binding picks BindFromList or Bind by the flag given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Core.Data.DTO;
using QuaroLix.Droid.Base;

namespace QuaroLix.Droid.MapRental.StationRentals
{
    public class EquipmentsAdapter : Base.ZALNODORBaseAdapter<Equipment>
    {
        /// <summary>
        /// Handed to every holder created after SetDelegate; holders created before a later call
        /// keep the earlier value.
        /// </summary>
        IEquipmentsDelegate _delegate;
        List<Equipment> _items = new List<Equipment>();
        /// <summary>
        /// Full list saved by LimitWithMoreTile. Each call replaces the field, so a holder keeps
        /// the list that existed when it was created.
        /// </summary>
        List<Equipment> _allEquipmnets = new List<Equipment>();
        bool _fromList;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Each holder receives the full list saved by LimitWithMoreTile, not the shortened one.
            return new EquipmentViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.EquipmentsCell, parent, false), _delegate, _allEquipmnets);
        }

        public EquipmentsAdapter(bool fromList)
        {
            _items = new List<Equipment>();
            _fromList = fromList;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (!(holder is EquipmentViewHolder viewHolder)) return;

            if (_fromList)
            {
                viewHolder.BindFromList(Items[position]);
            }
            else
            {
                viewHolder.Bind(Items[position]);
            }
        }

        public List<Equipment> GetItems() => _items;

        public void InitializeEquipments() => _items = new List<Equipment>();

        public void SetDelegate(IEquipmentsDelegate equipmentsDelegate) => _delegate = equipmentsDelegate;

        /// <summary>
        /// Built-in tiles use fixed negative Ids (-1 to -4 here, -5 for the More tile) and are
        /// appended in call order.
        /// </summary>
        public void SetFuelType(string fuelType) => _items.Add(new Equipment
        {
            Id = -1,
            Type = fuelType.FirstCharToUpper()
        });

        public void SetGear(string gear) => _items.Add(new Equipment
        {
            Id = -2,
            Type = gear.FirstCharToUpper()
        });

        /// <summary>
        /// Chooses the singular or plural string: 1 gives "1 " plus the person string, and 3 gives
        /// "3 " plus the persons string.
        /// </summary>
        public void SetSeats(Context context, int seats) => _items.Add(new Equipment
        {
            Id = -3,
            Type = seats == 1 ? string.Format("{0} {1}", seats, context.GetString(Resource.String.person)) : string.Format("{0} {1}", seats, context.GetString(Resource.String.persons))
        });

        public void SetSuitcaseSeats(Context context, int suitcaseSeats) => _items.Add(new Equipment
        {
            Id = -4,
            Type = suitcaseSeats == 1 ? string.Format("{0} {1}", suitcaseSeats, context.GetString(Resource.String.sutcase_number)) : string.Format("{0} {1}", suitcaseSeats, context.GetString(Resource.String.sutcase_numbers))
        });

        public void AddExtraEquipments(List<Equipment> equipments) => _items.AddRange(equipments);

        public int GetNumberOfEquipments() => _items.Count;

        /// <summary>
        /// Example with a limit of 4: six items become the first three plus the More tile, four
        /// tiles in all, while four or fewer items stay as they are. The full copy is taken before
        /// shortening.
        /// </summary>
        public void LimitWithMoreTile(int numberOfElements)
        {
            _allEquipmnets = new List<Equipment>();
            _allEquipmnets.AddRange(_items);

            if (_items.Count > numberOfElements)
            {
                _items = _items.Take(numberOfElements - 1).ToList();
                _items.Add(new Equipment
                {
                    Id = -5,
                    Type = "More"
                });
            }
        }
    }
}
