/*
 * Redux actions for user registration. RegistrationRequested, RegistrationRequestWithValidEmail
 * and RegistrationRequestWithValidPassword carry the same nine values and differ only in how much
 * has been validated. First all nine are strings, then the email becomes a ValidatedEmail, then
 * the password also becomes a ValidatedPassword. PasswordConfirm and the document fields stay
 * strings in all three. Of the remaining actions only RegistrationRequestFailed carries data, and
 * RegisterReducer turns them into changes of RegisterState.IsRegistered.
 */
using Core.Domain.ValidationRules;
using Core.Domain.Errors;
using Redux;
using Core.Domain.Profile.Login;
using Core.Data.DTO;

namespace Core.Domain.Profile.Register
{
    /// <summary>
    /// Internal, so only this assembly can create it. The ID, license and selfie values are kept as
    /// plain strings, and nothing here checks their contents.
    /// </summary>
    class RegistrationRequested : IAction
    {
        public RegistrationRequested(
            string email,
            string password, 
            string passwordConfirm,
            string customerType,
            string idFile,
            string idFileBack,
            string license,
            string licenseBack,
            string selfie)
        {
            Email = email;
            Password = password;
            PasswordConfirm = passwordConfirm;
            CustomerType = customerType;
            IDFile = idFile;
            IDFileBack = idFileBack;
            License = license;
            LicenseBack = licenseBack;
            Selfie = selfie;
        }

        public string Email { get; set; }
        public string Password { get; set; }
        public string PasswordConfirm { get; set; }
        public string CustomerType { get; set; }
        public string IDFile { get; set; }
        public string IDFileBack { get; set; }
        public string License { get; set; }
        public string LicenseBack { get; set; }
        public string Selfie { get; set; }
    }

    /// <summary>
    /// RegisterReducer treats this the same as RegistrationRequestLoading and calls LoadingState on
    /// IsRegistered.
    /// </summary>
    public class RegistrationRequestedFromApi : IAction
    {
        public RegistrationRequestedFromApi()
        {
            
        }
    }

    /// <summary>
    /// Has the same fields as RegistrationRequested, except that Email has been checked into a
    /// ValidatedEmail.
    /// </summary>
    class RegistrationRequestWithValidEmail : IAction
    {
        public RegistrationRequestWithValidEmail(
            ValidatedEmail email,
            string password, 
            string passwordConfirm, 
            string customerType,
            string idFile,
            string idFileBack,
            string license,
            string licenseBack,
            string selfie)
        {
            Email = email;
            Password = password;
            PasswordConfirm = passwordConfirm;
            CustomerType = customerType;
            IDFile = idFile;
            IDFileBack = idFileBack;
            License = license;
            LicenseBack = licenseBack;
            Selfie = selfie;
        }

        public ValidatedEmail Email { get; set; }
        public string Password { get; set; }
        public string PasswordConfirm { get; set; }
        public string CustomerType { get; set; }
        public string IDFile { get; set; }
        public string IDFileBack { get; set; }
        public string License { get; set; }
        public string LicenseBack { get; set; }
        public string Selfie { get; set; }
    }

    /// <summary>
    /// Public, unlike the two earlier stages. The password now arrives as ValidPass, so a handler
    /// must read that property because there is no Password property here.
    /// </summary>
    public class RegistrationRequestWithValidPassword : IAction
    {
        public RegistrationRequestWithValidPassword(
            ValidatedEmail email,
            ValidatedPassword validPass, 
            string passwordConfirm, 
            string customerType,
            string idFile,
            string idFileBack,
            string license,
            string licenseBack,
            string selfie)
        {
            Email = email;
            ValidPass = validPass;
            PasswordConfirm = passwordConfirm;
            CustomerType = customerType;
            IDFile = idFile;
            IDFileBack = idFileBack;
            License = license;
            LicenseBack = licenseBack;
            Selfie = selfie;
        }

        public ValidatedEmail Email { get; set; }
        public ValidatedPassword ValidPass { get; set; }
        public string PasswordConfirm { get; set; }
        public string CustomerType { get; set; }
        public string IDFile { get; set; }
        public string IDFileBack { get; set; }
        public string License { get; set; }
        public string LicenseBack { get; set; }
        public string Selfie { get; set; }
    }

    /// <summary>
    /// RegisterReducer passes this Error to ErrorState on IsRegistered.
    /// </summary>
    public class RegistrationRequestFailed : IAction
    {
        public RegistrationRequestFailed(
            Core.Domain.Errors.Error error)
        {
            Error = error;
        }
        public Core.Domain.Errors.Error Error { get; set; }
    }

    public class RegistrationRequestLoading : IAction
    {
        public RegistrationRequestLoading()
        {
        }
    }

    /// <summary>
    /// RegisterReducer answers this action with ResultState(true) on IsRegistered.
    /// </summary>
    public class UserRegistered : IAction
    {
        public UserRegistered()
        {
        }
    }

    /// <summary>
    /// For this action RegisterReducer replaces the whole RegisterState with a new one, discarding
    /// any earlier result or error.
    /// </summary>
    public class StartRegistration : IAction
    {
        public StartRegistration()
        {
        }
    }
}
