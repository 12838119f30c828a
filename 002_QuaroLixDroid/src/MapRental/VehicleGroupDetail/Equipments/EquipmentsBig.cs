/*
 * Presents the full equipment list as a panel with a close button. The layout is inflated into the
 * view itself. OnFinishInflate wires a vertical list to a BigEquipmentsAdapter and exposes close
 * taps as HideMoreEquipmentsClicked events on UiEvents. BindEquipemnts replaces the list contents,
 * and Show and Hide toggle the whole panel.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using Core.Presentation.Base;
using Core.Presentation.MapRental.UiEvents.VehicleGroupDetail;
using QuaroLix.Droid.MapRental.VehicleGroupDetail.Equipments.Adapter;

namespace QuaroLix.Droid.MapRental.VehicleGroupDetail.Equipments
{
    public class EquipmentsBig : ConstraintLayout
    {
        View _view;
        ImageButton _close;
        RecyclerView _bigEquipments;
        BigEquipmentsAdapter _equipmentsAdapter;
        /// <summary>
        /// Assigned in OnFinishInflate and null before it; it carries only close-button events.
        /// </summary>
        public IObservable<UiEvent> UiEvents;

        public EquipmentsBig(Context context) : base(context) { Initialize(context); }

        public EquipmentsBig(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(context); }

        public EquipmentsBig(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(context); }

        /// <summary>
        /// Skips Initialize, so no layout is inflated through this constructor.
        /// </summary>
        protected EquipmentsBig(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        void Initialize(Context context)
        {
            _view = LayoutInflater.From(context).Inflate(Resource.Layout.vehicleGroupDetailEquipement, this);
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            _close = _view.FindViewById<ImageButton>(Resource.Id.closeButton);
            _bigEquipments = _view.FindViewById<RecyclerView>(Resource.Id.bigEquipments);

            _equipmentsAdapter = new BigEquipmentsAdapter();

            _bigEquipments.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));
            _bigEquipments.SetAdapter(_equipmentsAdapter);

            UiEvents = Observable
                .FromEventPattern(handler => _close.Click += handler, handler => _close.Click -= handler)
                .Select(_ => new HideMoreEquipmentsClicked());
        }

        public void BindEquipemnts(List<Equipment> equipments)
        {
            // The adapter gets an immutable copy, so later changes to the passed list do not reach
            // it.
            _equipmentsAdapter.UpdateItems(System.Collections.Immutable.ImmutableList.ToImmutableList(equipments));
        }

        public void Show()
        {
            // _view is the root returned by inflating into this view, so this shows or hides the
            // panel itself; Gone in Hide also removes it from layout.
            _view.Visibility = ViewStates.Visible;
        }

        public void Hide()
        {
            _view.Visibility = ViewStates.Gone;
        }
    }
}
