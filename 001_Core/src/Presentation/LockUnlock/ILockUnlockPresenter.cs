/*
 * Defines the lock/unlock screen's actions: locking, unlocking, ignoring the lock, getting the
 * phone number and cancelling the reservation.
 */
using Core.Presentation.Base;
namespace Core.Presentation.LockUnlock
{
    public interface ILockUnlockPresenter
    {
        void LockVehicle();

        void UnlockVehicle();

        void IgnoreLocking();

        void GetTelephoneNumber();

		void CancelReservation();
    }
}
