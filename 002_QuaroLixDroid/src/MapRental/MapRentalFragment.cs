/*
 * Hosts the rental map screen. It builds one component per part of the layout, waits for the
 * Google map, and then wires the components to MapRentalPresenter in a loop: their UiEvents are
 * merged into the presenter's input, and every component renders the states the presenter returns.
 * A second, separate loop connects PaymentsComponent to PaymentsPresenter. SetupSubscriptions
 * creates both loops, from OnMapReady and again on each OnStart once the map exists, and the
 * presenters' Disposables collections own the subscriptions.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Location;
using Android.Gms.Maps;
using Android.Locations;
using AndroidX.Fragment.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Autofac;
using Core.Data;
using Core.Data.Di;
using Core.Extensions;
using Core.Presentation;
using Core.Presentation.Map.UiEvents;
using Core.Presentation.MapRental;
using Core.Presentation.PaymentPresenter;
using Fragment = AndroidX.Fragment.App.Fragment;
using QuaroLix.Droid.Camera;
using QuaroLix.Droid.MapRental.Components;
using QuaroLix.Droid.MapRental.ExpiredReservation;
using QuaroLix.Droid.MapRental.ReservationPopup;
using QuaroLix.Droid.Main;
using Java.Lang;
using System.Reactive.Subjects;
using Core.Presentation.Base;
using RentalReservationExpired = QuaroLix.Droid.MapRental.ExpiredReservation.RentalReservationExpired;

namespace QuaroLix.Droid.MapRental
{
    public class MapRentalFragment : Fragment, IOnMapReadyCallback, MapRental.Components.ICallDelegate
    {
        /// <summary>
        /// Null until OnMapReady; Start and OnCreateView check it to tell whether the map has been
        /// set up.
        /// </summary>
        private MapRentalComponent _mapRentalComponent;
        private MapLoadingComponent _mapLoadingComponent;
        private StationRentalComponent _stationRentalComponent;
        private SearchVehicleGroupsComponent _searchVehicleGroupsComponent;
        private VehicleGoupDetailsComponent _vehicleGoupDetailsComponent;
        private MoreEquipmentsComponent _moreEquipmentsComponent;
        private RentalReservationsListComponent _rentalReservationsListComponent;
        private TelephoneComponent _telephoneComponent;
        private RentalReservationPopupComponent _rentalReservationPopupComponent;
        private ErrorComponent _errorComponent;
        private ExpiredReservationComponent _expiredReservationComponent;
        private PaymentsComponent _paymentsComponent;

        /// <summary>
        /// Combines the map with the station, vehicle-group and reservation-list components; it
        /// needs the map component, so it is built only where one exists.
        /// </summary>
        private SuperRentalComponent _superRentalComponent;

        private View _mapView;

        private MapRentalPresenter _presenter;
        private PaymentsPresenter _paymentsPresenter;
        /// <summary>
        /// Lets the fragment push its own events, such as MapClicked from a back press, into the
        /// same stream the presenter reads.
        /// </summary>
        private Subject<UiEvent> _emitter;

        protected int LayoutResource => Resource.Layout.map_rental_fragment;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.map_rental_fragment, container, false);

            _mapView = view.FindViewById<View>(Resource.Id.map);
            _stationRentalComponent = new StationRentalComponent(view);
            _mapLoadingComponent = new MapLoadingComponent(view);
            _searchVehicleGroupsComponent = new SearchVehicleGroupsComponent(view);
            _vehicleGoupDetailsComponent = new VehicleGoupDetailsComponent(view);
            _moreEquipmentsComponent = new MoreEquipmentsComponent(view);
            _rentalReservationsListComponent = new RentalReservationsListComponent(view, (MainActivity)Activity);            
            _rentalReservationPopupComponent = new RentalReservationPopupComponent(view);
            // ErrorComponent and PaymentsComponent receive the hosting activity rather than the
            // view, so Context must be a MainActivity or the cast throws.
            _errorComponent = new ErrorComponent((MainActivity)Context, true);
            _expiredReservationComponent = new ExpiredReservationComponent(view);
            _paymentsComponent = new PaymentsComponent((MainActivity)Context);
            
            _telephoneComponent = new TelephoneComponent(view, this);

            // On a first OnCreateView the map component does not exist yet; this branch runs when
            // the view is rebuilt after OnMapReady has already stored one.
            if (_mapRentalComponent != null)
            {
                _superRentalComponent = new SuperRentalComponent(_mapRentalComponent, _stationRentalComponent, _vehicleGoupDetailsComponent,
                    _searchVehicleGroupsComponent, _rentalReservationsListComponent, (MainActivity)Context);
            }

            _emitter = new Subject<UiEvent>();

            

            // The map is requested only when Google Play services report Success; otherwise it is
            // not requested here and subscriptions wait on OnMapReady.
            if (GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Context) == ConnectionResult.Success)
            {
                (ChildFragmentManager.FindFragmentById(Resource.Id.map) as SupportMapFragment)
                    ?.GetMapAsync(this);
            }
         

            // Both presenters come from the Autofac container; they are used only once
            // SetupSubscriptions runs.
            _presenter = Ioc.Container.Resolve<MapRentalPresenter>();
            _paymentsPresenter = Ioc.Container.Resolve<PaymentsPresenter>();

            return view;
        }

        public void OnMapReady(Android.Gms.Maps.GoogleMap googleMap)
        {
            _mapRentalComponent = new MapRentalComponent(googleMap, _mapView);
            _superRentalComponent = new SuperRentalComponent(_mapRentalComponent, _stationRentalComponent, _vehicleGoupDetailsComponent,
                _searchVehicleGroupsComponent, _rentalReservationsListComponent, (MainActivity)Context);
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
        /// Before the map is ready there is nothing to subscribe; OnMapReady sets up that first
        /// start itself.
        /// </summary>
        public void Start()
        {

            if (_mapRentalComponent != null)
            {
                SetupSubscriptions();
            }

        }

        public void Stop()
        {
            _presenter?.Stop();
            _paymentsPresenter?.Stop();
        }

        /// <summary>
        /// Clearing the presenter's Disposables first drops subscriptions from an earlier start, so
        /// calls from both OnMapReady and Start do not render each state twice.
        /// </summary>
        private void SetupSubscriptions()
        {
            if (_presenter?.Disposables?.Count > 0) _presenter?.Disposables?.Clear();

            // Publish shares the presenter's state stream, so the merged input is subscribed once
            // at Connect, however many components render it.
            var states = _presenter.Start(Observable.Merge(
                _emitter.AsObservable(),
                    _mapRentalComponent?.UiEvents,
                    _stationRentalComponent?.UiEvents,
                    _searchVehicleGroupsComponent?.UiEvents,
                    _moreEquipmentsComponent?.UiEvents,
                    _rentalReservationsListComponent?.UiEvents,
                    _vehicleGoupDetailsComponent?.UiEvents,
                    _telephoneComponent?.UiEvents,
                    _rentalReservationPopupComponent?.UiEvents,
                    _errorComponent?.UiEvents,
                    _expiredReservationComponent?.UiEvents,
                    _mapLoadingComponent?.UiEvents
                )).Publish();


            states.Subscribe(_mapRentalComponent.Render).DisposeWith(_presenter.Disposables);
            states.Subscribe(_stationRentalComponent.Render).DisposeWith(_presenter.Disposables);
            states.Subscribe(_vehicleGoupDetailsComponent.Render).DisposeWith(_presenter.Disposables);
            states.Subscribe(_searchVehicleGroupsComponent.Render).DisposeWith(_presenter.Disposables);
            states.Subscribe(_moreEquipmentsComponent.Render).DisposeWith(_presenter.Disposables);
            states.Subscribe(_rentalReservationsListComponent.Render).DisposeWith(_presenter.Disposables);
            states.Subscribe(_telephoneComponent.Render).DisposeWith(_presenter.Disposables);
            states.Subscribe(_mapLoadingComponent.Render).DisposeWith(_presenter.Disposables);
            states.Subscribe(_rentalReservationPopupComponent.Render).DisposeWith(_presenter.Disposables);
            states.Subscribe(_errorComponent.Render).DisposeWith(_presenter.Disposables);
            states.Subscribe(_expiredReservationComponent.Render).DisposeWith(_presenter.Disposables);

            states.Subscribe(_superRentalComponent.Render).DisposeWith(_presenter.Disposables);

            // Connect comes after every Subscribe, so no component misses the states emitted as
            // soon as the presenter starts; the connection is disposed along with the other
            // subscriptions.
            states.Connect().DisposeWith(_presenter.Disposables);

            // The Cardlink page of a rental payment: started after the screen's presenter, whose
            // start clears an earlier payment, so no old page is loaded again.
            if (_paymentsPresenter?.Disposables?.Count > 0) _paymentsPresenter?.Disposables?.Clear();
            _paymentsPresenter.Start(_paymentsComponent.UiEvents)
                .Subscribe(_paymentsComponent.Render).DisposeWith(_paymentsPresenter.Disposables);

        }

        /// <summary>
        /// Returns true when the back press was used: if the vehicle-group search is visible, a
        /// MapClicked event goes through the presenter loop instead.
        /// </summary>
        internal bool WillConsumeBackPress()
        {
            if (_searchVehicleGroupsComponent.IsVisible)
            {
                _emitter.OnNext(new MapClicked());
                return true;
            }
            return false;
        }

 
        /// <summary>
        /// ACTION_DIAL opens the dialer with the number filled in and does not place the call; for
        /// example "123" becomes the URI tel:123.
        /// </summary>
        public void CallPhone(string telephone)
        {
            Intent callIntent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + telephone));
            StartActivity(callIntent);
        }
    }
}
