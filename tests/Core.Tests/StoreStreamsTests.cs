/*
 * Runs the app's streams on a freshly built container and store with no server behind it. Each
 * test subscribes to what a screen reads, then moves the store through the states the app would
 * reach with Set, which edits the held AppState and dispatches an action of the test's own.
 * Main-loop work is awaited with Looper.RunUntil, and tests run one at a time because they share
 * the static store and container.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using Android.OS;
using Autofac;
using Core.Data.Di;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Domain.Errors;
using Core.Domain.Location;
using Core.Domain.Reservation;
using Core.Domain.Search;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.Filter.States;
using Core.Presentation.Map;
using StationsShareReceived = Core.Presentation.Map.States.StationsShareReceived;
using Redux;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Core.Tests
{
    /// <summary>
    /// The store streams that the map, trip and rental screens read, on the app's own container
    /// and store: each case sets the state the app would reach and reads what the screen gets.
    /// </summary>
    public class StoreStreamsTests
    {
        /// <summary>
        /// Private to the tests, so it only makes the store run a dispatch and tell its
        /// subscribers.
        /// </summary>
        private class Changed : IAction { }

        /// <summary>
        /// Port 0 gives an API address no server listens on; xUnit makes a new instance, and so a
        /// new container, for each test.
        /// </summary>
        public StoreStreamsTests() => ContainerTests.Build(0);

        /// <summary>
        /// The change is made on the object the store holds, and the dispatch then makes the store
        /// pass the state to its subscribers.
        /// </summary>
        private static void Set(Action<AppState> change)
        {
            change(ZALNODORApp.Store.GetState());
            ZALNODORApp.Store.Dispatch(new Changed());
        }

        [Fact]
        public void Share_map_dims_the_filter_that_leaves_no_vehicles_and_shows_new_vehicles_at_the_same_stations()
        {
            var states = new List<UiState>();
            // Both streams write into one list, so the assertions pick states out by type.
            using var filter = MapInteractor.FiltersOn.Subscribe(states.Add);
            using var stations = MapInteractor.StationsShare.Subscribe(states.Add);
            var station = new Station { Id = 1 };
            Vehicle At(int id) => new Vehicle { Id = id, Station = station, Equipment = new List<string>() };
            // One station with one vehicle, then the same station with two: each should give its
            // own StationsShareReceived, the second listing both vehicles.
            Set(s => s.SearchState = s.SearchState.With(
                StationsShare: new Async<ImmutableList<Station>>().ResultState(ImmutableList.Create(station)),
                Vehicles: new Async<ImmutableList<Vehicle>>().ResultState(ImmutableList.Create(At(1))),
                Total: new Async<int>().ResultState(1)));
            Set(s => s.SearchState = s.SearchState.With(Vehicles: new Async<ImmutableList<Vehicle>>().ResultState(ImmutableList.Create(At(1), At(2)))));
            Assert.Equal(2, states.OfType<StationsShareReceived>().Count());
            Assert.Equal(2, states.OfType<StationsShareReceived>().Last().Stations.Single().Vehicles.Count);

            // A car filter with an empty vehicle list leaves nothing, so the last filter state
            // should be AlphaOff.
            Set(s => s.SearchState = s.SearchState.With(Filter: new Filter().WithVehicleType(new MultipleChoiceItem("1", "car")),
                Vehicles: new Async<ImmutableList<Vehicle>>().ResultState(ImmutableList<Vehicle>.Empty)));
            Assert.IsType<FilterStates.AlphaOff>(states.OfType<FilterStates>().Last());
        }

        [Fact]
        public void Trip_signals_each_end_waits_for_telemetry_and_counts_down_from_the_latest_settings()
        {
            var ends = 0;
            var distances = new List<double>();
            var times = new List<DateTime>();
            Exception error = null;
            // Counts each end; the first is expected right after subscribing, before any
            // reservation is set.
            using var lockEnds = ReservationInteractor.ReservationReportForLock.Subscribe(_ => ends++);
            using var distance = ReservationInteractor.DistanceFromReservedVehicle.Subscribe(distances.Add, e => error = e);
            using var countdown = ReservationInteractor.ActiveReservationTime.Subscribe(times.Add);
            Assert.True(Looper.RunUntil(() => ends == 1));

            Company Settings(int free, int pre, int max) => new Company { Settings = new Settings { FreeCancellationTime = free, PreCancellationTime = pre, MaxCancellationTime = max } };
            // Two settings in a row: the countdown must use the later one.
            Set(s => s.CompanyState = s.CompanyState.With(Settings(5, 10, 15)));
            Set(s => s.CompanyState = s.CompanyState.With(Settings(1, 2, 3)));
            var vehicle = new Vehicle();
            var reservation = new Reservation
            {
                ReservedVehicleDetails = vehicle,
                Member = new Member { DatetimeFormatODT = "Y-m-d H:i:s" },
                ReservationInformation = new ReservationInformation { StartTimeUTC = "2026-01-01 10:00:00" }
            };
            Set(s =>
            {
                s.UserLocationState = s.UserLocationState.With(Location: new Xamarin.Essentials.Location(37.9838, 23.7275));
                s.ReservationState = s.ReservationState.With(ReservationReport: new ReservationReport { Reservation = reservation });
            });
            Assert.True(Looper.RunUntil(() => times.Count > 0));
            // Six minutes after the start time, from the later settings.
            Assert.Equal(new DateTime(2026, 1, 1, 10, 6, 0), times.Last());

            // The reservation's vehicle gets telemetry at the user's own position, and a new
            // report lets the streams read it, so the distance should be zero to three decimals
            // with no error.
            vehicle.Telemetry = new Telemetry { Latitude = 37.9838, Longitude = 23.7275 };
            Set(s => s.ReservationState = s.ReservationState.With(ReservationReport: new ReservationReport { Reservation = reservation }));
            Assert.True(Looper.RunUntil(() => distances.Count > 0));
            Assert.Null(error);
            Assert.Equal(0, distances.Last(), 3);

            // Clear, set, clear: two more ends, three in all.
            Set(s => s.ReservationState = new ReservationState());
            Set(s => s.ReservationState = s.ReservationState.With(ReservationReport: new ReservationReport { Reservation = reservation }));
            Set(s => s.ReservationState = new ReservationState());
            Assert.True(Looper.RunUntil(() => ends == 3));
        }

        [Fact]
        public void Rental_map_stays_idle_when_a_vehicle_was_assigned_and_the_rental_list_is_not_loaded()
        {
            Exception error = null;
            // A loaded list with a reservation for vehicle 7, then the list back to not loaded:
            // the assigned id 7 should stay.
            Set(s => s.ReservationState = s.ReservationState.With(RentalReservations:
                new Async<List<Reservation>>().ResultState(new List<Reservation> { new Reservation { VehicleId = 7 } })));
            Set(s => s.ReservationState = s.ReservationState.With(RentalReservations: new Async<List<Reservation>>()));
            Assert.Equal(7, ZALNODORApp.Store.GetState().ReservationState.NewAssignedId);

            // Subscribing while the list is not loaded must not end the stream with an error.
            using var assigned = ReservationInteractor.VehicleAssigned.Subscribe(_ => { }, e => error = e);
            Assert.Null(error);
        }

        /// <summary>
        /// A location request that fails (location services off) is reported, and the next
        /// request, five seconds later, finds the position.
        /// </summary>
        [Fact]
        public void Location_poll_reports_a_failed_request_and_goes_on()
        {
            // With the position setting off, location requests fail as if location services were
            // off.
            Environment.SetEnvironmentVariable("QUAROLIX_POSITION", "off");
            var polls = new CompositeDisposable();
            try
            {
                // The poll subscriptions go into polls, so disposing it stops the polling.
                ZALNODORApp.Store.Dispatch(Ioc.Container.Resolve<UserLocationActionCreator>().StartLocationUpdates(polls));
                Assert.True(Looper.RunUntil(() => ZALNODORApp.Store.GetState().UserLocationState.Error is LocationError.LocationNotEnabled));

                Environment.SetEnvironmentVariable("QUAROLIX_POSITION", null);
                Assert.True(Looper.RunUntil(() => ZALNODORApp.Store.GetState().UserLocationState.UserLocation != null));
            }
            finally
            {
                // Stops the poll and clears the setting even when an assertion fails, so later
                // tests start with the default position.
                polls.Dispose();
                Environment.SetEnvironmentVariable("QUAROLIX_POSITION", null);
            }
        }
    }
}
