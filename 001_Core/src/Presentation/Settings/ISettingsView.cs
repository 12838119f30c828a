/*
 * Declares the settings view callbacks: paired enable and disable displays for face ID and
 * notifications, password prompt, save and delete steps, language display and separate loading
 * flags.
 */
using Core.Data.DTO;
using Core.Domain.Errors;
using Core.Presentation.Base;

namespace Core.Presentation.Settings
{
    public interface ISettingsView : IView
    {
        void ShowEnabledFaceId();
        void ShowDisabledFaceId();
        void ShowEnabledNotifications();
        void ShowDisabledNotifications();
        void DeletePassword();
        void PromptUserForPassword();
        void PasswordAdded();
        void DeletePasswordCompeted();
        void ShowPasswordVerifyingLoading(bool loading);
        void SavePassword(string password);
        void ShowError(Error error);
        void ShowUserLanguage(Language language);
        void ShowChangeLanguageLoading(bool loading);
        void ShowSettings();
        /// <summary>
        /// Each of these three takes one bool flag for its settings section.
        /// </summary>
        void LanguageSettings(bool has);
        void PushSettings(bool has);
        void BiometricSettings(bool has);
    }
}
