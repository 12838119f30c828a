/*
 * Supplies rows for the FAQ list by binding each entry of Items to a FaqViewHolder built from
 * faq_item_layout.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using QuaroLix.Droid.Base;

namespace QuaroLix.Droid.Faq
{
    /// <summary>
    /// One expandable row per FAQ entry.
    /// </summary>
    public class FaqAdapter : ZALNODORBaseAdapter<FAQItem>
    {
        /// <summary>
        /// The cast holds because OnCreateViewHolder creates only FaqViewHolder rows.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((FaqViewHolder)holder).Bind(Items[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Passing false leaves attaching the row to the RecyclerView itself.
            return new FaqViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.faq_item_layout, parent, false));
        }
    }
}
