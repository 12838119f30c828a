/*
 * Watches the scroll state of the horizontal vehicle list. While the list moves, it blocks the
 * adapter's clicks. Once the list comes to rest, it re-enables clicks and publishes the vehicle
 * now fully in view through the subject it shares with VehicleComponent.
 */
using System;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using System.Reactive.Subjects;
using JavaObject = Java.Lang.Object;

namespace QuaroLix.Droid.Map.VehicleView
{
    public class ScrollListener : RecyclerView.OnScrollListener
    {
        readonly Subject<Vehicle>     _scrollSettled;
        readonly VehicleDetailsAdapter _adapter;
        
        public ScrollListener(Subject<Vehicle> scrollSettledAt,
                              VehicleDetailsAdapter adapter)
        {
            _scrollSettled = scrollSettledAt;
            _adapter = adapter;
        }

        public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
        {
            base.OnScrollStateChanged(recyclerView, newState);
            
            // Dragging and settling both count as moving, so a reserve tap made mid-swipe is
            // dropped by the filter in VehicleComponent that reads DisableClicking.
            if (newState != RecyclerView.ScrollStateIdle) _adapter.DisableClicking = true;
            if (newState == RecyclerView.ScrollStateIdle)
            {
                _adapter.DisableClicking = false;

                // This returns -1 when no item is fully on screen, and the bounds check below
                // discards that case.
                var position = (recyclerView.GetLayoutManager() as LinearLayoutManager)
                                                                             .FindFirstCompletelyVisibleItemPosition();
                // When we are scrolling and new vehicles are emitted
                if (position < 0 || position >= _adapter.ItemCount) return;
                _scrollSettled.OnNext(_adapter.Items[position]);
            }
        }
    }
}
