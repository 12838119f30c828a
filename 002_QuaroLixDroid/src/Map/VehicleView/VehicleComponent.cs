/*
 * Drives the vehicle details panel on the map: a horizontally paged list of vehicle cards, an
 * expandable info section and a reserve button. User actions are turned into UiEvent objects and
 * merged into a single UiEvents stream: reserve taps, the expand arrow, the start and end arrows,
 * price buttons in the cards, a settled scroll and the end of an expand or collapse transition.
 * State comes back in through Render, which switches on the state's type and updates the views.
 * RegisterListeners and UnregisterListeners attach and detach the scroll listener and the
 * transition callback, so settled-scroll and transition-end events arrive only between those two
 * calls.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.Transitions;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Presentation.Base;
using Core.Presentation.Map.States;
using Core.Presentation.Map.VehicleView.UiEvents;
using Core.Presentation.Map.VehicleView.States;
using FFImageLoading;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.Transitions;
using JavaObject = Java.Lang.Object;

namespace QuaroLix.Droid.Map.VehicleView
{
    /// <summary>
    /// Implements the transition listener so the end of an expand or collapse animation can be
    /// reported together with the panel's final height.
    /// </summary>
    public class VehicleComponent : JavaObject, Transition.ITransitionListener
    {
        readonly ConstraintLayout          _vehicleDetails;
        readonly RecyclerView              _vehicles;
        readonly VehicleDetailsAdapter     _vehiclesAdapter;
        readonly ImageView                 _expandArrow;
        readonly ImageView                 _engineIcon;
        readonly ImageView                 _numDoorsIcon;
        readonly ImageView                 _vehicleTypeIcon;
        readonly ImageView                 _equipmentIcon;
        
        readonly ImageView                 _startArrow;
        readonly ImageView                 _endArrow;
        
        readonly TextView                  _engine;
        readonly TextView                  _numDoors;
        readonly TextView                  _vehicleType;
        readonly TextView                  _equipment;
        readonly Button                    _reserve;
        readonly ProgressBar               _loading;
        readonly ScrollListener            _listener;
        readonly TransitionSet             _transitionSet;
        /// <summary>
        /// Carries the panel height measured when an expand or collapse transition ends.
        /// </summary>
        readonly Subject<int>              _transitionEmitter;
        /// <summary>
        /// Shared with ScrollListener, which pushes the vehicle the list settled on.
        /// </summary>
        readonly Subject<Core.Data.DTO.Vehicle> _scrollSettled;
        public   IObservable<UiEvent>      UiEvents { get; }
        public   bool                      IsVisible => _vehicleDetails.Visibility == ViewStates.Visible;
        /// <summary>
        /// This is the laid-out height, so it reads 0 before the panel's first layout pass.
        /// </summary>
        public   int                       Height    => _vehicleDetails.Height;

        public VehicleComponent(View container)
        {
            _vehicleDetails  = container.FindViewById<ConstraintLayout>(Resource.Id.vehicleDetails_container);
            _expandArrow     = container.FindViewById<ImageView>(Resource.Id.expand_arrow);
            _vehicles        = container.FindViewById<RecyclerView>(Resource.Id.vehicles_recyclerview);
            // The layout is horizontal and not reversed, and the PagerSnapHelper makes a fling
            // stop on a single card; ScrollListener casts to LinearLayoutManager and depends on
            // this choice.
            _vehicles.SetLayoutManager(new LinearLayoutManager(container.Context, LinearLayoutManager.Horizontal, false));
            var snapHelper   = new PagerSnapHelper();
            snapHelper.AttachToRecyclerView(_vehicles);
            _vehiclesAdapter = new VehicleDetailsAdapter();
            _vehicles.SetAdapter(_vehiclesAdapter);
            _vehicles.HasFixedSize = true;
            
            _engineIcon     = container.FindViewById<ImageView>(Resource.Id.eng_icon);
            _numDoorsIcon   = container.FindViewById<ImageView>(Resource.Id.num_doors_icon);
            _vehicleTypeIcon= container.FindViewById<ImageView>(Resource.Id.vehicle_type_icon);
            _equipmentIcon  = container.FindViewById<ImageView>(Resource.Id.features_icon);

            _startArrow     = container.FindViewById<ImageView>(Resource.Id.startArrow);
            _endArrow       = container.FindViewById<ImageView>(Resource.Id.endArrow);

            _engine         = container.FindViewById<TextView>(Resource.Id.engine);
            _numDoors       = container.FindViewById<TextView>(Resource.Id.num_doors);
            _vehicleType    = container.FindViewById<TextView>(Resource.Id.vehicle_type);
            _equipment      = container.FindViewById<TextView>(Resource.Id.equipment);
            _reserve        = container.FindViewById<Button>(Resource.Id.reserve_button);
            _loading        = container.FindViewById<ProgressBar>(Resource.Id.loading);

            _scrollSettled = new Subject<Vehicle>();
            // The listener is created here but only attached by RegisterListeners, and
            // ShowVehicleDetails detaches it briefly.
            _listener = new ScrollListener(_scrollSettled, _vehiclesAdapter);

            // The arrow gets its own 500 ms Rotate transition and is excluded from the 300 ms
            // AutoTransition, so the two never both animate it. Only ExpandDetails and
            // CloseDetails use this set, so only their changes trigger OnTransitionEnd.
            _transitionSet = new TransitionSet()
                .AddTransition(new Rotate()
                    .AddTarget(_expandArrow)
                    .SetDuration(500))
                .AddTransition(new AutoTransition()
                    .ExcludeTarget(_expandArrow, true)
                    .SetDuration(300));

            _transitionEmitter = new Subject<int>();
            var vehicleDetailsTransitionEnd =
                _transitionEmitter.AsObservable().Select(e => new VehicleDetailsTransitionEnded(e));

            // Each subscription adds its own Click handler and removes it on dispose. Taps are
            // dropped while the adapter's DisableClicking is set, which ScrollListener does while
            // the list is moving.
            var reserveClick = Observable.FromEventPattern(handler => _reserve.Click += handler,
                                          handler => _reserve.Click -= handler)
                                         .Where(_ => !_vehiclesAdapter.DisableClicking)
                                         .Select(_ => new ReserveClicked());

            var arrowClick = Observable.FromEventPattern(handler => _expandArrow.Click += handler,
                                        handler => _expandArrow.Click -= handler)
                                       .Select(_ => new VehicleInfoArrowClicked());

            var startArrowClick = Observable.FromEventPattern(handler => _startArrow.Click += handler,
                                            handler => _startArrow.Click -= handler)
                                            .Select(_ => new StartArrowClicked());
            
            var scrollViewEnd = _scrollSettled.AsObservable().Select(vehicle => new ScrollVehicleEnded(vehicle));

            var endArrowClick = Observable.FromEventPattern(handler => _endArrow.Click += handler,
                                          handler => _endArrow.Click -= handler)
                                         .Select(_ => new EndArrowClicked());

            // All sources are hot, so anything emitted before a subscriber attaches to UiEvents is
            // lost to it. The adapter's Emitter brings in price-button taps from every card.
            UiEvents = Observable.Merge<UiEvent>(reserveClick,
                                        arrowClick,
                                        startArrowClick,
                                        endArrowClick,
                                        scrollViewEnd,
                                        vehicleDetailsTransitionEnd,
                                        _vehiclesAdapter.Emitter);
        }
        
        public void ShowVehicleDetails(Vehicle vehicle)
        {
            _engine.Text    = vehicle.Capacity.ToString();
            _numDoors.Text  = vehicle.Seats.ToString();
            _vehicleType.Text = vehicle.Type;
            // The aggregate prefixes each item with ", " and the trim then strips the leading
            // separator, e.g. ["A","B"] gives ", A, B" and then "A, B". An empty list gives an
            // empty string.
            _equipment.Text = vehicle.Equipment.Aggregate(string.Empty, (prev, next) => prev = $"{prev}, {next}")
                                     .TrimStart(',', ' ');
            // Clears any reservation spinner left over and shows the reserve button again.
            _loading.Visibility = ViewStates.Gone;
            _reserve.Visibility = ViewStates.Visible;
            
            // A linear search by Id. The value stays -1 when the vehicle is not in the adapter's
            // list, and in that case no scrolling happens.
            var currentPosition = -1;
            for (var index = 0; index < _vehiclesAdapter.Items.Count; index++)
            {
                if (_vehiclesAdapter.Items[index].Id != vehicle.Id) continue;
                currentPosition = index;
                break;
            }

            // Compared with the first, at least partly visible, item, so nothing scrolls if the
            // selected card already leads the list.
            var first = (_vehicles.GetLayoutManager() as LinearLayoutManager).FindFirstVisibleItemPosition();
            if (currentPosition >= 0 && first != currentPosition)
            {
                // We remove the listener before because ScrollToPosition triggers the OnScrollChange
                _vehicles.RemoveOnScrollListener(_listener);
                if(currentPosition < _vehiclesAdapter.Items.Count) _vehicles.ScrollToPosition(currentPosition);
                // Re-attached right away so later user swipes are reported again.
                _vehicles.AddOnScrollListener(_listener);
            }

            // The panel opens only if it was fully gone; a panel that is already visible keeps its
            // current state.
            if (_vehicleDetails.Visibility == ViewStates.Gone) Show();
        }

        internal void RegisterListeners()
        {
            _vehicles.AddOnScrollListener(_listener);
            // The component itself is the callback, and it forwards the panel height through
            // _transitionEmitter.
            _transitionSet.AddListener(this);
        }

        internal void UnregisterListeners()
        {
            _vehicles.RemoveOnScrollListener(_listener);
            _transitionSet.RemoveListener(this);
        }

        internal void UpdateReserveButton(bool logged)
        {
            // Picks the logged-in label or the anonymous label. With a null context the text is
            // set to null.
            _reserve.Text = logged ? _reserve.Context?.GetString(Resource.String.reserve_vehicle) : _reserve.Context?.GetString(Resource.String.reserve_vehicle_anonymous);
        }
        
        public void ShowLoadingOnReservationRequest(bool loading)
        {
            // Uses the default transition rather than _transitionSet, so this change does not emit
            // VehicleDetailsTransitionEnded.
            TransitionManager.BeginDelayedTransition(_vehicleDetails);
            _loading.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
            // Invisible rather than Gone keeps the button's space in the layout while the spinner
            // shows. Clearing Clickable stops repeat reservations during loading.
            _reserve.Visibility = !loading ? ViewStates.Visible : ViewStates.Invisible;
            _reserve.Clickable  = !loading;
        }
        
        /// <summary>
        /// Reports the height after the animated layout change, and the presentation layer receives
        /// it as VehicleDetailsTransitionEnded.
        /// </summary>
        public void OnTransitionEnd(Transition transition) =>
            _transitionEmitter.OnNext(_vehicleDetails.Height);
        public void OnTransitionStart(Transition transition){}
        public void OnTransitionCancel(Transition transition){}
        public void OnTransitionPause(Transition transition){}
        public void OnTransitionResume(Transition transition){}

        /// <summary>
        /// Besides making the panel visible, this resets the reserve area, clearing any spinner
        /// from an earlier reservation.
        /// </summary>
        public void Show()
        {
            _vehicleDetails.Visibility = ViewStates.Visible;
            _reserve.Visibility        = ViewStates.Visible;
            _loading.Visibility        = ViewStates.Gone;

            _reserve.Clickable         = true;
            _vehicleDetails.Clickable  = true;
            _vehicleDetails.Focusable  = true;
        }

        public void Hide()
        {
            _vehicleDetails.Visibility = ViewStates.Gone;
            _reserve.Visibility        = ViewStates.Gone;
            _loading.Visibility        = ViewStates.Gone;

            _reserve.Clickable         = false;
            _vehicleDetails.Clickable  = false;
            _vehicleDetails.Focusable  = false;
        }

        void ExpandDetails()
        {
            // BeginDelayedTransition captures the current state first, so the rotation and
            // visibility changes that follow are animated with _transitionSet; changes made before
            // the call would apply without animation.
            TransitionManager.BeginDelayedTransition(_vehicleDetails, _transitionSet);
            _expandArrow.Rotation             = 180;
            _engineIcon.Visibility            = ViewStates.Visible;
            _numDoorsIcon.Visibility          = ViewStates.Visible;
            _vehicleTypeIcon.Visibility       = ViewStates.Visible;
            _equipmentIcon.Visibility         = ViewStates.Visible;
            _engine.Visibility                = ViewStates.Visible;
            _numDoors.Visibility              = ViewStates.Visible;
            _vehicleType.Visibility           = ViewStates.Visible;
            _equipment.Visibility             = ViewStates.Visible;
        }

        void CloseDetails()
        {
            TransitionManager.BeginDelayedTransition(_vehicleDetails, _transitionSet);
            _expandArrow.Rotation             = 0;
            _engineIcon.Visibility            = ViewStates.Gone;
            _numDoorsIcon.Visibility          = ViewStates.Gone;
            _vehicleTypeIcon.Visibility       = ViewStates.Gone;
            _equipmentIcon.Visibility         = ViewStates.Gone;
            _engine.Visibility                = ViewStates.Gone;
            _numDoors.Visibility              = ViewStates.Gone;
            _vehicleType.Visibility           = ViewStates.Gone;
            _equipment.Visibility             = ViewStates.Gone;
        }
        
        internal void Render(UiState state)
        {
            // Any state type not matched here falls through with no change to the views.
            switch (state)
            {
                case VehiclesReceived vehiclesReceived:
                    BindVehicles(vehiclesReceived.Vehicles,
                                 vehiclesReceived.Currency);
                    break;
                case VehicleDetailsStates.Open open:
                    ExpandDetails();
                    break;
                case VehicleDetailsStates.Closed close:
                    CloseDetails();
                    break;
                case VehicleSelected selected:
                    ShowVehicleDetails(selected.Vehicle);
                    // Arrow visibility follows the state's previous and next flags, subject to the
                    // package check in ShowLeftArrow and ShowRightArrow.
                    ShowLeftArrow(selected.HasPreviousArrow);
                    ShowRightArrow(selected.HasNextArrow);
                    break;
                // Both the logged and the auto-logged states get the logged-in label.
                case Core.Domain.Auth.UserStates.UserIsLogged _:
                case Core.Domain.Auth.UserStates.UserIsAutoLogged _:
                    UpdateReserveButton(true);
                    break;
                case Core.Domain.Auth.UserStates.UserNotLogged _:
                    UpdateReserveButton(false);
                    break;
                case ReservationStates.ReservingVehicle _:
                    ShowLoadingOnReservationRequest(true);
                    break;
                // An error hides the spinner, brings back the reserve button and clears the
                // adapter flag so reserve taps pass the filter again.
                case Core.Presentation.Map.States.ErrorState _:
                    ShowLoadingOnReservationRequest(false);
                    Console.WriteLine(_vehiclesAdapter.DisableClicking);
                    _vehiclesAdapter.DisableClicking = false;
                    break;
            }
        }
        
        /// <summary>
        /// currency is the (symbol, symbol-after-amount) pair, stored on the adapter before the new
        /// list is handed over.
        /// </summary>
        void BindVehicles(System.Collections.Immutable.ImmutableList<Vehicle> vehicles, (string, bool) currency)
        {
            _vehiclesAdapter.Currency = currency;
            _vehiclesAdapter?.UpdateItems(vehicles);
        }

        /// <summary>
        /// Only for the three package names listed does the arrow follow show, using Invisible so
        /// it keeps its space. For any other package it is always Gone.
        /// </summary>
        public void ShowLeftArrow(bool show)
        {
            switch (_startArrow.Context.PackageName)
            {
                case "com.example.fleet.one": case "com.example.fleet.two": case "com.example.fleet.three":
                    _startArrow.Visibility = show ? ViewStates.Visible : ViewStates.Invisible;
                    break;
                default:
                    _startArrow.Visibility = ViewStates.Gone;
                    break;
            }
            
        }

        /// <summary>
        /// Applies the same package rule as ShowLeftArrow, this time to the end arrow.
        /// </summary>
        public void ShowRightArrow(bool show)
        {
            switch (_startArrow.Context.PackageName)
            {
                case "com.example.fleet.one": case "com.example.fleet.two": case "com.example.fleet.three":
                    _endArrow.Visibility = show ? ViewStates.Visible : ViewStates.Invisible;
                    break;
                default:
                    _endArrow.Visibility = ViewStates.Gone;
                    break;
            }
        }
    }
}
