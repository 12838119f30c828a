/*
 * Drives the enlarged equipment list view. Show states bind the equipment set and then make the
 * view visible, hide states only hide it, and the view's own events pass through as this
 * component's events.
 */
using System;
using Android.Views;
using Core.Presentation.Base;
using Core.Presentation.MapRental.States.VehicleGroupDetail;
using QuaroLix.Droid.MapRental.VehicleGroupDetail.Equipments;

namespace QuaroLix.Droid.MapRental.Components
{

    public class MoreEquipmentsComponent
    {

        private readonly EquipmentsBig _uiView;
        public IObservable<UiEvent> UiEvents { get; }

        public MoreEquipmentsComponent(View view)
        {
            _uiView = view.FindViewById<EquipmentsBig>(Resource.Id.equips_big);
            UiEvents = _uiView.UiEvents;
        }

        public void Render(UiState state)
        {
            switch (state)
            {
                case ShowMoreEquipments moreEquipments:
                    // Binding comes before Show, so the view appears with the new list and not the
                    // previous one.
                    _uiView.BindEquipemnts(moreEquipments.Equipments);
                    _uiView.Show();
                    break;
                case HideMoreEquipments equipments:
                    _uiView.Hide();
                    break;
            }
        }
    }
}
