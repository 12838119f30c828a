/*
 * Stores the signed-in user's account data as key/value entries in Android shared preferences.
 * Strings go through Get/Put and booleans through GetFlag/PutFlag, while AppState and the driver
 * profile are stored as JSON text. Each save opens an editor and commits it synchronously,
 * returning whether the commit succeeded. Login state is also pushed on a BehaviorSubject. It is
 * seeded from whether a token is stored when the manager is created, and SaveToken and RemoveToken
 * push the new state after writing.
 */
using System;
using System.Globalization;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Content;
using Core.Data.DTO;
using Core.Data.DTO.Accounts;
using Core.Domain.App;
using Core.Domain.Auth;
using Newtonsoft.Json;

namespace QuaroLix.Droid.Managers
{
    /// <summary>
    /// Keeps the account data in the app's shared preferences. HasToken starts with AutoLogged
    /// when a token is stored (NotLogged otherwise), then follows SaveToken and RemoveToken.
    /// </summary>
    public class AccountManager : IAccountManager
    {
        private readonly ISharedPreferences _preferences;
        /// <summary>
        /// Because this is a BehaviorSubject, each new subscriber to HasToken gets the current
        /// state first and then every later one.
        /// </summary>
        private readonly BehaviorSubject<LoginState> _hasToken;

        public AccountManager(ISharedPreferences preferences)
        {
            _preferences = preferences;
            // Only presence is checked: any stored token value starts as AutoLogged, and a missing
            // key (null from Get) starts as NotLogged.
            _hasToken = new BehaviorSubject<LoginState>(GetTokenOnly() == null ? new NotLogged() : new AutoLogged());
        }

        /// <summary>
        /// AsObservable hides OnNext from callers, so only SaveToken and RemoveToken change the
        /// state.
        /// </summary>
        public IObservable<LoginState> HasToken => _hasToken.AsObservable();

        /// <summary>
        /// The Authorization header value, or null when no one is logged in.
        /// </summary>
        public string GetToken() => GetTokenOnly() == null ? null : "Bearer " + GetTokenOnly();

        /// <summary>
        /// Returns the raw stored value, which GetToken wraps for the header; a stored "abc" gives
        /// "Bearer abc".
        /// </summary>
        public string GetTokenOnly() => Get("token");

        public bool SaveToken(string token, string password)
        {
            // The token is written before the state is pushed, so a subscriber reacting to Logged
            // can read it back. The password travels only inside the Logged state here.
            var saved = Put("token", token);
            _hasToken.OnNext(new Logged(password));
            return saved;
        }

        public bool RemoveToken()
        {
            // The entry is removed before NotLogged is pushed, so subscribers then read a null
            // token.
            var removed = Remove("token");
            _hasToken.OnNext(new NotLogged());
            return removed;
        }

        public string GetCustomerType() => Get("customer_type");

        public bool SaveCustomerType(string type) => Put("customer_type", type);

        public string GetAvatar() => Get("avatar");

        public bool SaveAvatar(string avatar) => Put("avatar", avatar);

        public string GetEmail() => Get("email");

        public bool SaveEmail(string email) => Put("email", email);

        public string GetEmailFromDeviceUser() => Get("device_user_email");

        public bool SaveEmailFromDeviceUser(string email) => Put("device_user_email", email);

        public bool GetHasFaceId() => GetFlag("face_id");

        public bool SaveEnabledFaceId(bool faceId) => PutFlag("face_id", faceId);

        public bool GetHasAlreadyFaceId() => GetFlag("face_id_already");

        public bool SaveHasAlreadyFaceId(bool faceId) => PutFlag("face_id_already", faceId);

        public bool SaveUserVerificationState(bool isVerified) => PutFlag("verified", isVerified);

        public bool IsUserVerified() => GetFlag("verified");

        public string GetEmergencyPhone() => Get("emergency_phone");

        public void SaveEmergencyPhone(string phone) => Put("emergency_phone", phone);

        public string GetState() => Get("state");

        /// <summary>
        /// Stored as JSON text. GetState returns that raw string rather than an AppState, so
        /// callers deserialize it themselves.
        /// </summary>
        public void SaveState(AppState appState) => Put("state", JsonConvert.SerializeObject(appState));

        public DriverProfileToUpdate GetDriverProfile()
        {
            var json = Get("driver_profile");
            // A missing entry gives null rather than an empty profile.
            return json == null ? null : JsonConvert.DeserializeObject<DriverProfileToUpdate>(json);
        }

        public bool SaveDriverProfile(DriverProfileToUpdate changes) => Put("driver_profile", JsonConvert.SerializeObject(changes));

        /// <summary>
        /// The user's language code, English when none is stored.
        /// </summary>
        public string GetLocale() => GetUserLanguage() ?? "en";

        /// <summary>
        /// Read from the device's current culture, not from preferences, so it can differ from
        /// GetLocale; a device set to German gives "de".
        /// </summary>
        public string GetLanguageCodeOfCountry() => CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

        public string GetCountryCode() => RegionInfo.CurrentRegion.TwoLetterISORegionName;

        public string GetTimezone() => TimeZoneInfo.Local.Id;

        public bool GetHasPayPass() => GetFlag("paypass");

        public bool SaveHasPaypass(bool hasPayment) => PutFlag("paypass", hasPayment);

        /// <summary>
        /// True when the store's Android version is newer than the installed one; a version that
        /// cannot be read means no update.
        /// </summary>
        public bool NeedsUpdate(string onlineVersionAndroid = null, string onlineVersioniOS = null)
        {
            var context = Application.Context;
            var installed = context.PackageManager.GetPackageInfo(context.PackageName, 0)?.VersionName;
            // Both strings must parse as Version (two to four numeric parts). Store "2.1" against
            // installed "2.0.5" gives true because minor 1 > 0, while a null store version or a
            // name like "2.1-beta" gives false.
            return Version.TryParse(onlineVersionAndroid, out var online)
                && Version.TryParse(installed, out var current)
                && online > current;
        }

        public string GetPassword() => Get("password");

        public bool SavePassword(string pass) => Put("password", pass);

        public bool DeletePassword() => Remove("password");

        public string GetUserLanguage() => Get("language");

        public bool SaveUserLanguage(string language) => Put("language", language);

        public bool DeleteUserLanguage() => Remove("language");

        /// <summary>
        /// A missing or unrecognised stored name falls back to Unknown.
        /// </summary>
        public NotificationsStatus GetNotificationsSubscribedStatus() =>
            Enum.TryParse(Get("notifications"), out NotificationsStatus status) ? status : NotificationsStatus.Unknown;

        /// <summary>
        /// Stored by enum name, the form the getter parses back.
        /// </summary>
        public bool SetNotificationsSubscribedStatus(NotificationsStatus status) => Put("notifications", status.ToString());

        public string GetFCMToken() => Get("fcm_token");

        public bool SaveFCMToken(string token) => Put("fcm_token", token);

        /// <summary>
        /// Every string getter goes through here, and an absent key gives null.
        /// </summary>
        private string Get(string key) => _preferences.GetString(key, null);

        /// <summary>
        /// Commit writes synchronously and returns whether it was persisted. Each call opens its
        /// own editor, so separate saves are never batched.
        /// </summary>
        private bool Put(string key, string value) => _preferences.Edit().PutString(key, value).Commit();

        /// <summary>
        /// An absent flag reads as false.
        /// </summary>
        private bool GetFlag(string key) => _preferences.GetBoolean(key, false);

        private bool PutFlag(string key, bool value) => _preferences.Edit().PutBoolean(key, value).Commit();

        /// <summary>
        /// Shared by RemoveToken, DeletePassword and DeleteUserLanguage.
        /// </summary>
        private bool Remove(string key) => _preferences.Edit().Remove(key).Commit();
    }
}
