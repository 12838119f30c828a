/*
 * Shows a list of single-choice items in a RecyclerView that can be narrowed by a filter and
 * restored later. The adapter keeps two copies of the items it is given: an untouched full list
 * and the list currently on screen. Update swaps in a filtered subset and Reset brings the full
 * list back; each then redraws everything. Every row's holder reports a tap to the shared
 * listener, passing the item it currently shows and the picker type the adapter was built with.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Domain.Search;
using Core.Extensions;
using QuaroLix.Droid.Main;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

#endregion

namespace QuaroLix.Droid.Base
{
    public class PickerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Receives every row tap; each view holder gets this same instance when it is created.
        /// </summary>
        private readonly IPickerItemListener _listener;
        /// <summary>
        /// Rows currently displayed; ItemCount and OnBindViewHolder index into this list, so it
        /// must change only through Update or Reset, which notify the view.
        /// </summary>
        private readonly List<SingleChoiceItem> _items;

        /// <summary>
        /// Copy of the items passed to the constructor; filtering elsewhere always searches this
        /// list, so a new query is matched against all items and not just the last result.
        /// </summary>
        public List<SingleChoiceItem> UnfilteredList { get; private set; }
        
        public PickerAdapter(List<SingleChoiceItem> items, IPickerItemListener listener, SingleChoiceType singleChoice)
        {
            _listener = listener;
            // Copied into a new list, so later changes to the caller's list or to _items leave it
            // as it was.
            UnfilteredList = new List<SingleChoiceItem>(); 
            UnfilteredList.AddRange(items);
            
            _items = new List<SingleChoiceItem>();
            _items.AddRange(items);
            
            SingleChoiceType = singleChoice;
        }

        public override int ItemCount => _items.Count;

        public SingleChoiceType SingleChoiceType { get; }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) =>
            new PickerViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.picker_list_item, parent, false), _listener, SingleChoiceType);

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is PickerViewHolder viewHolder)
            {
                // position is valid only for _items, the visible list, not for UnfilteredList.
                viewHolder.Bind(_items[position]);
            }
        }

        internal void Update(ImmutableList<SingleChoiceItem> filteredItems)
        {
            _items.Clear();
            _items.AddRange(filteredItems);
            // The item count can change arbitrarily, so the whole list is redrawn.
            NotifyDataSetChanged();
        }

        internal void Reset()
        {
            _items.Clear();
            _items.AddRange(UnfilteredList); 
            NotifyDataSetChanged();
        }
    }

    internal class PickerViewHolder : RecyclerView.ViewHolder
    {
        private SingleChoiceItem _item;

        public PickerViewHolder(View itemView, IPickerItemListener listener, SingleChoiceType singleChoiceType) : base(itemView)
        {
            Item = itemView.FindViewById<TextView>(Resource.Id.textViewPickerListItemValue);

            // Holders are recycled, so the handler reads _item when the tap happens rather than
            // capturing an item now; this way it reports whatever Bind set last.
            Observable.FromEventPattern(h => itemView.Click += h, h => itemView.Click -= h)
                .Do(_ => listener.PickerItemSelected(_item, singleChoiceType)).Subscribe();
        }

        public TextView Item { get; }

        internal void Bind(SingleChoiceItem item)
        {
            // Stored so that the click handler from the constructor forwards this row's item.
            _item = item;
            
            Item.Text = item.Value;
        }
    }
}
