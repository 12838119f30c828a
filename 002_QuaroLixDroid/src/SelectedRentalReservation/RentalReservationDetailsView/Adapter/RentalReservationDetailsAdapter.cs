/*
 * Feeds a RecyclerView with one scrolling reservation page: an optional map row, a vehicle group
 * header, per-day price lines, an underline, the subtotal, final and VAT lines, a total row, up to
 * two action buttons and an optional footer. Callers push data through the Set and Bind methods,
 * which only store values. ItemCount, GetItemViewType and OnBindViewHolder then derive every row
 * from the same counts and the same 1 + _mapRow offset, so all three must change together when a
 * row kind is added. Holders that raise events get the shared Subject, so header, map and button
 * events all flow into one stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using static Core.Domain.App.Constants;
using Core.Presentation.Base;
using Core.Presentation.RentalReservationDetails.UiEvents;
using QuaroLix.Droid.Main;
using QuaroLix.Droid.SelectedRentalReservation.RentalReservationDetailsView.Adapter;
using Object = Java.Lang.Object;
using QuaroLix.Droid.MapRental.VehicleGroupDetail.PriceDetails;
using QuaroLix.Droid.MapRental.VehicleGroupDetail.PriceDetails.Adapter;
using QuaroLix.Droid.MapRental.VehicleGroupDetail.Adapter;
using System.Reactive.Subjects;

namespace QuaroLix.Droid.SelectedRentalReservation.RentalReservationDetailsView.Adapter
{
    public class RentalReservationDetailsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Shared with the map, button and header holders, so every UI event from any row reaches
        /// the same subscribers of this Subject.
        /// </summary>
        private readonly Subject<UiEvent> _emitter;
        private MainActivity _mainActivity;
        private readonly FragmentManager _fragmentManager;
        private VehicleGroup _vehicleGroup;
        private LocationDTO _startLocation;
        private LocationDTO _stopLocation;
        private DateTime _startDateTime;
        private DateTime _stopDateTime;
        /// <summary>
        /// Passed through to the map holder, which picks its marker date text from it.
        /// </summary>
        private States _state;
        
        private bool _hasAssignedVeh;

        /// <summary>
        /// The header, the underline after _priceDetails and the total row always count; the map,
        /// buttons and footer are optional. Example with a map, 3 price details, 2 day costs, both
        /// buttons and a footer: 1+1+3+1+2+1+1+1+1 = 12 rows.
        /// </summary>
        public override int ItemCount => 1 + _mapRow + _priceDetails.Count + 1 + _priceDayCosts.Count + 1 + (_hasButtonOne ? 1 : 0) + (_hasButtonTwo ? 1 : 0) + (_hasFooter ? 1 : 0);

        private bool _hasButtonOne;
        private bool _hasButtonTwo;
        private string _buttonOneTitle;
        private string _buttonTwoTitle;
        private UiEvent _buttonOneEvent;
        private UiEvent _buttonTwoEvent;
        private string _footerText;
        private bool _hasFooter;
        private bool _buttonLoading;
        /// <summary>
        /// Either 0 or 1, and it shifts every later row by that much. Only SetLocations sets it,
        /// and nothing here sets it back to 0.
        /// </summary>
        private int _mapRow;
        /// <summary>
        /// Only the second button's rows read this flag, so DisableUnlock leaves the first button
        /// enabled.
        /// </summary>
        private bool _disableButtonTwo;

        private List<PriceElement> _priceDetails = new List<PriceElement>();
        private List<PriceElement> _priceDayCosts = new List<PriceElement>();
        /// <summary>
        /// A default-constructed element, so the total row shows it until BindCost receives a
        /// non-null final price.
        /// </summary>
        private PriceElement _finalPrice = new PriceElement();

        public RentalReservationDetailsAdapter(Subject<UiEvent> emitter, FragmentManager fragmentManager, MainActivity mainActivity)
        {
            _mainActivity = mainActivity;
            _fragmentManager = fragmentManager;
            _emitter = emitter;
        }

        /// <summary>
        /// viewType is the layout resource id returned by GetItemViewType, so each case inflates
        /// that same layout. Any unmatched id, in practice the VehicleGroupHeader layout, falls to
        /// the default header holder.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case Resource.Layout.vg_details_map_view:
                    // Only the map holder gets the fragment manager and activity, which it needs
                    // to host a map fragment.
                    return new RentalReservationDetailsMapHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.vg_details_map_view, parent, false), _fragmentManager, _mainActivity, _emitter);
                case Resource.Layout.PriceDetailsElement:
                    return new PriceDetailsElementHolder(LayoutInflater.From(parent.Context).Inflate(viewType, parent, false));
                case Resource.Layout.PriceDetailsFinal:
                    return new PriceDetailsFinalHolder(LayoutInflater.From(parent.Context).Inflate(viewType, parent, false));
                case Resource.Layout.PriceDetailsUnderline:
                    return new PriceDetailsUnderline(LayoutInflater.From(parent.Context).Inflate(viewType, parent, false));
                case Resource.Layout.RentalReservationDetailsButton:
                    return new RentalReservationDetailsButtonHolder(LayoutInflater.From(parent.Context).Inflate(viewType, parent, false), _emitter);
                case Resource.Layout.RentalReservationDetailsFooter:
                    return new RentalReservationDetailsFooterHolder(LayoutInflater.From(parent.Context).Inflate(viewType, parent, false));
                default:
                    return new VehicleGroupHeaderHolder(LayoutInflater.From(parent.Context).Inflate(viewType, parent, false));
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Header and map binds return quietly while their data is missing, leaving the row as
            // inflated until a later bind.
            if (holder is VehicleGroupHeaderHolder header)
            {
                if (_vehicleGroup is null)
                    return;

                header.Bind(_vehicleGroup, new EquipmentsDelegate(_emitter));
            }
            else if (holder is RentalReservationDetailsMapHolder map)
            {
                if (_startLocation is null || _stopLocation is null)
                    return;

                map.Bind(map, _startLocation, _stopLocation, _state, _startDateTime, _stopDateTime, _hasAssignedVeh);
            }
            
            // Offsets subtract 1 + _mapRow, so offset 0 is the first price line whether or not the
            // map is shown. Header and map holders pass through these checks without effect
            // because none of the type tests match them.
            if (position - (1 + _mapRow) < _priceDetails.Count)
            {
                if (holder is PriceDetailsElementHolder priceDetailsElementHolder)
                {
                    priceDetailsElementHolder.Bind(_priceDetails[position - (1 + _mapRow)]);
                    return;
                }
            }
            
            if (position - (1 + _mapRow) == _priceDetails.Count)
            {
                if (holder is PriceDetailsUnderline priceDetailsUnderline)
                {
                    priceDetailsUnderline.Bind();
                    return;
                }
            }

            // The day-cost index skips the price details and the underline. With 3 details, offset
            // 5 maps to _priceDayCosts[5 - 4] = _priceDayCosts[1].
            if (position - (1 + _mapRow) > _priceDetails.Count &&
                position - (1 + _mapRow) < _priceDetails.Count + 1 + _priceDayCosts.Count)
            {
                if (holder is PriceDetailsElementHolder priceDetailsElementHolder)
                {
                    priceDetailsElementHolder.Bind(_priceDayCosts[position - (1 + _mapRow) - (_priceDetails.Count + 1)]);
                    return;
                }
            }

            // There is only one final row, so the holder type alone identifies it.
            if (holder is PriceDetailsFinalHolder priceDetailsFinalHolder)
            {
                priceDetailsFinalHolder.Bind(_finalPrice);
                return;
            }

            // With a single button there is exactly one button row, so no position check is
            // needed.
            if (holder is RentalReservationDetailsButtonHolder buttonHolder && _hasButtonOne && !_hasButtonTwo)
            {
                buttonHolder.Bind(_buttonOneTitle, _buttonOneEvent, false, _buttonLoading);
                return;
            }

            if (holder is RentalReservationDetailsButtonHolder buttonHolder2 && !_hasButtonOne && _hasButtonTwo)
            {
                buttonHolder2.Bind(_buttonTwoTitle, _buttonTwoEvent, _disableButtonTwo, _buttonLoading);
                return;
            }

            // When both buttons exist, the first sits right after the total row, at offset
            // P+1+D+1, and never shows loading. The second takes the next row and carries both the
            // loading and disabled flags.
            if (holder is RentalReservationDetailsButtonHolder buttonHolder3 && position - (1 + _mapRow) == _priceDetails.Count + 1 + _priceDayCosts.Count + 1)
            {
                buttonHolder3.Bind(_buttonOneTitle, _buttonOneEvent, false, false);
                return;
            }

            if (holder is RentalReservationDetailsButtonHolder buttonHolder4 && position - (1 + _mapRow) > _priceDetails.Count + 1 + _priceDayCosts.Count + 1)
            {
                buttonHolder4.Bind(_buttonTwoTitle, _buttonTwoEvent, _disableButtonTwo, _buttonLoading);
                return;
            }

            if (holder is RentalReservationDetailsFooterHolder footerHolder)
            {
                footerHolder.Bind(_footerText);
            }
        }

        /// <summary>
        /// Position 0 is the map only when _mapRow is 1, and the header follows it; the price
        /// offsets below match whether the map occupies position 0.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (_mapRow == 1 && position == 0)
            {
                return Resource.Layout.vg_details_map_view;
            }

            // Without a map _mapRow is 0, so position 0 is the header. With a map the header is at
            // position 1.
            if (position == _mapRow)
            {
                return Resource.Layout.VehicleGroupHeader;
            }

            // Example with a map and 3 price details: positions 2 to 4 give offsets 0 to 2,
            // position 5 is the underline.
            if (position - (1 + _mapRow) < _priceDetails.Count)
            {
                return Resource.Layout.PriceDetailsElement;
            }

            if (position - (1 + _mapRow) == _priceDetails.Count)
            {
                return Resource.Layout.PriceDetailsUnderline;
            }

            if (position - (1 + _mapRow) > _priceDetails.Count &&
                position - (1 + _mapRow) < _priceDetails.Count + 1 + _priceDayCosts.Count)
            {
                return Resource.Layout.PriceDetailsElement;
            }

            if (position - (1 + _mapRow) == _priceDetails.Count + 1 + _priceDayCosts.Count)
            {
                return Resource.Layout.PriceDetailsFinal;
            }

            // Every row after the final one is a button, except the last row when a footer is
            // present.
            if ((_hasButtonOne || _hasButtonTwo) && (position != ItemCount - 1 || !_hasFooter))
            {
                return Resource.Layout.RentalReservationDetailsButton;
            }

            if (position == ItemCount - 1)
            {
                return Resource.Layout.RentalReservationDetailsFooter;
            }

            // Not reached for any position below ItemCount, since each such position matches one
            // of the cases above.
            return Resource.Layout.PriceDetailsUnderline;
        }

        /// <summary>
        /// This and the other setters only store values. Nothing here notifies the RecyclerView, so
        /// a change shows the next time the affected row is bound.
        /// </summary>
        public void SetDates(DateTime startDate, DateTime stopDate)
        {
            _startDateTime = startDate;
            _stopDateTime = stopDate;
        }

        public void SetState(States state)
        {
            _state = state;
        }

        public void SetLocations(LocationDTO startLocation, LocationDTO stopLocation)
        {
            _startLocation = startLocation;
            _stopLocation = stopLocation;
            _mapRow = 1;
        }

        public void SetHasAssignedVeh(bool has)
        {
            _hasAssignedVeh = has;
        }

        public void SetFooterText(string text)
        {
            _footerText = text;
            // Turns true even for a null or empty text, and no method here turns it back off.
            _hasFooter = true;
        }

        public void SetVehicleGroup(VehicleGroup vehicleGroup)
        {
            _vehicleGroup = vehicleGroup;
        }

        /// <summary>
        /// Rebuilds both price lists from scratch on each call, so no earlier line lingers, while
        /// _finalPrice is replaced only when finalPrice is non-null. cost must be non-null. The
        /// vehicle line reads _vehicleGroup.Information, so SetVehicleGroup must run first whenever
        /// vehicleGroupPrice is non-null.
        /// </summary>
        public void BindCost(CostAnalysis cost, Price vehicleGroupPrice, Price finalPrice, Duration duration, (string Symbol, bool SymbolAfterAmount) currency)
        {
            _priceDetails = new List<PriceElement>();
            
            if (vehicleGroupPrice != null)
            {
                // When currency.SymbolAfterAmount is true the symbol goes after the amount, for
                // example "12.50€/day" with the per-day string from resources; when false it goes
                // before. The same holds for every price below.
                _priceDetails.Add(
                    new PriceElement
                    {
                        Value = "1x",
                        Title = _vehicleGroup.Information.Description,
                        Cost = currency.SymbolAfterAmount ? $"{vehicleGroupPrice.Gross:0.00}{currency.Symbol}{_mainActivity.GetString(Resource.String.PerDay)}" : $"{currency.Symbol}{vehicleGroupPrice.Gross:0.00}{_mainActivity.GetString(Resource.String.PerDay)}"
                    });    
            }

            if (cost.ProtectionCost != null)
            {
                _priceDetails.Add(
                    new PriceElement
                    {
                        Value = "1x",
                        Title = cost.ProtectionCost.Title,
                        Cost = currency.SymbolAfterAmount ? $"{cost.ProtectionCost.Price.Day.Gross:0.00}{currency.Symbol}{_mainActivity.GetString(Resource.String.PerDay)}" : $"{currency.Symbol}{cost.ProtectionCost.Price.Day.Gross:0.00}{_mainActivity.GetString(Resource.String.PerDay)}"
                    });
            }

            if (cost.ExtraCosts != null && cost.ExtraCosts.Count > 0)
            {
                cost.ExtraCosts.ForEach(extra =>
                {
                    // Extras with a count of 0 add no line. A count of 2 gives the value "2x" with
                    // extra.Day as its cost.
                    if (extra.Count == 0)
                        return;

                    _priceDetails.Add(
                        new PriceElement
                        {
                            Value = $"{extra.Count}x",
                            Title = extra.Alias,
                            Cost = currency.SymbolAfterAmount ? $"{extra.Day:0.00}{currency.Symbol}{_mainActivity.GetString(Resource.String.PerDay)}" : $"{currency.Symbol}{extra.Day:0.00}{_mainActivity.GetString(Resource.String.PerDay)}"
                        });
                });
            }

            // The day-cost lines come in this order: subtotal, final cost, VAT. Each appears only
            // when its source is non-null.
            _priceDayCosts = new List<PriceElement>();

            if (cost.WithoutVatDay != null)
            {
                _priceDayCosts.Add(
                    new PriceElement
                    {
                        Value = string.Empty,
                        Title = _mainActivity.GetString(Resource.String.Subtotal),
                        Cost = currency.SymbolAfterAmount ? $"{cost.WithoutVatDay.Gross:0.00}{currency.Symbol}" : $"{currency.Symbol}{cost.WithoutVatDay.Gross:0.00}"
                    });
            }

            if (finalPrice != null)
            {
                // The title is FullPrice when duration is null. Otherwise it is FinalCostDay
                // followed by the day count in parentheses, using the singular Day string only for
                // exactly 1 day and the plural Days string for any other count, including 0.
                _priceDayCosts.Add(
                    new PriceElement
                    {
                        Value = string.Empty,
                        Title = duration == null ? _mainActivity.GetString(Resource.String.FullPrice) : duration.TimeElements.Days == 1 ? $"{_mainActivity.GetString(Resource.String.FinalCostDay)} ({duration.TimeElements.Days} {_mainActivity.GetString(Resource.String.Day)})" : $"{_mainActivity.GetString(Resource.String.FinalCostDay)} ({duration.TimeElements.Days} {_mainActivity.GetString(Resource.String.Days)})",
                        Cost = currency.SymbolAfterAmount ? $"{finalPrice.Gross:0.00}{currency.Symbol}" : $"{currency.Symbol}{finalPrice.Gross:0.00}"
                    });
            }

            if (cost.VatCost != null)
            {
                _priceDayCosts.Add(
                    new PriceElement
                    {
                        Value = string.Empty,
                        Title = _mainActivity.GetString(Resource.String.Vat),
                        Cost = currency.SymbolAfterAmount ? $"{cost.VatCost.Gross:0.00}{currency.Symbol}" : $"{currency.Symbol}{cost.VatCost.Gross:0.00}"
                    });
            }

            if (finalPrice != null)
            {
                // The total row repeats finalPrice.Gross under the TotalPrice title, upper-cased
                // in the current culture.
                _finalPrice =
                    new PriceElement
                    {
                        Value = string.Empty,
                        Title = _mainActivity.GetString(Resource.String.TotalPrice).ToUpper(),
                        Cost = currency.SymbolAfterAmount ? $"{finalPrice.Gross:0.00}{currency.Symbol}" : $"{currency.Symbol}{finalPrice.Gross:0.00}"
                    };
            }
        }

        /// <summary>
        /// Loading shows on the only button, or on the second one when both exist.
        /// </summary>
        public void ShowLockLoading()
        {
            _buttonLoading = true;
        }

        public void HideLockLoading()
        {
            _buttonLoading = false;
        }

        public void DisableUnlock()
        {
            _disableButtonTwo = true;
        }

        public void EnableUnlock()
        {
            _disableButtonTwo = false;
        }

        public void SetupButtons(string buttonOneTitle, UiEvent buttonOneEvent, string buttonTwoTitle, UiEvent buttonTwoEvent)
        {
            _buttonOneTitle = buttonOneTitle;
            _buttonTwoTitle = buttonTwoTitle;
            _buttonOneEvent = buttonOneEvent;
            _buttonTwoEvent = buttonTwoEvent;
            // A null or empty title removes that button's row. Its event is still stored but never
            // bound.
            _hasButtonOne = !string.IsNullOrEmpty(buttonOneTitle);
            _hasButtonTwo = !string.IsNullOrEmpty(buttonTwoTitle);
        }
    }
}
