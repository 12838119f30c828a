/*
 * Redux actions for login, password verification, logout and password reset. The three
 * login-request types carry the same credentials at growing levels of validation: first raw
 * strings, then a ValidatedEmail with a raw password, then a ValidatedEmail with a
 * ValidatedPassword. The FCMToken appears only in the first. Loading, failure and success actions
 * report each request's outcome, and each failure carries an Error. UserLogged carries the
 * resulting User together with the password.
 */
using Core.Domain.ValidationRules;
using Core.Domain.Errors;
using Redux;
using Core.Data.DTO;

namespace Core.Domain.Profile.Login
{
    /// <summary>
    /// Internal, like the other intermediate login and verify-password actions, so only this
    /// assembly can dispatch it.
    /// </summary>
    class LoginRequested : IAction
    {
        public LoginRequested(
            string email, 
            string password, string token)
        {
            Email = email;
            Password = password;
            // The token parameter is stored as FCMToken, and neither later login-request type has
            // a field to carry it on.
            FCMToken = token;

        }

        public string Email { get; set; }
        public string Password { get; set; }
        public string FCMToken { get; set; }
    }

    class LoginRequestedWithValidEmail : IAction
    {
        public LoginRequestedWithValidEmail(
            ValidatedEmail email,
            string password)
        {
            Email = email;
            Password = password;
        }

        public ValidatedEmail Email { get; set; }
        public string Password { get; set; }
    }
    class LoginRequestValidated : IAction
    {
        public LoginRequestValidated(
            ValidatedEmail email,
            ValidatedPassword password)
        {
            Email = email;
            Password = password;
        }

        public ValidatedEmail Email { get; set; }
        public ValidatedPassword Password { get; set; }
    }

    public class LoginRequestFailed : IAction
    {
        public LoginRequestFailed(
            Core.Domain.Errors.Error error)
        {
            Error = error;
        }
        public Core.Domain.Errors.Error Error { get; set; }
    }


    public class LoginRequestLoading : IAction
    {
        public LoginRequestLoading()
        {
        }
    }


    public class UserLogged : IAction
    {
        public UserLogged(User user, string password)
        {
            User = user;
            Password = password;
        }

        public User User { get; set; }
        /// <summary>
        /// Get-only, unlike User, so the password cannot be replaced once the action is built.
        /// </summary>
        public string Password { get; }
    }

    class VerifyPasswordRequested : IAction
    {
        public VerifyPasswordRequested()
        {
        }
    }

    class VerifyPasswordRequestSucceeded : IAction
    {
        public VerifyPasswordRequestSucceeded(string password)
        {
            Password = password;
        }

        public string Password { get; set; }
    }

    class VerifyPasswordRequestFailed : IAction
    {
        public VerifyPasswordRequestFailed(
            Core.Domain.Errors.Error error)
        {
            Error = error;
        }
        public Core.Domain.Errors.Error Error { get; set; }
    }

    /// <summary>
    /// Carries no data, so handlers react to the type alone.
    /// </summary>
    public class Logout : IAction
    {
        public Logout()
        {
        }
    }

    public class PasswordResetLoading : IAction
    {
        public PasswordResetLoading()
        {
        }
    }

    public class PasswordResetRequested : IAction
    {
        /// <summary>
        /// A reset request needs only the email address, and the matching success action carries no
        /// data.
        /// </summary>
        public PasswordResetRequested(string email)
        {
            Email = email;
        }
        public string Email { get; set; }
    }

    public class PasswordResetRequestFailed : IAction
    {
        public PasswordResetRequestFailed(
            Core.Domain.Errors.Error error)
        {
            Error = error;
        }
        public Core.Domain.Errors.Error Error { get; set; }
    }

    public class PasswordResetRequestSucceeded : IAction
    {
        public PasswordResetRequestSucceeded()
        {
        }
    }
}
