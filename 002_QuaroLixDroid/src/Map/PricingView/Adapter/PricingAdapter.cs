/*
 * Turns a PricingModel into a flat list of title/value rows and shows them in a RecyclerView,
 * mixing section header rows with title-value rows. PrepareData builds the list using strings from
 * the context given to SetContext, so SetContext has to be called before PrepareData. A row whose
 * Value is the literal "-1" counts as a header: GetItemViewType returns the header layout id for
 * it, OnCreateViewHolder inflates that id directly, and OnBindViewHolder fills the holder
 * according to its type.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;

namespace QuaroLix.Droid.Map.PricingView.Adapter
{
    public class PricingAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Rows in display order. Each PrepareData call replaces the whole list, and ItemCount and
        /// every bind read from it by position.
        /// </summary>
        List<PriceItem> _items;
        /// <summary>
        /// Used only to resolve string resources while rows are built.
        /// </summary>
        Context _context;

        public PricingAdapter() { }

        public override int ItemCount { get => _items.Count; }

        /// <summary>
        /// Dispatches on the holder's runtime type rather than the view type. Header holders get
        /// only the title, value holders get title and value, and any other holder type is left
        /// unbound.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            switch (holder)
            {
                case PriceHeaderViewHolder headerHolder:
                    headerHolder.Bind(_items[position].Title);
                    break;
                case PriceValueViewHolder valueHolder:
                    valueHolder.Bind(_items[position].Title, _items[position].Value);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns a layout resource id as the view type, so OnCreateViewHolder can inflate it
        /// without a separate mapping. The "-1" value is the header marker written by PrepareData.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (_items[position].Value.Equals("-1"))
            {
                return Resource.Layout.pricing_item_header;
            }
            else
            {
                return Resource.Layout.pricing_item_value;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType)
        {
            RecyclerView.ViewHolder viewHolder;
            // Any view type other than the header layout falls through to the value layout.
            if (viewType == Resource.Layout.pricing_item_header)
            {
                // attachToRoot is false because the RecyclerView attaches the item view itself.
                viewHolder = new PriceHeaderViewHolder(Android.Views.LayoutInflater.From(parent.Context)
                    .Inflate(viewType, parent, false));
            }
            else
            {
                viewHolder = new PriceValueViewHolder(Android.Views.LayoutInflater.From(parent.Context)
                    .Inflate(viewType, parent, false));
            }
            return viewHolder;
        }

        public void SetContext(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// currency.Item1 is the text placed beside each amount, and currency.Item2 picks its side:
        /// true puts it after the amount, false before it. For example, Gross 2.5 with ("€", true)
        /// gives "2.5€/" followed by the per-item string, and ("€", false) gives "€2.5/" followed
        /// by it.
        /// </summary>
        public void PrepareData(PricingModel model, (string, bool) currency)
        {
            // A fresh list is built on every call, so rows from an earlier model never carry over.
            _items = new List<PriceItem>();

            // Minute, hour and day prices take precedence. Discount packages are listed only when
            // all three are null, and in that case a null or empty package list adds nothing.
            if (model.MinutePrice != null || model.HourPrice != null || model.DayPrice != null)
            {
                if (model.MinutePrice != null)
                {
                    _items.Add(new PriceItem
                    {
                        Title = _context.GetString(Resource.String.pricingbottomsheetfragment_minute) + ":",
                        Value = currency.Item2 ? $"{model.MinutePrice.Gross}{currency.Item1}/{_context.GetString(Resource.String.pricingbottomsheetfragment_item)}" :
                        $"{currency.Item1}{model.MinutePrice.Gross}/{_context.GetString(Resource.String.pricingbottomsheetfragment_item)}"
                    });
                }
                if (model.HourPrice != null)
                {
                    _items.Add(new PriceItem
                    {
                        Title = _context.GetString(Resource.String.pricingbottomsheetfragment_hour) + ":",
                        Value = currency.Item2 ? $"{model.HourPrice.Gross}{currency.Item1}/{_context.GetString(Resource.String.pricingbottomsheetfragment_item)}" :
                        $"{currency.Item1}{model.HourPrice.Gross}/{_context.GetString(Resource.String.pricingbottomsheetfragment_item)}"
                    });
                }
                if (model.DayPrice != null)
                {
                    _items.Add(new PriceItem
                    {
                        Title = _context.GetString(Resource.String.pricingbottomsheetfragment_day) + ":",
                        Value = currency.Item2 ? $"{model.DayPrice.Gross}{currency.Item1}/{_context.GetString(Resource.String.pricingbottomsheetfragment_item)}" :
                        $"{currency.Item1}{model.DayPrice.Gross}/{_context.GetString(Resource.String.pricingbottomsheetfragment_item)}"
                    });
                }
            }
            else if (model.DiscountPackages != null && model.DiscountPackages.Count > 0)
            {
                // Section header row. The "-1" value makes GetItemViewType pick the header layout.
                _items.Add(new PriceItem
                {
                    Title = _context.GetString(Resource.String.pricingbottomsheetfragment_discountpackages),
                    Value = "-1",
                });
                for (int i = 0; i < model.DiscountPackages.Count; i++)
                {
                    // The first package is labelled by its end hour and shows the plain cost.
                    // Later packages are labelled by their start hour and also show their discount
                    // as a percentage.
                    if (i == 0)
                    {
                        _items.Add(new PriceItem
                        {
                            Title = $"{_context.GetString(Resource.String.pricingbottomsheetfragment_untilhour)} {model.DiscountPackages[i].EndHour} {_context.GetString(Resource.String.pricingbottomsheetfragment_hourstring)} ({model.DiscountPackages[i].StartHour}-{model.DiscountPackages[i].EndHour})",
                            Value = currency.Item2 ? $"{model.DiscountPackages[i].Cost}{currency.Item1}/{_context.GetString(Resource.String.pricingbottomsheetfragment_item)}" :
                            $"{currency.Item1}{model.DiscountPackages[i].Cost}/{_context.GetString(Resource.String.pricingbottomsheetfragment_item)}"
                        });
                    }
                    else
                    {
                        // Discount is multiplied by 100 for display, so a Discount of 0.5 is shown
                        // as 50%.
                        _items.Add(new PriceItem
                        {
                            Title = $"{_context.GetString(Resource.String.pricingbottomsheetfragment_after)} {model.DiscountPackages[i].StartHour} {_context.GetString(Resource.String.pricingbottomsheetfragment_hourstring)} ({model.DiscountPackages[i].StartHour}-{model.DiscountPackages[i].EndHour})",
                            Value = currency.Item2 ? $"({model.DiscountPackages[i].Discount * 100d}% {_context.GetString(Resource.String.pricingbottomsheetfragment_discount)}) {model.DiscountPackages[i].Cost}{currency.Item1}/{_context.GetString(Resource.String.pricingbottomsheetfragment_item)}" :
                            $"({model.DiscountPackages[i].Discount * 100d}% {_context.GetString(Resource.String.pricingbottomsheetfragment_discount)}) {currency.Item1}{model.DiscountPackages[i].Cost}/{_context.GetString(Resource.String.pricingbottomsheetfragment_item)}"
                        });
                    }

                }
            }

            // The other-costs section does not depend on the branch above. It gets its header only
            // when at least one of its four prices is non-null.
            if (model.AfterNKm != null || model.AfterNMin != null || model.CollisionDamage != null || model.ParkingCost != null)
            {
                _items.Add(new PriceItem
                {
                    Title = _context.GetString(Resource.String.pricingbottomsheetfragment_othercosts),
                    Value = "-1",
                });
                if (model.AfterNKm != null)
                {
                    // The number in the title comes from MaxTravelKm while the amount comes from
                    // AfterNKm. The same pairing holds for MaxTravelMinute and AfterNMin below.
                    _items.Add(new PriceItem
                    {
                        Title = $"{_context.GetString(Resource.String.pricingbottomsheetfragment_after)} {model.MaxTravelKm} {_context.GetString(Resource.String.pricingbottomsheetfragment_km)}:",
                        Value = currency.Item2 ? $"{model.AfterNKm.Gross}{currency.Item1}/{_context.GetString(Resource.String.pricingbottomsheetfragment_km2)}" :
                        $"{currency.Item1}{model.AfterNKm.Gross}/{_context.GetString(Resource.String.pricingbottomsheetfragment_km2)}"
                    });
                }
                if (model.AfterNMin != null)
                {
                    _items.Add(new PriceItem
                    {
                        Title = $"{_context.GetString(Resource.String.pricingbottomsheetfragment_after)} {model.MaxTravelMinute} {_context.GetString(Resource.String.pricingbottomsheetfragment_minute2)}:",
                        Value = currency.Item2 ? $"{model.AfterNMin.Gross}{currency.Item1}/{_context.GetString(Resource.String.pricingbottomsheetfragment_minute3)}" :
                        $"{currency.Item1}{model.AfterNMin.Gross}/{_context.GetString(Resource.String.pricingbottomsheetfragment_minute3)}"
                    });
                }
                // Collision and parking amounts carry only the currency text, with no per-unit
                // suffix.
                if (model.CollisionDamage != null)
                {
                    _items.Add(new PriceItem
                    {
                        Title = _context.GetString(Resource.String.pricingbottomsheetfragment_collosion) + ":",
                        Value = currency.Item2 ? $"{model.CollisionDamage.Gross}{currency.Item1}" :
                        $"{currency.Item1}{model.CollisionDamage.Gross}"
                    });
                }
                if (model.ParkingCost != null)
                {
                    _items.Add(new PriceItem
                    {
                        Title = _context.GetString(Resource.String.pricingbottomsheetfragment_parking) + ":",
                        Value = currency.Item2 ? $"{model.ParkingCost.Gross}{currency.Item1}" :
                        $"{currency.Item1}{model.ParkingCost.Gross}"
                    });
                }
            }
        }
    }

    /// <summary>
    /// One display row. Its Value also serves as the header marker when it equals "-1".
    /// </summary>
    class PriceItem
    {
        public string Title { get; set; }
        public string Value { get; set; }

        public PriceItem() { }
    }
}
