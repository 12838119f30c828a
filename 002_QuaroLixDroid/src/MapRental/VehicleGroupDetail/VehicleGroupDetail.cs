/*
 * Shows the details of a selected vehicle group, including its title, driver requirements, a
 * details list, price details and a loading spinner, and turns user choices into UI events.
 * OnFinishInflate merges four sources into UiEvents: close taps as VehicleGroupDeselected, the
 * details adapter's events, the price panel's events, and a private subject carrying picker
 * results. The Show...Choices methods open a single-choice popup with this view as its listener.
 * PickerItemSelected converts the chosen item into a ProtectionChanged or ExtraRangeChanged event
 * and destroys the popup. Most Bind and login methods just forward data to the adapter or the
 * price panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using Core.Domain.Search;
using Core.Presentation.Base;
using Core.Presentation.MapRental.UiEvents;
using Core.Presentation.MapRental.UiEvents.VehicleGroupDetail;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.MapRental.VehicleGroupDetail.Adapter;
using QuaroLix.Droid.MapRental.VehicleGroupDetail.PriceDetails;

namespace QuaroLix.Droid.MapRental.VehicleGroupDetail
{
    public class VehicleGroupDetail : ConstraintLayout, IPickerItemListener
    {
        View _view;
        TextView _titleTextView, _licenseTextView;
        ImageButton _close;
        RecyclerView _recyclerViewVehicleGroupDetails;
        VehicleGroupDetailAdapter _vehicleGroupDetailAdapter;
        /// <summary>
        /// Carries picker results only; the other event sources are merged in directly.
        /// </summary>
        Subject<UiEvent> _emitter = new Subject<UiEvent>();
        /// <summary>
        /// Null until OnFinishInflate runs, so subscribe after inflation.
        /// </summary>
        public IObservable<UiEvent> UiEvents;
        /// <summary>
        /// Holds whichever popup is open, for protections or for extras. A new Show call replaces
        /// it, and PickerItemSelected clears it.
        /// </summary>
        PopupFactory _pickupStationPopup;
        PriceDetails.PriceDetails _priceDetails;
        private ProgressBar _loading;

        public VehicleGroupDetail(Context context) : base(context) { Initialize(context); }

        public VehicleGroupDetail(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(context); }

        public VehicleGroupDetail(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(context); }

        protected VehicleGroupDetail(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        void Initialize(Context context)
        {
            _view = LayoutInflater.From(context).Inflate(Resource.Layout.vehicleGroupDetail, this);
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            //Declare
                _close = _view.FindViewById<ImageButton>(Resource.Id.closeButton);
                _recyclerViewVehicleGroupDetails = _view.FindViewById<RecyclerView>(Resource.Id.recyclerViewDetails);
                _titleTextView = _view.FindViewById<TextView>(Resource.Id.titleTextView);
                _licenseTextView = _view.FindViewById<TextView>(Resource.Id.licTextView);
                _priceDetails = _view.FindViewById<PriceDetails.PriceDetails>(Resource.Id.priceDetails);
                _loading = _view.FindViewById<ProgressBar>(Resource.Id.loading);

            // The adapter must exist before UiEvents is built, because its UiEvents stream is
            // merged there.
            _vehicleGroupDetailAdapter = new VehicleGroupDetailAdapter();

            //Setup Recycler Info
                _recyclerViewVehicleGroupDetails.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));
                _recyclerViewVehicleGroupDetails.SetAdapter(_vehicleGroupDetailAdapter);

            //UiEvents
                UiEvents = Observable
                    .Merge(Observable
                        .FromEventPattern(handler => _close.Click += handler, handler => _close.Click -= handler)
                        .Select(_ => new VehicleGroupDeselected()),
                        _vehicleGroupDetailAdapter.UiEvents,
                        _priceDetails.UiEvents,
                        _emitter.AsObservable()
            );
        }
             
        public void BindVehicleGroup(VehicleGroup vehicleGroup, (string Symbol, bool SymbolAfterAmount) currency)
        {
            _vehicleGroupDetailAdapter.SetCurrency(currency);
            _vehicleGroupDetailAdapter.SetVehicleGroup(vehicleGroup);
            _titleTextView.Text = vehicleGroup.Information.Description;
            _priceDetails.BindVehicleGroupTitle(vehicleGroup.Information.Description);
            // Cleared first so an earlier group's requirements never remain when this group has
            // none.
            _licenseTextView.Text = string.Empty;
            // There are four outcomes. With both limits, for example min age 21 and 3 licensed
            // years, the text is the age part, a slash, then the licensed-years part, each
            // followed by the or-more text. Age alone or licensed years alone gives just that
            // part, and neither leaves the text empty.
            if (vehicleGroup.Information != null && vehicleGroup.Information.Driver != null && vehicleGroup.Information.Driver.MinAge.HasValue)
            {
                _licenseTextView.Text = $"{_licenseTextView.Context.GetString(Resource.String.age)}: {vehicleGroup.Information.Driver.MinAge.Value} {_licenseTextView.Context.GetString(Resource.String.orMore)}";
                if (vehicleGroup.Information != null && vehicleGroup.Information.Driver != null && vehicleGroup.Information.Driver.MinLicensedYears.HasValue)
                    _licenseTextView.Text += $" / {_licenseTextView.Context.GetString(Resource.String.licensedYears)}: {vehicleGroup.Information.Driver.MinLicensedYears.Value} {_licenseTextView.Context.GetString(Resource.String.orMore)}";
            }
            else if (vehicleGroup.Information != null && vehicleGroup.Information.Driver != null && vehicleGroup.Information.Driver.MinLicensedYears.HasValue)
            {
                _licenseTextView.Text = $"{_licenseTextView.Context.GetString(Resource.String.licensedYears)}: {vehicleGroup.Information.Driver.MinLicensedYears.Value} {_licenseTextView.Context.GetString(Resource.String.orMore)}";
            }

        }

        public void BindVehicleGroupToReserve(VehicleGroupToReserve vehicleGroupToReserve)
        {
            _vehicleGroupDetailAdapter.SetVehicleGroupToReserve(vehicleGroupToReserve);
        }

        public void BindCost(ReservationCost cost)
        {
            _vehicleGroupDetailAdapter.SetCost(cost);
        }

        public void ShowProtectionChoices(List<Protection> protections)
        {
            // A null or empty list opens no popup.
            if (protections == null || protections?.Count == 0) return;

            var choices = new List<SingleChoiceItem>();

            foreach (var item in protections)
            {
                // Each protection becomes an unselected item carrying its Id as a string and its
                // Title.
                choices.Add(new SingleChoiceItem(item.Id.ToString(), item.Title, false));
            }

            _pickupStationPopup = new PopupFactory(_view.Context, choices, this);
            _pickupStationPopup.Create(Base.SingleChoiceType.Protections);
        }

        public void ShowExtrasRangeChoices(ExtrasInVehicleGroup extra)
        {
            if (extra == null) return;

            var choices = new List<SingleChoiceItem>();
            
            // Adds one item per whole number from Min to Max inclusive; for example, Min 1 and Max
            // 3 give 1, 2 and 3. If either bound is null, the comparison is false and no items are
            // added. Every item carries the extra's Id, or -1 when it has none.
            for (int? i = extra.Min; i <= extra.Max; i++)
            {
                choices.Add(new SingleChoiceItem(extra.Id ?? -1, (i.Value).ToString(), false));
            }

            _pickupStationPopup = new PopupFactory(_view.Context, choices, this);
            _pickupStationPopup.Create(Base.SingleChoiceType.Extras);
        }

        /// <summary>
        /// Callback from the popup. Protections report only the item's Value, while extras also
        /// report the item's numeric Id. After any choice the popup is destroyed and the field is
        /// cleared.
        /// </summary>
        public void PickerItemSelected(SingleChoiceItem item, SingleChoiceType singleChoice)
        {
            switch (singleChoice)
            {
                case SingleChoiceType.Protections:
                    _emitter.OnNext(new ProtectionChanged(item.Value)); break;
                case SingleChoiceType.Extras:
                    _emitter.OnNext(new ExtraRangeChanged(item.Value, item.IdNumeric)); break;
            }

            _pickupStationPopup?.Destroy();
            _pickupStationPopup = null;
        }

        public void UserIsLogged()
        {
            _vehicleGroupDetailAdapter.SetIsUserLogged(true);
        }

        public void UserIsNotLogged()
        {
            _vehicleGroupDetailAdapter.SetIsUserLogged(false);
        }

        public void ShowPriceDetails(ReservationCost cost, Price vehicleGroupPrice, (string Symbol, bool SymbolAfterAmount) currency)
        {
            _priceDetails.Visibility = ViewStates.Visible;
            _priceDetails?.BindData(cost, vehicleGroupPrice, currency);
        }

        public void HidePriceDetails()
        {
            _priceDetails.Visibility = ViewStates.Gone;
        }

        public void ShowLoading()
        {
            _loading.Visibility = ViewStates.Visible;
            // Invisible rather than Gone keeps the space of the list and the licence text, so the
            // layout does not shift while loading.
            _recyclerViewVehicleGroupDetails.Visibility = ViewStates.Invisible;
            _licenseTextView.Visibility = ViewStates.Invisible;
        }

        public void HideLoading()
        {
            // The spinner is made Invisible, not Gone, so it also keeps its space.
            _loading.Visibility = ViewStates.Invisible;
            _recyclerViewVehicleGroupDetails.Visibility = ViewStates.Visible;
            _licenseTextView.Visibility = ViewStates.Visible;
        }
    }
}
