/*
 * Immutable search filter built up step by step: each With… method returns a new Filter and leaves
 * the current one unchanged. Model, vehicle-type and equipment selections are toggled by
 * SelectableItem Id, price bounds are strings and cc bounds are nullable ints. Every public change
 * goes through the private With, which copies the current value for any argument left null. All of
 * them set IsUpdated to true except WithIsUpdated.
 */
using Core.Domain.Search;
using System.Collections.Immutable;
using System.Linq;

namespace Core.Data.DTO
{
    public class Filter
    {
        public ImmutableList<SelectableItem> Models { get; }
        public ImmutableList<SelectableItem> VehicleTypes { get; }
        public ImmutableList<SelectableItem> Equipments { get; }
        public string MinPrice { get; }
        public string MaxPrice { get; }
        public int? MinCc { get;  }
        public int? MaxCc { get; }
        public bool? IsUpdated { get; }

        /// <summary>
        /// IsEmpty is true only for an instance made by the parameterless constructor; every
        /// instance built through With has false, even when all selections were toggled back off.
        /// </summary>
        public bool IsEmpty = true;
        /// <summary>
        /// A new filter starts with empty lists, empty price strings, null cc bounds and IsUpdated
        /// set to true.
        /// </summary>
        public Filter()
        {
            Models = ImmutableList.Create<SelectableItem>();
            VehicleTypes = ImmutableList.Create<SelectableItem>();
            Equipments = ImmutableList.Create<SelectableItem>();
            MinPrice = string.Empty;
            MaxPrice = string.Empty;
            MinCc = default;
            MaxCc = default;
            IsEmpty = true;
            IsUpdated = true;
        }
        private Filter(ImmutableList<SelectableItem> models, ImmutableList<SelectableItem> vehicleTypes, ImmutableList<SelectableItem> equipments,string minPrice, string maxPrice,
            int? minCc, int? maxCc, bool? isUpdated)
        {
            Models = models;
            VehicleTypes = vehicleTypes;
            Equipments = equipments;
            MinPrice = minPrice;
            MaxPrice = maxPrice;
            MinCc = minCc;
            MaxCc = maxCc;
            IsEmpty = false;
            IsUpdated = isUpdated;
        }
        /// <summary>
        /// A null argument means "keep the current value", so With cannot set a member back to
        /// null; WithIsUpdated(null), for example, returns a copy with the old IsUpdated. An empty
        /// string does replace a price.
        /// </summary>
        private Filter With(ImmutableList<SelectableItem> Models = null, ImmutableList<SelectableItem> VehicleTypes = null,
            ImmutableList<SelectableItem> Equipments = null, string MinPrice=null, string MaxPrice=null, int? MinCc=default, int? MaxCc = default, bool? IsUpdated = default)
        {
            return new Filter(Models ?? this.Models, VehicleTypes ?? this.VehicleTypes, Equipments ?? this.Equipments, MinPrice ?? this.MinPrice, MaxPrice ?? this.MaxPrice, MinCc ?? this.MinCc, MaxCc ?? this.MaxCc,
                IsUpdated ?? this.IsUpdated);
        }

        /// <summary>
        /// Toggles a model: if an entry with the same Id is present, Remove is called with the
        /// item, otherwise the item is appended. Example: with Models [A (Id 1)], WithModel(A)
        /// gives [] and IsUpdated true, and a second call gives [A] again.
        /// </summary>
        public Filter WithModel(SelectableItem item)
        {
            ImmutableList<SelectableItem> modelList = ImmutableList<SelectableItem>.Empty;
            if (Models.Any(model => model.Id.Equals(item.Id)))
            {
                modelList = Models.Remove(item);
            }
            else
            {
                modelList = Models.Add(item);
            }
            return With(Models:modelList, IsUpdated:true);
        }
        public Filter WithVehicleType(SelectableItem item)
        {
            ImmutableList<SelectableItem> vehiclTypList = ImmutableList<SelectableItem>.Empty;
            if (VehicleTypes.Any(vehType => vehType.Id.Equals(item.Id)))
            {
                vehiclTypList = VehicleTypes.Remove(item);
            }
            else
            {
                vehiclTypList = VehicleTypes.Add(item);
            }
            return With(VehicleTypes: vehiclTypList, IsUpdated: true);
        }
        public Filter WithEquipment(SelectableItem item)
        {
            ImmutableList<SelectableItem> equipmentList = ImmutableList<SelectableItem>.Empty;
            if (Equipments.Any(equipment => equipment.Id.Equals(item.Id)))
            {
                equipmentList = Equipments.Remove(item);
            }
            else
            {
                equipmentList = Equipments.Add(item);
            }
            return With(Equipments: equipmentList, IsUpdated: true);
        }
        public Filter WithMinPrice(string price)
        {
            return With(MinPrice: price, IsUpdated: true);
        }
        public Filter WithMaxPrice(string price)
        {
            return With(MaxPrice: price, IsUpdated: true);
        }
        /// <summary>
        /// Any int, 0 included, replaces the current bound, because it is non-null once passed as
        /// int?.
        /// </summary>
        public Filter WithMinCc(int cc)
        {
            return With(MinCc: cc, IsUpdated: true);
        }
        public Filter WithMaxCc(int cc)
        {
            return With(MaxCc: cc, IsUpdated: true);
        }
        public Filter WithIsUpdated(bool? isUpdated)
        {
            return With(IsUpdated: isUpdated);
        }
    }
}
