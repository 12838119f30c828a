/*
 * Runs a filter screen with three collapsible grids of selectable items (models, vehicle types,
 * equipment), driven by a FilterPresenter through the IFilterView methods. The map position and
 * radius passed to the constructor are also stored in the fragment arguments, and InitView reads
 * them back so a recreated fragment still has them. InitView binds the views, builds the adapters
 * and resolves the presenter. OnStart then attaches the view, clears the filters and wires the
 * reactive subscriptions, and OnStop detaches it. Adapter selections flow to the presenter, and
 * apply, close and back all return to the map with a HideFilters event built from the stored
 * coordinates.
 */
using System;
using System.Reactive.Linq;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using AndroidX.Transitions;
using Autofac;
using Core.Data.Di;
using Core.Extensions;
using Core.Presentation.Filter;
using Core.Presentation.Map.States;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.Map;
using QuaroLix.Droid.Transitions;
using FlowDirection = Android.Views.FlowDirection;

namespace QuaroLix.Droid.Filter
{
    public class FilterFragment: ZALNODORFragment, IFilterView
    {   
        /// <summary>
        /// Resolved from the container in InitView, so InitView must have run before OnStart
        /// touches it.
        /// </summary>
        private FilterPresenter _presenter;

        private ConstraintLayout _content;

        private TextView _location;
        private TextView _titleModels;
        private TextView _selectionModels;
        private TextView _titleTypes;
        private TextView _selectionTypes;
        private TextView _titleEquipment;
        private TextView _selectionEquipment;
        private ImageView _arrowModels;
        private ImageView _arrowTypes;
        private ImageView _arrowEquipment;
        private ProgressBar _loadingModels;
        private ProgressBar _loadingTypes;
        private ProgressBar _loadingEquipment;
        private RecyclerView _models;
        private RecyclerView _types;
        private RecyclerView _equipments;
        /// <summary>
        /// Created in InitView; SetupSubscriptions listens to their SelectedCount and SelectedItem
        /// streams, and the Show* methods refill them.
        /// </summary>
        private SelectableItemAdapter? _modelsAdapter;
        private SelectableItemAdapter? _typesAdapter;
        private SelectableItemAdapter? _equipmentsAdapter;
        private ImageButton _close;
        private Button _applyFilter;
        private Button _clear;

        private float _minPrice;
        private float _lastMinPrice;
        private float _maxPrice;
        private float _lastMaxPrice;
        private float _step;
        
        /// <summary>
        /// Read from the arguments in InitView and handed back unchanged in HideFilters when
        /// leaving the screen.
        /// </summary>
        private float _mapRadius;
        private double _latitude;
        private double _longitude;
        
        protected override int LayoutResource { get; } = Resource.Layout.fragment_filter;

        /// <summary>
        /// Stores the values both in fields, for this instance, and in the arguments Bundle, which
        /// Android keeps when it recreates the fragment through the parameterless constructor.
        /// </summary>
        public FilterFragment(double latitude, double longitude, float mapRadius)
        {
            _mapRadius = mapRadius;
            _latitude = latitude;
            _longitude = longitude;
            var args = new Bundle();
            args.PutDouble(ArgLatitude, latitude);
            args.PutDouble(ArgLongitude, longitude);
            args.PutFloat(ArgMapRadius, mapRadius);
            Arguments = args;
        }

        /// <summary>
        /// Used when the fragment is recreated; the coordinates and radius are then restored from
        /// Arguments in InitView.
        /// </summary>
        public FilterFragment()
        {
        }

        /// <summary>
        /// Bundle keys shared by the constructor and InitView; both sides must use the same key for
        /// each value.
        /// </summary>
        private const string ArgLatitude = "filter_latitude";
        private const string ArgLongitude = "filter_longitude";
        private const string ArgMapRadius = "filter_map_radius";

        internal override View InitView(View rootView)
        {
            // With no arguments, for example after the parameterless constructor with nothing set,
            // the fields keep their defaults of 0.
            if (Arguments != null)
            {
                _latitude = Arguments.GetDouble(ArgLatitude);
                _longitude = Arguments.GetDouble(ArgLongitude);
                _mapRadius = Arguments.GetFloat(ArgMapRadius);
            }

            // A clickable root consumes taps on empty areas, so they are not delivered to views
            // lying underneath this screen.
            rootView.Clickable = true;
           
            _content = rootView.FindViewById<ConstraintLayout>(Resource.Id.content)!;
            _location = rootView.FindViewById<TextView>(Resource.Id.tv_location)!;
            
            _titleModels = rootView.FindViewById<TextView>(Resource.Id.title_models)!;
            _selectionModels = rootView.FindViewById<TextView>(Resource.Id.selection_models)!;
            
            _titleTypes = rootView.FindViewById<TextView>(Resource.Id.title_types)!;
            _selectionTypes = rootView.FindViewById<TextView>(Resource.Id.selection_types)!;
            
            _titleEquipment = rootView.FindViewById<TextView>(Resource.Id.title_equipment)!;
            _selectionEquipment = rootView.FindViewById<TextView>(Resource.Id.selection_equipment)!;

            _arrowModels = rootView.FindViewById<ImageView>(Resource.Id.arrow_models)!;
            _arrowTypes = rootView.FindViewById<ImageView>(Resource.Id.arrow_types)!;
            _arrowEquipment = rootView.FindViewById<ImageView>(Resource.Id.arrow_equipment)!;
            
            _loadingModels = rootView.FindViewById<ProgressBar>(Resource.Id.loading_models)!;
            _loadingTypes = rootView.FindViewById<ProgressBar>(Resource.Id.loading_types)!;
            _loadingEquipment = rootView.FindViewById<ProgressBar>(Resource.Id.loading_equipment)!;
           
            _models = rootView.FindViewById<RecyclerView>(Resource.Id.list_car_models)!;
            _types = rootView.FindViewById<RecyclerView>(Resource.Id.list_car_types)!;
            _equipments = rootView.FindViewById<RecyclerView>(Resource.Id.list_car_equipment)!;

            _modelsAdapter = new SelectableItemAdapter();
            // Each section is a three-column grid; HasFixedSize tells the RecyclerView that
            // changes in adapter content do not change its own size.
            _models.SetLayoutManager(new GridLayoutManager(MainActivity, 3));
            _models.HasFixedSize = true;
            _models.SetAdapter(_modelsAdapter);

            _typesAdapter = new SelectableItemAdapter();
            _types.SetLayoutManager(new GridLayoutManager(MainActivity, 3));
            _types.HasFixedSize = true;
            _types.SetAdapter(_typesAdapter);

            _equipmentsAdapter = new SelectableItemAdapter();
            _equipments.SetLayoutManager(new GridLayoutManager(MainActivity, 3));
            _equipments.HasFixedSize = true;
            _equipments.SetAdapter(_equipmentsAdapter);
            
            _close = rootView.FindViewById<ImageButton>(Resource.Id.close)!;
            _applyFilter = rootView.FindViewById<Button>(Resource.Id.apply_filter)!;
            _clear = rootView.FindViewById<Button>(Resource.Id.filter_clear)!;
            
            // Shows a count of 0 until the presenter calls ShowFilterCount.
            _applyFilter.Text = GetString(Resource.String.apply_filter_short, 0);
            
            _presenter = Ioc.Container.Resolve<FilterPresenter>();
            
            return rootView;
        }

        public override void OnStart()
        {
            base.OnStart();
            // The view is attached before ClearFilters so anything the presenter renders during
            // the reset reaches this fragment.
            _presenter.AttachView(this);
            
            // Selections are reset on every start, so the screen always opens with no filters
            // chosen.
            _presenter?.ClearFilters();
            
            // Subscriptions are added to Disposables on each start, after the presenter is
            // attached, so forwarded selections always have a view to render into.
            SetupSubscriptions();
        }

        public override void OnStop()
        {
            base.OnStop();
            _presenter.DetachView();
        }

        private void SetupSubscriptions()
        {
            // Back presses are handled only while the fragment is not hidden; they then return to
            // the map like the close button.
            BackPressedDispatcher.OnBackPressedIntent()
                .Where(_ => !IsHidden)
                .Subscribe(ConsumeBackPressed)
                .DisposeWith(Disposables);
            
            // The section title, its count label and its arrow all toggle the models grid, so one
            // merged stream drives one handler.
            Observable.Merge(
                    Observable.FromEventPattern(
                        handler => _titleModels.Click += handler,
                        handler => _titleModels.Click -= handler
                    ),
                    Observable.FromEventPattern(
                        handler => _selectionModels.Click += handler,
                        handler => _selectionModels.Click -= handler
                    ),
                    Observable.FromEventPattern(
                        handler => _arrowModels.Click += handler,
                        handler => _arrowModels.Click -= handler
                    ))
                .Subscribe(_ => AnimateModels())
                .DisposeWith(Disposables);
            
            Observable.Merge(
                    Observable.FromEventPattern(
                        handler => _titleTypes.Click += handler,
                        handler => _titleTypes.Click -= handler
                    ),
                    Observable.FromEventPattern(
                        handler => _selectionTypes.Click += handler,
                        handler => _selectionTypes.Click -= handler
                    ),
                    Observable.FromEventPattern(
                        handler => _arrowTypes.Click += handler,
                        handler => _arrowTypes.Click -= handler
                    ))
                .Subscribe(_ => AnimateTypes())
                .DisposeWith(Disposables);
            
            Observable.Merge(
                    Observable.FromEventPattern(
                        handler => _titleEquipment.Click += handler,
                        handler => _titleEquipment.Click -= handler
                    ),
                    Observable.FromEventPattern(
                        handler => _selectionEquipment.Click += handler,
                        handler => _selectionEquipment.Click -= handler
                    ),
                    Observable.FromEventPattern(
                        handler => _arrowEquipment.Click += handler,
                        handler => _arrowEquipment.Click -= handler
                    ))
                .Subscribe(_ => AnimateEquipments())
                .DisposeWith(Disposables);
         
            // Apply and close share one path: both simply navigate back to the map.
            Observable.Merge(
                    Observable.FromEventPattern(
                        handler => _applyFilter.Click += handler,
                        handler => _applyFilter.Click -= handler
                    ),
                    Observable.FromEventPattern(
                        handler => _close.Click += handler,
                        handler => _close.Click -= handler
                    )
                )
                .Subscribe(_ => NavigateToMap())
                .DisposeWith(Disposables);
            
            Observable.FromEventPattern(
                    handler => _clear.Click += handler,
                    handler => _clear.Click -= handler
                )
                .Subscribe(_ => _presenter.ClearFilters())
                .DisposeWith(Disposables);
            
            // The count label updates live as the user taps items, and each selected item is
            // passed to the presenter inside Do, with the empty Subscribe activating the stream.
            _modelsAdapter.SelectedCount.Subscribe(RenderModelsCount).DisposeWith(Disposables);
            _modelsAdapter.SelectedItem
                .Do(item => _presenter.ModelSelected(item))
                .Subscribe()
                .DisposeWith(Disposables);
            
            _typesAdapter.SelectedCount.Subscribe(RenderTypesCount).DisposeWith(Disposables);
            _typesAdapter.SelectedItem.Do(item => _presenter.VehicleTypeSelected(item)).Subscribe().DisposeWith(Disposables);
            
            _equipmentsAdapter.SelectedCount.Subscribe(RenderEquipmentsCount).DisposeWith(Disposables);
            _equipmentsAdapter.SelectedItem
                .Do(item => _presenter.EquipmentSelected(item))
                .Subscribe()
                .DisposeWith(Disposables);
        }

        /// <summary>
        /// The Unit value carries no data; only the fact that back was pressed matters.
        /// </summary>
        private void ConsumeBackPressed(System.Reactive.Unit unit)
        {
            NavigateToMap();
        }

        /// <summary>
        /// Invisible rather than Gone keeps the arrow's space in the layout, so the spinner appears
        /// in its place without shifting the title row.
        /// </summary>
        public void ShowModelsLoading(bool loading)
        {
            _arrowModels.Visibility = loading ? ViewStates.Invisible : ViewStates.Visible;
            _loadingModels.Visibility = loading ? ViewStates.Visible : ViewStates.Invisible;
        }

        /// <summary>
        /// After the items are replaced, the count is read back from the adapter so the label
        /// matches the selections in the new list.
        /// </summary>
        public void ShowModels(System.Collections.Immutable.ImmutableList<Core.Domain.Search.SelectableItem> models)
        {
            _modelsAdapter!.UpdateItems(models);
            RenderModelsCount(_modelsAdapter.GetSelectedCount());
        }

        private void RenderModelsCount(int count)
        {
            // A count of 3 shows "( 3 )"; 0 clears the label.
            _selectionModels.Text = count > 0 ? $"( {count} )" : string.Empty;
        }

        public void ShowTypesLoading(bool loading)
        {
            _arrowTypes.Visibility = loading ? ViewStates.Invisible : ViewStates.Visible;
            _loadingTypes.Visibility = loading ? ViewStates.Visible : ViewStates.Invisible;
        }

        public void ShowTypes(System.Collections.Immutable.ImmutableList<Core.Domain.Search.SelectableItem> types)
        {
            _typesAdapter!.UpdateItems(types);
            RenderTypesCount(_typesAdapter.GetSelectedCount());
        }
        
        private void RenderTypesCount(int count)
        {
            _selectionTypes.Text = count > 0 ? $"( {count} )" : string.Empty;
        }

        public void ShowEquipementsLoading(bool loading)
        {
            _arrowEquipment.Visibility = loading ? ViewStates.Invisible : ViewStates.Visible;
            _loadingEquipment.Visibility = loading ? ViewStates.Visible : ViewStates.Invisible;
        }

        public void ShowEquipements(System.Collections.Immutable.ImmutableList<Core.Domain.Search.SelectableItem> equipments)
        {
            _equipmentsAdapter!.UpdateItems(equipments);
            RenderEquipmentsCount(_equipmentsAdapter.GetSelectedCount());
        }
        
        private void RenderEquipmentsCount(int count)
        {
            _selectionEquipment.Text = count > 0 ? $"( {count} )" : string.Empty;
        }

        /// <summary>
        /// Converts a price into a slider step from the minimum, truncated toward zero: min 100,
        /// step 10, price 155 gives (155 - 100) / 10 = 5.5, so 5.
        /// </summary>
        private int CalculateMinProgress(float price)
        {
            return (int) ((price - _minPrice) / _step);
        }
    
        /// <summary>
        /// Counts steps down from the maximum instead: max 500, step 10, price 450 gives 5.
        /// </summary>
        private int CalculateMaxProgress(float price)
        {
            return (int) ((_maxPrice - price) / _step);
        }

        /// <summary>
        /// With currency ("€", true) and price "120" the text is "120€"; with false it is "€120".
        /// If price is null, the bound is shown as "0.00"-formatted and the parsed value is 0, so
        /// the selected colour appears only when the shown value equals the bound.
        /// </summary>
        private void SetPriceText(TextView textView, float maxOrMinPrice, string? price = null, (string, bool) currency = default)
        {
            var parsedPrice = price != null ? ParsePrice(price) : 0;
            var color = new Color(ContextCompat.GetColor(MainActivity, parsedPrice == maxOrMinPrice ? Resource.Color.priceValueSelected : Resource.Color.priceValue));
            textView.Text = currency.Item2 ? (price ?? maxOrMinPrice.ToString("0.00")) + currency.Item1 : currency.Item1 + (price ?? maxOrMinPrice.ToString("0.00"));
            textView.SetTextColor(color);
        }

        /// <summary>
        /// A string that does not parse yields 0 rather than an exception; parsing follows the
        /// current culture.
        /// </summary>
        private float ParsePrice(string price)
        {
            float.TryParse(price, out float value);
            return value;
        }

        /// <summary>
        /// Exactly 1 picks the apply_filter_count string, and any other value, including 0, the
        /// short string; both receive the value as the format argument.
        /// </summary>
        public void ShowFilterCount(int value)
        {
            _applyFilter.Text = GetString(value == 1 ? Resource.String.apply_filter_count : Resource.String.apply_filter_short, value);
        }

        /// <summary>
        /// Each tap turns the arrow a further 180 degrees, and the grid toggles between Visible and
        /// Gone. The arrow gets its own 500 ms Rotate and is excluded from the 300 ms
        /// AutoTransition that animates the rest of the content.
        /// </summary>
        private void AnimateModels()
        {
            var transition = new TransitionSet()
                .AddTransition(new Rotate().AddTarget(_arrowModels).SetDuration(500))
                .AddTransition(new AutoTransition().ExcludeTarget(_arrowModels, true).SetDuration(300));

            _arrowModels.Rotation+=180;
            // The visibility change must come after BeginDelayedTransition to be animated; Gone
            // removes the grid's space, so the sections below slide up.
            TransitionManager.BeginDelayedTransition(_content, transition);
            _models.Visibility = _models.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;
            transition = null;
        }

        private void AnimateTypes()
        {
            var transition = new TransitionSet()
                .AddTransition(new Rotate().AddTarget(_arrowTypes).SetDuration(500))
                .AddTransition(new AutoTransition().ExcludeTarget(_arrowTypes, true).SetDuration(300));

            _arrowTypes.Rotation+=180;
            TransitionManager.BeginDelayedTransition(_content, transition);
            _types.Visibility = _types.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;
            transition = null;
        }
        
        private void AnimateEquipments()
        {
            var transition = new TransitionSet()
                .AddTransition(new Rotate().AddTarget(_arrowEquipment).SetDuration(500))
                .AddTransition(new AutoTransition().ExcludeTarget(_arrowEquipment, true).SetDuration(300));

            _arrowEquipment.Rotation+=180;
            TransitionManager.BeginDelayedTransition(_content, transition);
            _equipments.Visibility = _equipments.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;
            transition = null;
        }

        /// <summary>
        /// The null-conditional call skips navigation when no activity is available.
        /// </summary>
        private void NavigateToMap()
        {
            MainActivity?.HandleNavigationEvent(new HideFilters(_latitude, _longitude, _mapRadius));
        }
    }
}
