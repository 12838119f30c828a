/*
 * Base RecyclerView adapter that keeps its rows in an immutable list, empty at first, so ItemCount
 * is 0 before any data arrives. UpdateItems ignores null and keeps the old list; any other list
 * replaces it whole and redraws every row.
 */
#region

using System.Collections.Immutable;
using AndroidX.RecyclerView.Widget;

#endregion

namespace QuaroLix.Droid.Base
{
    public abstract class ZALNODORBaseAdapter<T> : RecyclerView.Adapter
    {
        public ZALNODORBaseAdapter()
        {
             Items = ImmutableList<T>.Empty;
        }
        public ImmutableList<T> Items { get; private set; }
        public override int ItemCount => Items.Count;

        public void UpdateItems(ImmutableList<T> items)
        {
            if (items is null)
            {
                return;
            }

            Items = items;
            NotifyDataSetChanged();
        }
    }
}
