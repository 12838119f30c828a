/*
 * Declares PIN verification callbacks: separate loading flags for verify and reset, errors, an
 * info URL, reset confirmation and vehicle unlock navigation.
 */
using Core.Domain.Errors;
using Core.Presentation.Base;

namespace Core.Presentation.Verification
{
    public interface IVerificationView : IView
    {
        void ShowLoading(bool loading);
        void NavigateToUnlockVehicleView(bool navigateToDamages);
        void ShowError(Error error);
        void ShowInfo(string infoURL);
        void ShowResetPinLoading(bool loading);
        void ShowPinReset();
    }
}
