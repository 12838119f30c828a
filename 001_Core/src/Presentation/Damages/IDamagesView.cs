/*
 * Defines what the damages screen shows: two steps, photo thumbnails by id, send progress, errors,
 * and navigation back to the lock screen or the rental reservation.
 */
using Core.Presentation.Base;
using Core.Domain.Errors;
namespace Core.Presentation.Damages
{
    public interface IDamagesView : IView
    {
        void ShowPhoneForCall(string telephone);

        void ShowStep1();

        /// <summary>
        /// fromInteractor defaults to true, so a caller must pass false explicitly to mark another
        /// source.
        /// </summary>
        void ShowStep2(bool fromInteractor = true);

        void ShowImgThumbnail(string img, int id);

        void ShowDamagesSentLoading(bool loading);

        void ShowError(Error error);

        void ShowLockScreen();

        void ShowInfo(string infoURL);

        void ShowTripState(bool beforeTrip);

        void ShowDamagedParts(bool showDamagedParts);

        void NavigateBackToLock();

        void NavigateBackToSelectedRentalReservation();
    }
}
