/*
 * Defines what the login screen shows: the logged-in user, loading, errors, password-reset and
 * verification results, the biometric prompts and the language reset.
 */
using Core.Presentation.Base;
using Core.Data.DTO;
using Core.Domain.Errors;
using static Core.Presentation.Login.LoginPresenter;

namespace Core.Presentation.Login
{
    public interface ILoginView : IView
    {
        /// <summary>
        /// goToRental is passed with the user here and with DismissView, so both exits can choose
        /// the rental destination.
        /// </summary>
        void UserLogged(User user, bool goToRental);

        void Loading(bool loading);

        void ShowError(Error error);

        void PasswordResetRequested();

        void DismissView(bool goToRental);

        void ShowPoweredBy(string poweredByIconUrl);

        void ShowPrivacy(string url);

        void StopForgotPasswordLoading();

        void ShowUserNotVerifiedPopup();

        void DismissSendVerification();

        void CheckIfBiometrinLoginAccessible();

        void HideBiometrics();

        void ShowBiometrics();

        void InformUserFaceIdInNextLogin();

        void InformUserEnableFaceIdFromProfile();

        void ResetLanguage();
    }
}
