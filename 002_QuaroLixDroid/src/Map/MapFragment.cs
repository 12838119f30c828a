/*
 * Hosts the map screen by building one view component per screen area and waiting for the Google
 * map. Once the map exists, it merges every component's UI events into the presenter and sends the
 * resulting state stream to each component's Render. HandleNavigationEvents reacts to the same
 * states by showing or hiding components and passing navigation to MainActivity. OnCreateView
 * builds components and requests the map, OnMapReady subscribes, OnStart re-subscribes only after
 * that, and OnStop stops the presenter. Back presses and place-search results enter as events on
 * the local emitter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Transitions;
using Autofac;
using Core.Data.Di;
using Core.Domain.App;
using Core.Domain.Errors;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.Map;
using Core.Presentation.Map.Search;
using Core.Presentation.Map.Search.States;
using static Core.Presentation.Map.Search.States.SearchBarStates;
using Core.Presentation.Map.Search.UiEvents;
using Core.Presentation.Map.States;
using Core.Presentation.Map.Stations.UiEvents;
using Core.Presentation.Map.Trip.States;
using Core.Presentation.Map.UiEvents;
using Core.Presentation.Map.VehicleView.UiEvents;
using Core.Presentation.MapRental.States.Reservations;
using Core.Presentation.Splash.States;
using Google.Places;
using QuaroLix.Droid.Main;
using QuaroLix.Droid.Map.Directions;
using QuaroLix.Droid.Map.Location;
using QuaroLix.Droid.Map.NavBar;
using QuaroLix.Droid.Map.PricingView;
using QuaroLix.Droid.Map.Search;
using QuaroLix.Droid.Map.Stations;
using QuaroLix.Droid.Map.Trip;
using QuaroLix.Droid.Map.Update;
using QuaroLix.Droid.Map.VehicleCount;
using QuaroLix.Droid.Map.VehicleView;
using QuaroLix.Droid.MapRental.Components;
using QuaroLix.Droid.TabsApp;
using Xamarin.Essentials;
using GooglePlay = Android.Gms.Common.GoogleApiAvailability;
using Android.Gms.Tasks;
using Android.Gms.Common;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Locations;
using System.Linq;
using Core.Data.DTO;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace QuaroLix.Droid.Map
{
    public class MapFragment : AndroidX.Fragment.App.Fragment, IOnMapReadyCallback
    {
        NavigationBarComponent _navigationBarComponent;
        DirectionsComponent _directions;
        LocationComponent _locationComponent;

        TripComponent _tripComponent;
        /// <summary>
        /// Events raised by the fragment itself, from back presses and place results, go through
        /// this subject. SetupSubscriptions merges it with the components' streams.
        /// </summary>
        private Subject<UiEvent> _emitter;
        public static readonly float StreetsLevel = 15f;
        MapComponent _mapComponent;
        SearchComponent _searchBarComponent;
        CountComponent _countComponent;
        StationComponent _stationComponent;
        VehicleComponent _vehicleComponent;
        UpdateComponent _updateComponent;
        PricingComponent _pricingComponent;
        ExpiredReservationComponent _expiredReservationComponent;
        MapComponentPresenter _presenter;
        private TransitionSet _transition;

        /// <summary>
        /// This request code is passed to StartActivityForResult and matched in OnActivityResult to
        /// recognise the place-search result.
        /// </summary>
        private readonly int PLACE_PICKER_REQUEST;
        private bool _fromFilter;
        private float _mapRadius;
        private double _latitude;
        private double _longitude;
        private bool _hasTabs;

        /// <summary>
        /// Android needs a public parameterless constructor to recreate a fragment. After
        /// recreation, the saved Arguments bundle supplies the real values in OnCreateView.
        /// </summary>
        public MapFragment() : this(false)
        {
        }

        /// <summary>
        /// Values go into Arguments as well as fields because Android restores the Arguments bundle
        /// when it recreates the fragment, while fields start fresh. OnCreateView reads them back
        /// from there.
        /// </summary>
        public MapFragment(bool hasTabs, bool fromFilter = false, double latitude = 0, double longitude = 0, float mapRadius = 5000)
        {
            var args = new Bundle();
            args.PutBoolean("hasTabs", hasTabs);
            args.PutBoolean("fromFilter", fromFilter);
            args.PutDouble("latitude", latitude);
            args.PutDouble("longitude", longitude);
            args.PutFloat("mapRadius", mapRadius);
            Arguments = args;

            _fromFilter = fromFilter;
            _mapRadius = mapRadius;
            _latitude = latitude;
            _longitude = longitude;
            _hasTabs = hasTabs;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_map, container, false);

            if (Arguments != null)
            {
                _hasTabs = Arguments.GetBoolean("hasTabs");
                _fromFilter = Arguments.GetBoolean("fromFilter");
                _latitude = Arguments.GetDouble("latitude");
                _longitude = Arguments.GetDouble("longitude");
                // If the key is missing, this falls back to 5000, the same default as the
                // constructor.
                _mapRadius = Arguments.GetFloat("mapRadius", 5000);
            }

            _navigationBarComponent = new NavigationBarComponent(view, _hasTabs);
            _searchBarComponent = new SearchComponent(view);
            _countComponent = new CountComponent(view);
            _stationComponent = new StationComponent(view);
            _vehicleComponent = new VehicleComponent(view);
            _directions = new DirectionsComponent(view);
            _locationComponent = new LocationComponent(view);
            _tripComponent = new TripComponent(view);
            _pricingComponent = new PricingComponent(view);
            _expiredReservationComponent = new ExpiredReservationComponent(view);
            _updateComponent = new UpdateComponent(FragmentManager);

            // Each created view gets a new subject, which SetupSubscriptions merges into the
            // presenter's input.
            _emitter = new Subject<UiEvent>();

            // The map is requested only when Play services report Success. Otherwise OnMapReady
            // never runs, _mapComponent stays null, and Start never sets up subscriptions, so no
            // state is rendered.
            if (GooglePlay.Instance.IsGooglePlayServicesAvailable(Context) == ConnectionResult.Success)
            {
                (ChildFragmentManager.FindFragmentById(Resource.Id.mapFrame) as SupportMapFragment)?.GetMapAsync(this);
            }

            _presenter = Ioc.Container.Resolve<MapComponentPresenter>();

            // PlacesApi.IsInitialized is static, so the Places SDK is initialised once with the
            // key from resources and later views skip this.
            if (!PlacesApi.IsInitialized)
            {
                PlacesApi.Initialize(Activity, Activity.GetString(Resource.String.GoogleApiKey));
            }

            return view;
        }

        /// <summary>
        /// This runs when GetMapAsync completes. It is the first point where the map component
        /// exists, so every Render target can be subscribed.
        /// </summary>
        public void OnMapReady(GoogleMap googleMap)
        {
            _mapComponent = new MapComponent(googleMap, Context, _fromFilter, _latitude, _longitude, _mapRadius);

            _navigationBarComponent?.SetMap(googleMap);
            SetupSubscriptions();
        }

        public override void OnStart()
        {
            base.OnStart();

            Start();
        }

        public override void OnStop()
        {
            base.OnStop();

            Stop();
        }

        /// <summary>
        /// Before the map is ready this does nothing, and the first subscription happens in
        /// OnMapReady instead. Later OnStart calls rebuild the subscriptions after Stop.
        /// </summary>
        public void Start()
        {
            if(_mapComponent != null)
            {
                SetupSubscriptions();
            }
        }

        /// <summary>
        /// Stopping the presenter pairs with Start, which calls SetupSubscriptions again on the
        /// next OnStart.
        /// </summary>
        public void Stop()
        {
            _directions?.Hide();
            _presenter?.Stop();
        }

        private void SetupSubscriptions()
        {
            // Clearing first stops repeated calls, from OnMapReady plus each OnStart, from
            // stacking duplicate subscriptions in the same disposable set.
            if (_presenter?.Disposables?.Count > 0)
            {
                _presenter?.Disposables?.Clear();
            }

            // While a fragment tagged "DamagesFragment" is present, no subscriptions are made, so
            // the map neither sends events nor renders state until a later call.
            if (Activity?.SupportFragmentManager?.FindFragmentByTag("DamagesFragment") != null)
            {
                return;
            }

            _presenter.FromFilter = _fromFilter;

            // Publish makes one shared connectable sequence from the presenter's output. Every
            // Render subscriber below therefore sees the same emissions instead of each starting
            // its own pipeline.
            var connectableState = _presenter
            .Start(Observable.Merge(new IObservable<UiEvent>[]
            {
                _emitter.AsObservable(),
                _countComponent?.UiEvents,
                _navigationBarComponent?.UiEvents,
                _locationComponent?.UiEvents,
                _searchBarComponent.UiEvents,
                _mapComponent?.UiEvents,
                _vehicleComponent?.UiEvents,
                _stationComponent?.UiEvents,
                _directions?.UiEvents,
                _tripComponent?.UiEvents,
                _updateComponent?.UiEvents,
                _pricingComponent?.UiEvents,
                _expiredReservationComponent?.UiEvents,
            }))
            .Publish();

            // When the vehicle details transition ends while the panel is visible, the map padding
            // is set to the height carried by the event. The update is delivered on
            // ZALNODORApp.MainThreadPolicy.Scheduler before SetPadding touches the map.
            _vehicleComponent?
                .UiEvents?
                .Where(e => e is VehicleDetailsTransitionEnded)
                .Cast<VehicleDetailsTransitionEnded>()
                .Where((_) => _vehicleComponent.IsVisible)
                .ObserveOn(ZALNODORApp.MainThreadPolicy.Scheduler)
                .Subscribe((e) =>
                {
                    _mapComponent.SetPadding(e.Height);
                })
                .DisposeWith(_presenter.Disposables);

            connectableState
                .Subscribe(_tripComponent.Render)
                .DisposeWith(_presenter.Disposables);

            connectableState
                .Subscribe(_countComponent.Render)
                .DisposeWith(_presenter.Disposables);

            connectableState
                .Subscribe(_mapComponent.Render)
                .DisposeWith(_presenter.Disposables);

            connectableState
                .Subscribe(_searchBarComponent.Render)
                .DisposeWith(_presenter.Disposables);

            connectableState
            .Subscribe(_navigationBarComponent.Render)
            .DisposeWith(_presenter.Disposables);

            connectableState
            .Subscribe(_stationComponent.Render)
            .DisposeWith(_presenter.Disposables);

            connectableState
            .Subscribe(_vehicleComponent.Render)
            .DisposeWith(_presenter.Disposables);

            connectableState
            .Subscribe(_directions.Render)
            .DisposeWith(_presenter.Disposables);

            connectableState
            .Subscribe(_locationComponent.Render)
            .DisposeWith(_presenter.Disposables);

            connectableState
            .Subscribe(_pricingComponent.Render)
            .DisposeWith(_presenter.Disposables);

            connectableState
            .Subscribe(_expiredReservationComponent.Render)
            .DisposeWith(_presenter.Disposables);

            connectableState
            .Subscribe(_updateComponent.Render)
            .DisposeWith(_presenter.Disposables);

            connectableState
            .Subscribe(HandleNavigationEvents)
            .DisposeWith(_presenter.Disposables);

            // Connect comes after every subscription, so no component misses states emitted right
            // at the start. Its handle joins the same disposables and is released on the next
            // Clear.
            connectableState
            .Connect()
            .DisposeWith(_presenter.Disposables);

            _vehicleComponent.RegisterListeners();
        }

        /// <summary>
        /// Returns true after emitting a dismiss event for the first open overlay, checked in
        /// order: places search, vehicle details, station details. Returning false lets the caller
        /// handle the back press. MapClicked serves as the dismiss event for both places search and
        /// vehicle details.
        /// </summary>
        internal bool WillConsumeBackPress()
        {
            //consume back press in Maps' fragment if places dialog is open
            if (ZALNODORApp.Store.GetState()?.SearchBarState?.PlacesOpen == true)
            {
                _emitter.OnNext(new MapClicked());
                return true;
            }

            if (_vehicleComponent.IsVisible)
            {
                _emitter.OnNext(new MapClicked());
                return true;
            }

            if (_stationComponent.IsVisible)
            {
                _emitter.OnNext(new CloseStationDetailsClicked());
                return true;
            }

            return false;
        }

        private void HandleNavigationEvents(UiState state)
        {
            // The transition is built on the first state and reused afterwards. The map view is
            // excluded, so only the overlay components animate.
            _transition = _transition ??
                new TransitionSet()
                .AddTransition(new AutoTransition().ExcludeTarget(Resource.Id.map, true));

            // States without a case here are ignored by this handler, though they still reach each
            // component's Render.
            switch (state)
            {
                case ShowLogin _:
                    {
                        // If the tabs fragment is present, login goes through its user tab.
                        // Otherwise MainActivity receives a plain ShowLogin state.
                        if (Activity.SupportFragmentManager.Fragments.Any(x => x is TabsAppFragment))
                        {
                            (Context as MainActivity)?.HandleNavigationEvent(
                                new NavigateToTabs(Resource.Id.click_user)
                            );
                        }
                        else
                        {
                            (Context as MainActivity)?.HandleNavigationEvent(
                                new Core.Presentation.Map.States.ShowLogin()
                            );
                        }
                        break;
                    }

                case ShowFilters _:
                case ShowProfile _:
                case ShowLivePrice _:
                    {
                        if (Activity is MainActivity main) { main.HandleNavigationEvent(state); }
                        break;
                    }
                case ShowPlaces _:
                    {
                        ShowGooglePlaces();
                        break;
                    }

                case NormalState _:
                    {
                        // Starting a delayed transition before the Show/Hide calls makes Android
                        // animate all of these layout changes together using _transition.
                        TransitionManager.BeginDelayedTransition(
                            View as ViewGroup,
                            _transition
                        );

                        _directions?.Hide();

                        // In the normal state, search bar visibility follows the store's IsOpen
                        // flag rather than being forced.
                        if(ZALNODORApp.Store.GetState()?.SearchBarState?.IsOpen == true)
                        {
                            _searchBarComponent?.Show();
                        }
                        else 
                        { 
                            _searchBarComponent?.Hide(); 
                        }
                        _vehicleComponent?.Hide();
                        _stationComponent?.Hide();
                        _tripComponent?.Hide();
                        _navigationBarComponent?.Show();
                        _countComponent?.Show();

                        break;
                    }

                case VehicleDetailsState _:
                    {
                        TransitionManager.BeginDelayedTransition(
                            View as ViewGroup,
                            _transition
                        );

                        _directions?.Hide();
                        _navigationBarComponent?.Hide();
                        _searchBarComponent?.Hide();
                        _stationComponent?.Hide();
                        _tripComponent?.Hide();
                        _vehicleComponent?.Show();
                        _countComponent?.Show();

                        // Padding uses the vehicle panel's current height. The subscription in
                        // SetupSubscriptions sets it again once the panel's transition ends.
                        _mapComponent.SetPadding(_vehicleComponent.Height);

                        break;
                    }
                // Both station states get the same layout, and vehicle details visibility is left
                // unchanged.
                case StationDetailsState _:
                case StationDetailsStateOnTrip _:
                    {
                        TransitionManager.BeginDelayedTransition(
                            View as ViewGroup,
                            _transition
                        );

                        _directions?.Hide();
                        _navigationBarComponent?.Hide();
                        _searchBarComponent?.Hide();
                        _tripComponent?.Hide();
                        _countComponent?.Show();
                        _stationComponent?.Show();

                        break;
                    }

                // Reservation hides every overlay except directions and also forwards the state to
                // MainActivity.
                case ReservationState _:
                    {
                        TransitionManager.BeginDelayedTransition(
                            View as ViewGroup,
                            _transition
                        );

                        _searchBarComponent?.Hide();
                        _vehicleComponent?.Hide();
                        _stationComponent?.Hide();
                        _navigationBarComponent?.Hide();
                        _countComponent?.Hide();
                        _tripComponent?.Hide(true);
                        _directions?.Show();

                        if (Activity is MainActivity main) { main.HandleNavigationEvent(state); }

                        break;
                    }
                // During a trip, only the trip component stays visible.
                case TripState _:
                    {
                        TransitionManager.BeginDelayedTransition(
                            View as ViewGroup,
                            _transition
                        );

                        _searchBarComponent?.Hide();
                        _vehicleComponent?.Hide();
                        _navigationBarComponent?.Hide();
                        _directions?.Hide();
                        _countComponent?.Hide();
                        _stationComponent?.Hide();
                        _tripComponent?.Show();

                        break;
                    }

                case ErrorState error:
                    {
                        // The dialog is skipped when the error's string form is
                        // "error_reservation_expired", or when the error is a ReservationExpired
                        // with Reset true. Every other error opens a dialog through MainActivity.
                        if (!(error.Error.ToString().Equals("error_reservation_expired") ||
                            (error.Error as ReservationExpired)?.Reset == true))
                        {
                            (Activity as MainActivity)?
                                .ShowErrorDialog(error.Error);
                        }

                        break;
                    }
                case LockingState _:
                    {
                        (Activity as MainActivity)?
                            .NavigateToLockUnlock();
                        break;
                    }

                case ReservationDetailsState _:
                    {
                        (Activity as MainActivity)?.HandleNavigationEvent(state);

                        break;
                    }
            }
        }

        /// <summary>
        /// Opens the Places autocomplete as an overlay, asking for id, coordinates, name and
        /// address. The chosen place arrives in OnActivityResult under PLACE_PICKER_REQUEST.
        /// </summary>
        internal void ShowGooglePlaces()
        {
            var fields = new List<Google.Places.Place.Field>();
            fields.Add(Google.Places.Place.Field.Id);
            fields.Add(Google.Places.Place.Field.LatLng);
            fields.Add(Google.Places.Place.Field.Name);
            fields.Add(Google.Places.Place.Field.Address);

            var intent = new Autocomplete.IntentBuilder(
                    AutocompleteActivityMode.Overlay, fields)
                 .Build(Activity);

            StartActivityForResult(intent, PLACE_PICKER_REQUEST);
        }

        /// <summary>
        /// Results with other request codes are ignored. A cancel emits MapClicked, the same event
        /// WillConsumeBackPress sends to dismiss the places search.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (requestCode == PLACE_PICKER_REQUEST)
            {
                if (resultCode == (int)Result.Canceled)
                {
                    _emitter.OnNext(new MapClicked());
                }

                if (resultCode == (int)Result.Ok)
                {
                    try
                    {
                        // Any exception while reading the place is caught, and then no PlacePicked
                        // is emitted. Only the name and coordinates are passed on, with a null
                        // name replaced before the DTO is built.
                        var place = Google.Places.Autocomplete.GetPlaceFromIntent(data);

                        if (place != null)
                        {
                            _emitter.OnNext
                                (
                                 new PlacePicked(new Core.Data.DTO.Place(
                                     name: place.Name ?? "",
                                     location: new Xamarin.Essentials.Location(
                                         latitude: place.LatLng.Latitude,
                                         longitude: place.LatLng.Longitude
                                         ))
                                    )
                                );
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }
    }
}
