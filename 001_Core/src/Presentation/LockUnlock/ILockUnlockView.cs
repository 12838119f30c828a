/*
 * Defines what the lock/unlock screen shows: loading states, lock state, telemetry with fuel type,
 * timer, payment frames and navigation to live price, rating or map.
 */
using System.Collections.Immutable;
using Core.Presentation.Base;
using Core.Data.DTO;
using Core.Data.DTO.Cards;
using Core.Domain.Errors;
namespace Core.Presentation.LockUnlock
{
    public interface ILockUnlockView : IView
    {
        /// <summary>
        /// isLocking defaults to false, so the same call covers both the lock and unlock progress.
        /// </summary>
        void ShowLoading(bool loading, bool isLocking = false);

		void ShowReservationLoading(bool loading);

        void ShowError(Error error);

        /// <summary>
        /// A nullable bool gives a third value beside locked and unlocked.
        /// </summary>
        void ShowLockedVehicle(bool? isLocked);

        void ShowLivePrice();

        void ShowTelemetry(Telemetry telemetry, string fuelType);

        void ShowPhoneForCall(string phone);

        void ShowUnlockedVehicle();

        void ShowRating();

        void ShowMap();

		void ShowStopTime(string timer);

        void ShowInfo(string infoURL);

        void StartCardlinkCancelation();

        void ShowVivaFrame(VivaChargeToken vivaChargeToken);

        void HidePaymentFrame();

        void SetRental(bool hasRental);

        void SetSharing(bool hasSharing);
    }
}
