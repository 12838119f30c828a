/*
 * Shows a list of SelectableItem cards in which tapping a card changes the selection and publishes
 * it. Each view holder passes its bound item to the adapter, which acts as the click listener. The
 * adapter runs the item list through SelectItem with the tapped id, stores the result through the
 * base UpdateItems, and pushes the number of selected items and the tapped item into two subjects.
 * Bind styles every card by its IsSelected flag, so a redraw shows the new selection.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.CardView.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Core.Domain.Search;
using Core.Extensions;
using QuaroLix.Droid.Main;
using Java.Lang;
using Enum = Java.Lang.Enum;

namespace QuaroLix.Droid.Base
{
    public class SelectableItemAdapter : ZALNODORBaseAdapter<SelectableItem>, ISelectSingleChoiceItemListener
    {
        /// <summary>
        /// Emits only after SelectSingleChoiceItem runs; a new subscriber gets no current value, so
        /// use GetSelectedCount for that.
        /// </summary>
        public IObservable<int> SelectedCount => _selectedCount.AsObservable();

        /// <summary>
        /// Emits the tapped item itself, not the item taken from the list that SelectItem returns.
        /// </summary>
        public IObservable<SelectableItem> SelectedItem => _selectedItem.AsObservable(); 
        
        private System.Reactive.Subjects.Subject<int> _selectedCount = new ();
        private System.Reactive.Subjects.Subject<SelectableItem> _selectedItem = new ();
        
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is SelectableItemViewHolder viewHolder)
            {
                viewHolder.Bind(Items[position]);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The adapter passes itself as the listener, so card taps come back into
            // SelectSingleChoiceItem.
            return new SelectableItemViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.selectable_item, parent, false), this);
        }

        public void SelectSingleChoiceItem(SelectableItem item)
        {
            // SelectItem builds the new list from the tapped id; UpdateItems then replaces Items
            // and redraws every row.
            var items = Items.SelectItem(item.Id);
            
            UpdateItems(items);
            
            // The count comes from the new list, so it reflects the selection after this tap.
            _selectedCount.OnNext(items.Where(it => it.IsSelected).ToList().Count);
            _selectedItem.OnNext(item);
        }

        public int GetSelectedCount()
        {
            return Items.Where(it => it.IsSelected).ToList().Count;
        }

        public string GetFirstSelectedItemValue()
        {
            // Returns null when nothing is selected.
            return Items.FirstOrDefault(it => it.IsSelected)?.Value;
        }
    }

    public class SelectableItemViewHolder : RecyclerView.ViewHolder
    {
        private SelectableItem _singleChoiceItem;
        public ImageView BgImage { get; }
        public TextView Value { get; }
        public CardView Card { get; }

        public SelectableItemViewHolder(View itemView, ISelectSingleChoiceItemListener listener) : base(itemView)
        {
            BgImage = itemView.FindViewById<ImageView>(Resource.Id.imageViewBg);
            Value = itemView.FindViewById<TextView>(Resource.Id.textViewListItemValue);
            Card = itemView.FindViewById<CardView>(Resource.Id.cardView);

            // Reads _singleChoiceItem at tap time, so a recycled holder reports the item it
            // currently shows.
            Observable.FromEventPattern(h => itemView.Click += h, h => itemView.Click -= h)
                .Do(_ => listener.SelectSingleChoiceItem(_singleChoiceItem)).Subscribe();
        }

        internal void Bind(SelectableItem selectableItem)
        {
            _singleChoiceItem = selectableItem;
            
            Value.Text = _singleChoiceItem.Value;
            // Selected card: green background. Unselected card: transparent background.
            Card.SetCardBackgroundColor(selectableItem.IsSelected ? ContextCompat.GetColor(Card.Context.ApplicationContext, Resource.Color.zalnodorGreen) : ContextCompat.GetColor(Card.Context.ApplicationContext, Resource.Color.zalnodorTransparent));
            // The background image shows only on unselected cards.
            BgImage.Visibility = selectableItem.IsSelected ? ViewStates.Gone : ViewStates.Visible;
            
            // Selected text is dark blue and unselected text is light gray, so all three visual
            // cues follow IsSelected together.
            Value.SetTextColor(selectableItem.IsSelected ? Color.ParseColor(Value.Context.GetString(Resource.Color.zalnodorDarkBlue)) : Color.ParseColor(Value.Context.GetString(Resource.Color.zalnodorLightGray)));
        }
    }
}
