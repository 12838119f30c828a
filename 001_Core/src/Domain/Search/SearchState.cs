/*
 * Holds the search part of the app state as a snapshot. It covers search terms and filter, found
 * vehicles and their total, and lookup lists (brands, models, vehicle types, equipment, geofences,
 * stations, vehicle groups), each wrapped in Async, whose Result is read elsewhere to reuse loaded
 * data. It also holds selection ids, reservation data and a few flags. New states come from With,
 * which builds a fresh instance through the private constructor and replaces only the arguments
 * given. SearchTerms, Filter, Vehicles and Total also have public setters, so unlike the rest they
 * can be changed on an existing instance.
 */
using Core.Data.DTO;
using Core.Domain.Async;
using Core.Domain.Errors;
using System.Collections.Immutable;

namespace Core.Domain.Search
{
    public class SearchState
    {
        /// <summary>
        /// Only this class's constructors assign these private setters, so after construction the
        /// selection ids change only by making a new state through With.
        /// </summary>
        public int SelectedId { get; private set; }
        public int StationShareSelectedId { get; private set; }
        public bool VehicleGroupsReceived { get; private set; }
        public StationRentalSearchModel StationRentalSearchModel { get; private set; }
        public int VehicleGroupSelectedId { get; private set; }

        public SearchTerms SearchTerms { get; set; }
        public Filter Filter { get; set; }

        /// <summary>
        /// Getter-only, so it is fixed at construction: false from the default constructor,
        /// otherwise whatever value With carries over or passes in.
        /// </summary>
        public bool InitInFlight { get; }

        public Async<ImmutableList<Vehicle>> Vehicles { get; set; }
        public Async<int> Total { get; set; }
        public Async<ImmutableList<Brand>> Brands { get; }
        public Async<ImmutableList<Model>> Models { get; }
        public Async<ImmutableList<VehicleType>> VehicleTypes { get; }
        public Async<ImmutableList<Equipment>> Equipments { get; }
        public Async<ImmutableList<Geofence>> Geofences { get; }

        public Async<ImmutableList<Station>> StationsShare { get; }
        
        public Async<ImmutableList<Station>> StationsRental { get; }

        public Async<ImmutableList<VehicleGroup>> VehicleGroups { get;  }
        
        /// <summary>
        /// Both reservation properties share the VehicleGroupToReserve type, and the default
        /// constructor gives each its own new instance.
        /// </summary>
        public VehicleGroupToReserve VehicleGroupToReserve { get;  }
        public VehicleGroupToReserve VehicleGroupReserved { get;  }
        
        public bool InitSearch { get; }
       
        public Async<ReservationCost> ReservationCost { get; }



        /// <summary>
        /// Builds the initial state. Each Async is created with its parameterless constructor and
        /// the flags are false. The three selection ids are -1. Terms, filter, rental search model
        /// and both reservation objects are new default instances.
        /// </summary>
        public SearchState()
        {
            this.InitInFlight = false;

            this.Vehicles = new Async<ImmutableList<Vehicle>>();
            this.Total = new Async<int>();
            this.SearchTerms = new SearchTerms();
            this.Filter = new Filter();
            this.SelectedId = -1;
            this.StationShareSelectedId = -1;
            this.StationRentalSearchModel = new StationRentalSearchModel();
            this.VehicleGroupSelectedId = -1;

            this.Brands = new Async<ImmutableList<Brand>>();
            this.Models = new Async<ImmutableList<Model>>();
            this.VehicleTypes = new Async<ImmutableList<VehicleType>>();
            this.Equipments = new Async<ImmutableList<Equipment>>();
            this.Geofences = new Async<ImmutableList<Geofence>>();

            this.StationsShare = new Async<ImmutableList<Station>>();
            this.StationsRental = new Async<ImmutableList<Station>>();
            this.VehicleGroups = new Async<ImmutableList<VehicleGroup>>();
            this.InitSearch = false;
            this.VehicleGroupsReceived = false;
            this.VehicleGroupToReserve = new VehicleGroupToReserve();
            this.VehicleGroupReserved = new VehicleGroupToReserve();
            this.ReservationCost = new Async<ReservationCost>();
        }

        /// <summary>
        /// Reachable only through With; it assigns each argument unchanged with no checks. The
        /// selectedRentalId argument fills StationRentalSearchModel.
        /// </summary>
        private SearchState(SearchTerms terms, Filter filter,
            Async<ImmutableList<Vehicle>> vehicles,
            int selectedId,
            Async<ImmutableList<Brand>> brands,
            Async<ImmutableList<Model>> models,
            Async<ImmutableList<VehicleType>> vehicleTypes,
            Async<ImmutableList<Equipment>> equipments,
            Async<ImmutableList<Geofence>> geofences,
            Async<ImmutableList<Station>> stationsShare,
            Async<ImmutableList<Station>> stationsRental, 
            Async<ImmutableList<VehicleGroup>> vehicleGroups,
            Async<int> total,
            bool initInFlight,
            int stationShareSelectedId,
            StationRentalSearchModel selectedRentalId,
            int vehicleGroupSelectedId,
            bool initSearch,
            bool vehicleGroupsReceived,
            VehicleGroupToReserve vehicleGroupToReserve,
            VehicleGroupToReserve vehicleGroupReserved,
            Async<ReservationCost> reservationCost)
        {
            this.SearchTerms = terms;
            this.Filter = filter;
            this.Vehicles = vehicles;
            this.SelectedId = selectedId;
            this.Brands = brands;
            this.Models = models;
            this.VehicleTypes = vehicleTypes;
            this.Equipments = equipments;
            this.Geofences = geofences;
            this.StationsShare = stationsShare;
            this.StationsRental = stationsRental;
            this.VehicleGroups = vehicleGroups;
            this.InitInFlight = initInFlight;
            this.StationShareSelectedId = stationShareSelectedId;
            this.StationRentalSearchModel = selectedRentalId;
            this.VehicleGroupSelectedId = vehicleGroupSelectedId;
            this.InitSearch = initSearch;
            this.VehicleGroupsReceived = vehicleGroupsReceived;
            this.VehicleGroupToReserve = vehicleGroupToReserve;
            this.VehicleGroupReserved = vehicleGroupReserved;
            this.ReservationCost = reservationCost;
            this.Total = total;
        }

        /// <summary>
        /// Each argument left null keeps the current value through ??, so With cannot set a
        /// property to null; value-type fields take nullable parameters for the same reason.
        /// Example: state.With(SelectedId: 5) returns a new state with SelectedId 5 and every other
        /// property taken from state, and state itself is not modified. Reference members such as
        /// the Async wrappers are copied by reference, so the old and new states share those
        /// objects.
        /// </summary>
        public SearchState With(SearchTerms SearchTerms = null,
            Filter Filter = null,
            Async<ImmutableList<Vehicle>> Vehicles = null,
            int? SelectedId = null,
            Async<ImmutableList<Brand>> Brands = null,
            Async<ImmutableList<Model>> Models = null,
            Async<ImmutableList<VehicleType>> VehicleTypes = null,
            Async<ImmutableList<Equipment>> Equipments = null,
            Async<ImmutableList<Geofence>> Geofences = null,
            Async<ImmutableList<Station>> StationsShare = null,
            Async<ImmutableList<Station>> StationsRental = null,
            Async<ImmutableList<VehicleGroup>> VehicleGroups = null,
            Async<int> Total = null,
            bool? InitInFlight = null,
            int? StationShareSelectedId = null,
            StationRentalSearchModel StationRentalSearchModel = null,
            int? VehicleGroupSelectedId = null,
            bool? InitSearch = null,
            bool? VehicleGroupsReceived = null,
            VehicleGroupToReserve VehicleGroupToReserve = null,
            VehicleGroupToReserve VehicleGroupReserved = null,
            Async<ReservationCost> ReservationCost = null)
        {
            // Arguments are positional, and several neighbours share a type: StationsShare and
            // StationsRental, the int ids, and the two VehicleGroupToReserve values. The order
            // must track the private constructor exactly, or values would be swapped without a
            // compile error.
            return new SearchState(SearchTerms ?? this.SearchTerms,
                Filter ?? this.Filter,
                Vehicles ?? this.Vehicles,
                SelectedId ?? this.SelectedId,
                Brands ?? this.Brands,
                Models ?? this.Models,
                VehicleTypes ?? this.VehicleTypes,
                Equipments ?? this.Equipments,
                Geofences ?? this.Geofences,
                StationsShare ?? this.StationsShare,
                StationsRental ?? this.StationsRental,
                VehicleGroups ?? this.VehicleGroups,
                Total ?? this.Total,
                InitInFlight ?? this.InitInFlight,
                StationShareSelectedId ?? this.StationShareSelectedId,
                StationRentalSearchModel ?? this.StationRentalSearchModel,
                VehicleGroupSelectedId ?? this.VehicleGroupSelectedId,
                InitSearch ?? this.InitSearch,
                VehicleGroupsReceived ?? this.VehicleGroupsReceived,
                VehicleGroupToReserve ?? this.VehicleGroupToReserve,
                VehicleGroupReserved ?? this.VehicleGroupReserved,
                ReservationCost ?? this.ReservationCost
            );
        }
        

    }


}
