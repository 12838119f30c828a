/*
 * Defines the two actions the directions screen sends to its presenter: getting the vehicle and
 * cancelling the reservation.
 */
using Core.Presentation.Base;
namespace Core.Presentation.Directions
{
    public interface IDirectionsPresenter
    {
		void GetVehicleClicked();

        void CancelReservation();
    }
}
