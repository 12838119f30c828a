/*
 * Lays out the price breakdown as item rows, one underline row, summary rows and one final total
 * row, all as preformatted PriceElement text. BindCost rebuilds the three data sets from a
 * ReservationCost and notifies the list. BindVehicleGroupTitle only stores the title that BindCost
 * later copies into the first row, so it has to be called first. Position ranges in
 * GetItemViewType and OnBindViewHolder are derived from the two list counts and must stay in step.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;

namespace QuaroLix.Droid.MapRental.VehicleGroupDetail.PriceDetails.Adapter
{
    public class PriceDetailsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Item rows: vehicle, protection, then one row per extra.
        /// </summary>
        private List<PriceElement> _priceDetails = new List<PriceElement>();
        /// <summary>
        /// Summary rows: price per day, total for the rental days, VAT.
        /// </summary>
        private List<PriceElement> _priceDayCosts = new List<PriceElement>();
        /// <summary>
        /// Starts as an empty element, so the final row exists before BindCost runs.
        /// </summary>
        private PriceElement _finalPrice = new PriceElement();

        private string _title;

        private Context _context;

        public PriceDetailsAdapter(Context context) {
            _context = context;
        }

        /// <summary>
        /// Two fixed rows, underline and final, plus both lists; before BindCost this is 2, and
        /// with 2 extras it is 4 + 1 + 3 + 1 = 9.
        /// </summary>
        public override int ItemCount => _priceDetails.Count + 1 + _priceDayCosts.Count + 1;


        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            // Each branch checks both the position range and the holder type. With 4 item rows,
            // positions 0–3 are items, 4 the underline, 5–7 summaries and 8 the final row.
            if (position < _priceDetails.Count && holder is PriceDetailsElementHolder priceDetailsElementHolder) {
                priceDetailsElementHolder.Bind(_priceDetails[position]);
            } else if (position == _priceDetails.Count && holder is PriceDetailsUnderline priceDetailsUnderline) {
                priceDetailsUnderline.Bind();
            } else if (position > _priceDetails.Count && position < _priceDetails.Count + 1 + _priceDayCosts.Count && holder is PriceDetailsElementHolder priceDayCostHolder) {
                // Subtracting the item count plus the underline maps position 5 to summary index 0
                // in the example above.
                priceDayCostHolder.Bind(_priceDayCosts[position - (_priceDetails.Count + 1)]);
            } else if (holder is PriceDetailsFinalHolder priceDetailsFinalHolder) {
                priceDetailsFinalHolder.Bind(_finalPrice);
            }
        }

        public override int GetItemViewType(int position) {
            if (position < _priceDetails.Count) {
                return Resource.Layout.item_price_details;
            } else if (position == _priceDetails.Count) {
                return Resource.Layout.item_price_details_line;
            } else if (position > _priceDetails.Count && position < _priceDetails.Count + 1 + _priceDayCosts.Count) {
                return Resource.Layout.item_price_details;
            }

            // Every position after the summary rows is the final row.
            return Resource.Layout.item_price_details_final;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) {
            switch (viewType) {
                case Resource.Layout.item_price_details:
                    return new PriceDetailsElementHolder(LayoutInflater.From(parent.Context).Inflate(viewType, parent, false));
                case Resource.Layout.item_price_details_final:
                    return new PriceDetailsFinalHolder(LayoutInflater.From(parent.Context).Inflate(viewType, parent, false));
            }

            // Any other view type, which here means item_price_details_line, gets the underline
            // holder.
            return new PriceDetailsUnderline(LayoutInflater.From(parent.Context).Inflate(viewType, parent, false));
        }

        public void BindVehicleGroupTitle(string title)
        {
            // No notify; the title is read only when BindCost builds the rows.
            _title = title;
        }

        public void BindCost(ReservationCost cost, Price vehicleGroupPrice, (string, bool) currency)
        {
            _priceDetails = new List<PriceElement>
            {
                new PriceElement
                {
                    // Amounts use the "0.00" format; currency.Item2 true puts the symbol after the
                    // amount and false puts it before.
                    Value = "1x",
                    Title = _title,
                    Cost = currency.Item2 ? $"{vehicleGroupPrice.Gross:0.00}{currency.Item1}{_context.GetString(Resource.String.fragment_detail_per_day)}" : $"{currency.Item1}{vehicleGroupPrice.Gross:0.00}{_context.GetString(Resource.String.fragment_detail_per_day)}"
                },
                new PriceElement
                {
                    Value = "1x",
                    Title = cost.ProtectionWithPrice.Title,
                    Cost = currency.Item2 ? $"{cost.ProtectionWithPrice.Price.Day.Gross:0.00}{currency.Item1}{_context.GetString(Resource.String.fragment_detail_per_day)}" : $"{currency.Item1}{cost.ProtectionWithPrice.Price.Day.Gross:0.00}{_context.GetString(Resource.String.fragment_detail_per_day)}"
                }
            };

            // Each extra adds a row prefixed with its count, e.g. 2 gives "2x", priced per day.
            cost.Extras.Data.ForEach(extra => {
                _priceDetails.Add(new PriceElement {
                    Value = $"{extra.Count}x",
                    Title = extra.Alias,
                    Cost = currency.Item2 ? $"{extra.Day.Gross:0.00}{currency.Item1}{_context.GetString(Resource.String.fragment_detail_per_day)}" : $"{currency.Item1}{extra.Day.Gross:0.00}{_context.GetString(Resource.String.fragment_detail_per_day)}"
                });
            });


            _priceDayCosts = new List<PriceElement>
            {
                new PriceElement
                {
                    // An empty Value leaves summary rows without a quantity prefix.
                    Value = string.Empty,
                    Title = _context.GetString(Resource.String.price_per_day),
                    Cost = currency.Item2 ? $"{cost.PerDay.Gross:0.00}{currency.Item1}" : $"{currency.Item1}{cost.PerDay.Gross:0.00}"
                },
                new PriceElement
                {
                    Value = string.Empty,
                    Title = $"{_context.GetString(Resource.String.price_total)} ({cost.Details.Days} {(cost.Details.Days == 1 ? _context.GetString(Resource.String.price_day) : _context.GetString(Resource.String.price_days))})",
                    Cost = currency.Item2 ? $"{cost.Total.Gross:0.00}{currency.Item1}" : $"{currency.Item1}{cost.Total.Gross:0.00}"
                },
                new PriceElement
                {
                    Value = string.Empty,
                    Title = _context.GetString(Resource.String.price_vat),
                    Cost = currency.Item2 ? $"{cost.Total.VatCost:0.00}{currency.Item1}" : $"{currency.Item1}{cost.Total.VatCost:0.00}"
                }
            };

            // Repeats the total gross under an upper-cased heading for the final row.
            _finalPrice = new PriceElement
            {
                Value = string.Empty,
                Title = _context.GetString(Resource.String.double_booking_price_total).ToUpper(),
                Cost = currency.Item2 ? $"{cost.Total.Gross:0.00}{currency.Item1}" : $"{currency.Item1}{cost.Total.Gross:0.00}"
            };
            // Notifies the whole list because both the row count and every row's text can change.
            NotifyDataSetChanged();
        }
    }
}
