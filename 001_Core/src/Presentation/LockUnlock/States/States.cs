/*
 * Three UI states for the lock/unlock screen: hide, lock carrying a rental-reservation flag, and
 * unlock with no data.
 */
using Core.Presentation.Base;

namespace Core.Presentation.LockUnlock.States
{
    public sealed class HideLockUnlock : UiState
    {

    }

    public sealed class ShowLock : UiState
    {
        public bool IsRentalReservation { get; }

        public ShowLock(bool isRentalReservation)
        {
            IsRentalReservation = isRentalReservation;
        }
    }

    public sealed class ShowUnlock : UiState
    {

    }
}
