/*
 * Declares the contract for per-user values kept on the device: the auth token and password,
 * email, avatar, Face ID flags, verification state, locale and timezone data, PayPass flag,
 * language and notification settings. Most save and delete calls return a bool. HasToken exposes
 * the login state as an observable stream of LoginState.
 */
using Core.Data.DTO;
using System;
using static Core.Presentation.Login.LoginPresenter;
using Core.Data.DTO.Accounts;
using System.Collections.Immutable;

namespace Core.Domain.Auth
{
    /// <summary>
    /// A separate enum from LoginPresenter.LoginState, which is the type HasToken emits.
    /// </summary>
    public enum LoginStates
    {
         Logged,
         AutoLogged,
         NotLogged,
    }
    /// <summary>
    /// Possible answers to the Face ID setup prompt.
    /// </summary>
    public enum UserPromptForFaceId {
        SetupNow, SetupLater, AlreadySetup
    }
    public interface IAccountManager
    {
        IObservable<LoginState> HasToken {
            get;
        }

        string GetToken();

        string GetTokenOnly();

        /// <summary>
        /// The token is saved together with a password in one call.
        /// </summary>
        bool SaveToken(string token, string password);

        bool RemoveToken();

        string GetCustomerType();

        bool SaveCustomerType(string type);

        string GetAvatar();

        bool SaveAvatar(string avatar);

        string GetEmail();

        bool SaveEmail(string email);


        string GetEmailFromDeviceUser();

        bool SaveEmailFromDeviceUser(string email);

        bool GetHasFaceId();

        bool SaveEnabledFaceId(bool faceId);

        /// <summary>
        /// GetHasFaceId/SaveEnabledFaceId and GetHasAlreadyFaceId/SaveHasAlreadyFaceId are two
        /// separate flags, each read and written through its own pair.
        /// </summary>
        bool GetHasAlreadyFaceId();

        bool SaveHasAlreadyFaceId(bool faceId);

        bool SaveUserVerificationState(bool isVerified);

        bool IsUserVerified();

        string GetEmergencyPhone();

        void SaveEmergencyPhone(string phone);

        string GetState();

        /// <summary>
        /// The save side takes an AppState value, but GetState returns a string.
        /// </summary>
        void SaveState(Domain.App.AppState appState);

        /// <summary>
        /// The stored driver profile uses the update type, DriverProfileToUpdate, not the full
        /// profile.
        /// </summary>
        DriverProfileToUpdate GetDriverProfile();
        bool SaveDriverProfile(DriverProfileToUpdate changes);

        string GetLocale();

        string GetLanguageCodeOfCountry();

        string GetCountryCode();

        string GetTimezone();

        bool GetHasPayPass();

        bool SaveHasPaypass(bool hasPayment);

        /// <summary>
        /// Both version strings default to null, so a caller may pass only the one for its
        /// platform.
        /// </summary>
        bool NeedsUpdate(string onlineVersionAndroid = null, string onlineVersioniOS = null);

        string GetPassword();

        bool SavePassword(string pass);

        bool DeletePassword();

        string GetUserLanguage();

        bool SaveUserLanguage(string language);

        bool DeleteUserLanguage();
        NotificationsStatus GetNotificationsSubscribedStatus();

        bool SetNotificationsSubscribedStatus(NotificationsStatus status);

        string GetFCMToken();

        bool SaveFCMToken(string token);
    }
}
