/*
 * Declares vehicle details callbacks: reserve or login buttons, one vehicle or an immutable list
 * with currency, login view, reservation popup and loading.
 */
using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.VehicleDetails
{
    public interface IVehicleDetailsView : IView
    {
        void ShowReserveButton();
        void ShowLoginToReserveButton();
        void ShowVehicleDetails(Vehicle vehicle);
        void ShowVehicles(ImmutableList<Vehicle> vehicles, (string, bool) currency);
        void ShowLoginView();
        void ShowReservationDetailsPopup();
        void ShowLoadingOnReservationRequest(bool loading);
        /// <summary>
        /// Arrow visibility is set per side with a bool.
        /// </summary>
        void ShowLeftArrow(bool show);
        void ShowRightArrow(bool show);
    }
}
