/*
 * A layout that lists the vehicle groups available at a station, with pickup and return dates and
 * a close button. The constructors inflate the layout into the view itself. OnFinishInflate then
 * finds the child views, sets up the vertical list with its adapter and builds UiEvents, so the
 * Bind methods and UiEvents need it to have run first. Row clicks travel from the holders through
 * the shared subject into UiEvents, merged with close clicks.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Core.Data.DTO;
using Core.Presentation.Base;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Core.Presentation.MapRental.UiEvents;
using QuaroLix.Droid.Base;

namespace QuaroLix.Droid.MapRental.StationRentals
{
    public class StationsRental : AndroidX.ConstraintLayout.Widget.ConstraintLayout
    {
        #region Fields

        private VehicleGroupsAdapter _vehiclGroupsAdapter;
        /// <summary>
        /// Shared with the adapter and every row holder; row clicks are pushed here and surface
        /// through UiEvents.
        /// </summary>
        Subject<UiEvent> _vehicleGroupClicked = new Subject<UiEvent>();
        View _view;

        ImageView _close;
        RecyclerView _vehicleGroupsList;
        TextView _stationTitle;
        TextView _pickupDate;
        TextView _returnDate;

        #endregion

        /// <summary>
        /// Stays null until OnFinishInflate assigns it.
        /// </summary>
        public IObservable<UiEvent> UiEvents;

        #region Constructors

        public StationsRental(Context context) : base(context)
        {
            Initialize(context);
        }

        public StationsRental(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public StationsRental(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        protected StationsRental(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        #endregion

        void Initialize(Context context)
        {
            _view = LayoutInflater.From(context).Inflate(Resource.Layout.StationRental, this);
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            _close = _view.FindViewById<ImageView>(Resource.Id.Close);
            _vehicleGroupsList = _view.FindViewById<RecyclerView>(Resource.Id.VehicleGroupsList);
            _stationTitle = _view.FindViewById<TextView>(Resource.Id.StationName);
            _pickupDate = _view.FindViewById<TextView>(Resource.Id.PickupDate);
            _returnDate = _view.FindViewById<TextView>(Resource.Id.ReturnDate);

            // FromEventPattern attaches the Click handler when someone subscribes and detaches it
            // on dispose. Each close click becomes a CloseStationRental event.
            UiEvents = Observable
               .Merge(
                    Observable.FromEventPattern(h => _close.Click += h, h => _close.Click -= h).Select(_ => new CloseStationRental()),
                    _vehicleGroupClicked.AsObservable());


            _vehicleGroupsList.SetBackgroundColor(Color.ParseColor(Context.GetString(Resource.Color.colorWhite)));
            _vehicleGroupsList.SetLayoutManager(new LinearLayoutManager(Context, 1, false));
            _vehicleGroupsList.AddItemDecoration(new DividerItemDecoration(Context, 1));

            _vehiclGroupsAdapter = new VehicleGroupsAdapter(Context, _vehicleGroupClicked);
            _vehicleGroupsList.SetAdapter(_vehiclGroupsAdapter);

        }

        internal void BindDates(DateTime pickupDate, DateTime returnDate)
        {
            // Formats with the current culture after a fixed English prefix: two-digit day,
            // abbreviated month, four-digit year and 24-hour time.
            _pickupDate.Text = string.Format("Starts {0:dd MMM yyyy HH:mm}", pickupDate);
            _returnDate.Text = string.Format("Ends {0:dd MMM yyyy HH:mm}", returnDate);
        }

        internal void BindVehicleGroups(System.Collections.Immutable.ImmutableList<VehicleGroup> vehicleGroups, (string symbol, bool changeDirection) currency)
        {
            // Currency is set before the items so that rows bound from this update use it. A null
            // list is swapped for an empty one.
            _vehiclGroupsAdapter.Currency = currency;
            _vehiclGroupsAdapter.UpdateItems(vehicleGroups ?? System.Collections.Immutable.ImmutableList<VehicleGroup>.Empty);
        }
    }
}
