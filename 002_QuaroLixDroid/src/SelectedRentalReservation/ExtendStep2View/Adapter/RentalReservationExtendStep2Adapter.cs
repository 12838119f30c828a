/*
 * Feeds a RecyclerView with the price breakdown for a reservation extension. The rows are the
 * per-item price lines, one underline, the summary lines (per-day price, range total, VAT) and one
 * final total row. GetItemViewType, OnBindViewHolder and ItemCount all derive positions from the
 * sizes of the two lists. BindVehicleGroup and BindData must be called before BindCost, which
 * reads the stored vehicle group, price and currency to build the formatted strings for the rows.
 * Layout resource IDs serve as view types, so OnCreateViewHolder inflates the view type directly.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using QuaroLix.Droid.MapRental.VehicleGroupDetail.PriceDetails;
using QuaroLix.Droid.MapRental.VehicleGroupDetail.PriceDetails.Adapter;
using PriceDetails = QuaroLix.Droid.MapRental.VehicleGroupDetail.PriceDetails;
using VehicleGroupDetail = QuaroLix.Droid.MapRental.VehicleGroupDetail;

namespace QuaroLix.Droid.SelectedRentalReservation.ExtendStep2View.Adapter
{
    public class RentalReservationExtendStep2Adapter : RecyclerView.Adapter
    {
        Context _context;

        private VehicleGroup _vehicleGroup;

        private Price _vehicleGroupPrice;

        private Duration _duration;

        /// <summary>
        /// Holds the currency symbol and whether it goes after the amount: ("€", true) formats 25
        /// as 25.00€, and ("€", false) formats it as €25.00.
        /// </summary>
        private (string currency, bool showAfter) _currency;

        /// <summary>
        /// Counts the price lines, one underline, the summary lines and one final row: with 3 price
        /// lines and 2 summary lines the count is 3 + 1 + 2 + 1 = 7.
        /// </summary>
        public override int ItemCount => _priceDetails.Count + 1 + _priceDayCosts.Count + 1;

        List<PriceDetails.PriceElement> _priceDetails = new List<VehicleGroupDetail.PriceDetails.PriceElement>();

        List<PriceDetails.PriceElement> _priceDayCosts = new List<VehicleGroupDetail.PriceDetails.PriceElement>();

        /// <summary>
        /// Starts as an empty element so the final row can be bound before BindCost runs.
        /// </summary>
        PriceDetails.PriceElement _finalPrice = new VehicleGroupDetail.PriceDetails.PriceElement();

        public RentalReservationExtendStep2Adapter(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// Positions follow the same bands as GetItemViewType. If the holder type does not match
        /// its band, control falls through to the later checks, and the final row is bound only
        /// when the holder is a PriceDetailsFinalHolder.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (position < _priceDetails.Count)
            {
                if (holder is PriceDetailsElementHolder priceElementHolder)
                {
                    priceElementHolder.Bind(_priceDetails[position]);
                    return;
                }
            }

            if (position == _priceDetails.Count)
            {
                if (holder is PriceDetailsUnderline priceDetailsUnderline)
                {
                    priceDetailsUnderline.Bind();
                    return;
                }
            }

            if (position > _priceDetails.Count && position < (_priceDetails.Count + 1 + _priceDayCosts.Count))
            {
                if (holder is PriceDetailsElementHolder priceElementHolder)
                {
                    // Shifts past the price lines and the underline: with 3 price lines, position
                    // 4 reads _priceDayCosts[0].
                    priceElementHolder.Bind(_priceDayCosts[position - (_priceDetails.Count + 1)]);
                    return;
                }
            }

            if (holder is PriceDetailsFinalHolder priceFinalHolder)
            {
                priceFinalHolder.Bind(_finalPrice);
            }
        }

        /// <summary>
        /// With 3 price lines and 2 summary lines, positions 0 to 2 are elements, 3 is the
        /// underline, 4 and 5 are elements again and 6 is the final row.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (position < _priceDetails.Count)
            {
                return Resource.Layout.price_details_element;
            }

            if (position == _priceDetails.Count)
            {
                return Resource.Layout.price_details_underline;
            }

            if (position > _priceDetails.Count && position < (_priceDetails.Count + 1 + _priceDayCosts.Count))
            {
                return Resource.Layout.price_details_element;
            }

            return Resource.Layout.price_details_final;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType)
        {
            RecyclerView.ViewHolder holder;

            switch (viewType)
            {
                case Resource.Layout.price_details_element:
                    holder = new PriceDetailsElementHolder(Android.Views.LayoutInflater.From(parent.Context).Inflate(viewType, parent, false));
                    break;

                case Resource.Layout.price_details_final:
                    holder = new PriceDetailsFinalHolder(Android.Views.LayoutInflater.From(parent.Context).Inflate(viewType, parent, false));
                    break;

                // Any other view type, which here means the underline layout, gets a
                // PriceDetailsUnderline holder.
                default:
                    holder = new PriceDetailsUnderline(Android.Views.LayoutInflater.From(parent.Context).Inflate(viewType, parent, false));
                    break;
            }

            return holder;
        }

        public void BindVehicleGroup(VehicleGroup vehicleGroup)
        {
            _vehicleGroup = vehicleGroup;
        }

        /// <summary>
        /// Only stores the values; none of the rows change until BindCost rebuilds them.
        /// </summary>
        public void BindData(Price vehicleGroupPrice, Duration duration, (string, bool) currency)
        {
            _vehicleGroupPrice = vehicleGroupPrice;
            _duration = duration;
            _currency = currency;
        }

        /// <summary>
        /// Replaces both row lists and the final row from the given cost. It raises no adapter
        /// change notification itself.
        /// </summary>
        public void BindCost(ReservationCost cost)
        {
            _priceDetails = new List<PriceDetails.PriceElement>();

            // The first price line is always the vehicle group's daily gross price with two
            // decimals and the per-day suffix, so 40 becomes 40.00€ plus the suffix when the
            // symbol goes after.
            _priceDetails.Add(new PriceDetails.PriceElement
            {
                Value = "1x",
                Title = _vehicleGroup.Information.Description,
                Cost = _currency.showAfter ? $"{_vehicleGroupPrice.Gross:0.00}{_currency.currency}{_context.GetString(Resource.String.rd_reservation_extend_card_every_day)}" : $"{_currency.currency}{_vehicleGroupPrice.Gross:0.00}{_context.GetString(Resource.String.rd_reservation_extend_card_every_day)}"
            });

            // Protection and extras lines are added only when present, and each is shown as a
            // daily gross price.
            if (cost.ProtectionWithPrice != null)
            {
                _priceDetails.Add(new PriceDetails.PriceElement
                {
                    Value = "1x",
                    Title = cost.ProtectionWithPrice.Title,
                    Cost = _currency.showAfter ? $"{cost.ProtectionWithPrice.Price.Day.Gross:0.00}{_currency.currency}{_context.GetString(Resource.String.rd_reservation_extend_card_every_day)}" : $"{_currency.currency}{cost.ProtectionWithPrice.Price.Day.Gross:0.00}{_context.GetString(Resource.String.rd_reservation_extend_card_every_day)}"
                });
            }

            if (cost.Extras != null)
            {
                // Each extra gets its own line with its count as the quantity, so an extra with
                // Count 2 shows as 2x.
                if (cost.Extras.Data.Count > 0)
                {
                    cost.Extras.Data.ForEach(extra =>
                    {
                        _priceDetails.Add(new PriceDetails.PriceElement
                        {
                            Value = $"{extra.Count}x",
                            Title = extra.Alias,
                            Cost = _currency.showAfter ? $"{extra.Day.Gross:0.00}{_currency.currency}{_context.GetString(Resource.String.rd_reservation_extend_card_every_day)}" : $"{_currency.currency}{extra.Day.Gross:0.00}{_context.GetString(Resource.String.rd_reservation_extend_card_every_day)}"
                        });
                    });
                }

            }

            // Summary rows come after the underline. Each of the three is added only when its
            // source is non-null, so this list holds zero to three rows.
            _priceDayCosts = new List<VehicleGroupDetail.PriceDetails.PriceElement>();
            
            if (cost.PerDay != null)
            {
                _priceDayCosts.Add(new PriceDetails.PriceElement
                {
                    Value = string.Empty,
                    Title = _context.GetString(Resource.String.rd_reservation_extend_total_per_day_price),
                    Cost = _currency.showAfter ? $"{cost.PerDay.Gross:0.00}{_currency.currency}" : $"{_currency.currency}{cost.PerDay.Gross:0.00}"
                });
            }

            // The title appends the day count, with the singular word when Days is 1 and the
            // plural otherwise, for example 3 days; the amount shown is the total gross.
            if (cost.Details != null)
            {
                _priceDayCosts.Add(new PriceDetails.PriceElement
                {
                    Value = string.Empty,
                    Title = $"{_context.GetString(Resource.String.rd_reservation_extend_total_range_price)} ({cost.Details.Days} {(cost.Details.Days == 1 ? _context.GetString(Resource.String.rd_reservation_extend_total_day) : _context.GetString(Resource.String.rd_reservation_extend_total_days))})",
                    Cost = _currency.showAfter ? $"{cost.Total.Gross:0.00}{_currency.currency}" : $"{_currency.currency}{cost.Total.Gross:0.00}"
                });
            }

            // This row shows the VAT part of the total rather than the gross amount.
            if (cost.Total != null)
            {
                _priceDayCosts.Add(new PriceDetails.PriceElement
                {
                    Value = string.Empty,
                    Title = _context.GetString(Resource.String.vw_vehicle_group_detail_step_3_price_details_vat_key),
                    Cost = _currency.showAfter ? $"{cost.Total.VatCost:0.00}{_currency.currency}" : $"{_currency.currency}{cost.Total.VatCost:0.00}"
                });
            }

            // This is built outside the null checks above, so the amount is left empty when cost.Total is null.
            _finalPrice = new PriceDetails.PriceElement
            {
                Value = string.Empty,
                Title = _context.GetString(Resource.String.rd_reservation_extend_cost_card_sumary).ToUpper(),
                Cost = _currency.showAfter ? $"{cost.Total?.Gross:0.00}{_currency.currency}" : $"{_currency.currency}{cost.Total?.Gross:0.00}"
            };
        }
    }
}
