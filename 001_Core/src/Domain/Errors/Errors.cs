/*
 * Defines the app's error types and the two routes by which errors reach screens. Most Error
 * subclasses return a fixed key string from ToString, while a few carry server text instead.
 * ErrorFactory turns a thrown exception into one of these objects: Refit ApiExceptions take their
 * own path, which reads the response body and logs the user out through the shared Store on a 401,
 * and other exceptions are sorted by type and message text. ErrorInteractor watches error fields
 * in the Store state and turns each new non-null error into a UiState stream for screens to
 * subscribe to.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Autofac;
using Core.Data.Di;
using Core.Data.Network;
using Core.Domain.Async;
using Core.Domain.Auth;
using Core.Domain.Profile;
using Core.Domain.Reservation;
using Core.Presentation.Base;
using Core.Presentation.LivePrice;
using Core.Presentation.Map.States;
using Core.Presentation.MapRental.States;
using Redux;
using Refit;
using static System.Net.HttpStatusCode;
using static Core.Domain.App.ZALNODORApp;

namespace Core.Domain.Errors
{
    /// <summary>
    /// Wraps a failure reported by the server. Reason holds the API result's Description, and
    /// HttpCode holds the status name from HttpStatusCode.ToString(), such as "BadRequest", not the
    /// number. ToString returns the server text rather than a fixed key.
    /// </summary>
    public class ApiCallFailed : Error
    {
        public ApiCallFailed(string reason, string httpCode)
        {
            Reason = reason;
            HttpCode = httpCode;
        }

        public string Reason { get; set; }
        public string HttpCode { get; set; }

        public override string ToString() { return Reason; }
    }

    public class CardlinkCancelled : Error
    {
        const string _Key = "error_cardlink_cancelled";

        public override string ToString() { return _Key; }
    }

    public class CardlinkFailed : Error
    {
        const string _Key = "error_cardlink_failed";

        public override string ToString() { return _Key; }
    }

    public class CardlinkPaymentFailed : Error
    {
        const string _Key = "error_cardlink_pay_failed";

        public override string ToString() { return _Key; }
    }

    public class EngineNotOff : Error
    {
        const string _Key = "engine_not_off";

        public override string ToString() { return _Key; }
    }

    /// <summary>
    /// Base for the error types here. It declares no members, so each subclass supplies its own
    /// ToString, and one without an override, such as NoInternetConnection, gets the default.
    /// </summary>
    public abstract class Error { }

    /// <summary>
    /// Carries validation results through code that works by throwing. HandleException turns it
    /// into TelemetryConditionsNotMet holding the same two list instances.
    /// </summary>
    public class ConditionsNotMetException : Exception
    {
        public List<Error> Errors { get; }
        public List<Condition> Conditions { get; }

        public ConditionsNotMetException(List<Error> errors, List<Condition> conditions)
        {
            Errors = errors;
            Conditions = conditions;
        }
    }

    public static class ErrorFactory
    {
        /// <summary>
        /// Single entry point. Refit ApiExceptions go to HandleApiException, which parses the
        /// response body; every other exception is sorted by its type and message.
        /// </summary>
        public static Error CreateError(Exception exception)
        {
            if (exception is ApiException apiEx) return HandleApiException(apiEx);

            return HandleException(exception);
        }

        static Error HandleException(Exception exception)
        {
            // Cases are tried top to bottom, so their order matters. A message containing both
            // "task was canceled" and "The request timed out" yields InternetConnectionFailed, not
            // RequestTimedOut. All text checks are case-sensitive, so "connection reset" in lower
            // case falls through to GenericError.
            switch (exception)
            {
                case ConditionsNotMetException ex:

                    return new TelemetryConditionsNotMet(ex.Errors, ex.Conditions);
                // Only an exact match counts here; a message with extra text around the key moves
                // on to the later cases.
                case Exception _ when
                    exception.Message.Equals("error_cardlink_failed"):
                    return new CardlinkFailed();
                // Any exception whose type's full name contains "Java" is treated as a connection
                // failure, whatever its message says.
                case Exception _ when exception.Message.Contains("resolve host")
                             || exception.Message.Contains("Connection reset")
                             || exception.Message.Contains("task was canceled")
                             || exception.GetType().FullName.Contains("Java")
                             || exception.Message.Contains("appears to be offline"):
                    return new InternetConnectionFailed();
                case Exception _ when exception.Message.Contains("The request timed out"):
                    // RequestTimedOut derives from InternetConnectionFailed, so it shares that key
                    // and still matches type checks for the base class.
                    return new RequestTimedOut();
                default:
                    // The fallback keeps the raw message in GenericError.Message, while its
                    // ToString still returns the generic key.
                    return new GenericError(exception.Message);
            }
        }

        static Error HandleApiException(ApiException e)
        {
            ApiResult<object> apiResult;
            // The body is parsed as ApiResult<object>. Any parse exception is swallowed, so an
            // unreadable body leads to a GenericError built from the exception's own message.
            try { apiResult = e.GetContentAs<ApiResult<object>>(); }
            catch (Exception)
            {
                apiResult = null;
            }

            // A null result, whether from a failed parse or an empty body, returns before the
            // status check, so a 401 with an unreadable body skips the logout below.
            if (apiResult == null) return new GenericError(e.Message);
            // On a 401 the session is cleared before returning: the logout action is dispatched,
            // then RemoveReservation, then the stored token is removed. Both services come from a
            // short-lived Autofac scope that is disposed right after use.
            if (e.StatusCode == Unauthorized)
            {
                using (var scope = Ioc.Container.BeginLifetimeScope())
                {
                    var accountManager = scope.Resolve<IAccountManager>();
                    var profileActionCreator = scope.Resolve<ProfileActionCreator>();
                    Store.Dispatch(profileActionCreator.Logout());
                    Store.Dispatch(new RemoveReservation());
                    accountManager.RemoveToken();
                }
                // UnauthorizedUser carries the server's Description, and its ToString returns that
                // text.
                return new UnauthorizedUser(apiResult.Description);
            }

            // This matches one exact server sentence; if the wording differs at all, the case
            // falls through to ApiCallFailed.
            if (apiResult.Description.Contains("Member account is not verified. Please check your email in order to activate your account."))
            {
                return new UserNotVerified();
            }

            // Any other API failure keeps the server text and the status name; for example, a 404
            // gives HttpCode "NotFound".
            return new ApiCallFailed(apiResult.Description, e.StatusCode.ToString());
        }
    }

    /// <summary>
    /// Each property builds a new pipeline from the Store every time it is read, so two reads give
    /// two separate subscriptions. Each stream drops null errors and uses DistinctUntilChanged, so
    /// an unchanged error does not fire again when unrelated state changes. For the Error types
    /// here, which don't override Equals, that comparison is by reference.
    /// </summary>
    public static class ErrorInteractor
    {
        public static IObservable<UiState> GeofencesErrored =>
            Store
            .Select(state => state.SearchState.Geofences.Error)
            .Where(async => async != null)
            .DistinctUntilChanged()
            .Select(error => new ErrorState(error));

        public static IObservable<UiState> VehiclesErrored =>
            Store
            .Select(state => state.SearchState.Vehicles.Error)
            .Where(async => async != null)
            .DistinctUntilChanged()
            .Select(error => new ErrorState(error));

        public static IObservable<UiState> CancelReservationErrored =>
            Store
            .Select(state => state.ReservationState.CancelReservation.Error)
            .Where(async => async != null)
            .DistinctUntilChanged()
            .Select(error => new ErrorState(error));


        public static IObservable<UiState> StationsShareErrored =>
            Store
            .Select(state => state.SearchState.StationsShare.Error)
            .Where(async => async != null)
            .DistinctUntilChanged()
            .Select(error => new ErrorState(error));

        public static IObservable<UiState> StationsRentalErrored =>
            Store
            .Select(state => state.SearchState.StationsRental.Error)
            .Where(async => async != null)
            .DistinctUntilChanged()
            .Select(error => new ErrorState(error));

        public static IObservable<UiState> VehicleGroupsErrored =>
            Store
            .Select(state => state.SearchState.VehicleGroups.Error)
            .Where(async => async != null)
            .DistinctUntilChanged()
            .Select(error => new ErrorState(error));

        public static IObservable<UiState> ReservationErrored =>
            Store
            .Select(state => state.ReservationState.Error)
            .Where(async => async != null)
            .DistinctUntilChanged()
            .Select(error => new ErrorState(error));

        public static IObservable<UiState> ReservationsRentalErrored =>
            Store
            .Select(state => state.ReservationState.RentalReservations.Error)
            .Where(async => async != null)
            .DistinctUntilChanged()
            .Select(error => new ErrorState(error));

        public static IObservable<UiState> ReservationCostErrored =>
            Store
            .Select(state => state.SearchState.ReservationCost.Error)
            .Where(async => async != null)
            .DistinctUntilChanged()
            .Select(error => new ErrorState(error));

        /// <summary>
        /// Zip pairs the n-th VivaPaidAfterRedirect emission with the n-th VivaPaid emission,
        /// naming them BeforeRedirect and AfterRedirect in that order. The BeforeRedirect error
        /// wins when both are set. When neither is set, IdleRentalState is emitted, so unlike the
        /// other streams this one also produces a state that is not an error.
        /// </summary>
        public static IObservable<UiState> VivaErrored =>
            Store
            .Select(state => state.ReservationState.VivaPaidAfterRedirect)
            .Zip(
                Store.Select(state => state.ReservationState.VivaPaid),
                (BeforeRedirect, AfterRedirect) => (BeforeRedirect, AfterRedirect))
            .DistinctUntilChanged()
            .Select(async =>
            {
                if (async.BeforeRedirect.Error != null)
                {
                    return (UiState)new PaymentDuringReservationErrored(async.BeforeRedirect.Error);
                }
                else if (async.AfterRedirect.Error != null)
                {
                    return new PaymentDuringReservationErrored(async.AfterRedirect.Error);
                }

                return new IdleRentalState();
            });
    }

    /// <summary>
    /// Keeps the raw message for inspection, but ToString always returns the generic key.
    /// </summary>
    class GenericError : Error
    {
        const string _Key = "error_generic";

        public string Message { get; set; }

        public GenericError(string message) { Message = message; }

        public override string ToString() { return _Key; }
    }

    /// <summary>
    /// Unlike the keyed errors, ToString returns whatever text the constructor received, so the
    /// message itself is the display string.
    /// </summary>
    class GenericErrorWithMessage : Error
    {
        string _Key = string.Empty;

        public GenericErrorWithMessage(string message) { _Key = message; }

        public override string ToString() { return _Key; }
    }

    public class InitError : Error
    {
        const string _Key = "error_init_failed";

        public override string ToString() { return _Key; }
    }

    public class InternetConnectionFailed : Error
    {
        const string _Key = "error_not_stable_internet_connection";

        public override string ToString() { return _Key; }
    }

    /// <summary>
    /// Adds nothing but its type. Callers can tell a timeout apart from other connection failures
    /// while it reuses the same key.
    /// </summary>
    public class RequestTimedOut : InternetConnectionFailed
    {
        
    }

    /// <summary>
    /// Has no key. ToString falls back to object's version, which returns the type's full name.
    /// </summary>
    public class NoInternetConnection : Error
    {
        
    }

    public class KeyNotInPlace : Error
    {
        const string _Key = "key_not_in_place";

        public override string ToString() { return _Key; }
    }

    /// <summary>
    /// The location failures are nested here, so a single type check against LocationError catches
    /// all three.
    /// </summary>
    public abstract class LocationError : Error
    {
        public class PermissionsDeniedForLocation : LocationError
        {
            const string _Key = "error_location_denied";

            public override string ToString() { return _Key; }
        }

        public class LocationNotSupported : LocationError
        {
            const string _Key = "error_location_not_supported";

            public override string ToString() { return _Key; }
        }

        public class LocationNotEnabled : LocationError
        {
            const string _Key = "error_location_not_enabled";

            public override string ToString() { return _Key; }
        }
    }

    public sealed class NotValidEmail : Error
    {
        const string _Key = "error_not_valid_email";

        public NotValidEmail(string email) { Email = email; }

        public string Email { get; set; }

        public override string ToString() { return _Key; }
    }

    /// <summary>
    /// Shared base for password validation failures; one type check catches any of the five
    /// subclasses here.
    /// </summary>
    public abstract class NotValidPassword : Error { }

    public sealed class EmptyPassword : NotValidPassword
    {
        const string _Key = "error_empty_password";

        public override string ToString() { return _Key; }
    }

    public sealed class PasswordShouldContainAtLeastAnUpperCaseNumericOrSpecialCharacter : NotValidPassword
    {
        const string _Key = "error_password_special_requirements";

        public override string ToString()
        {
            return _Key;
        }
    }


    public sealed class PasswordShouldHaveMinimum8Chars : NotValidPassword
    {
        const string _Key = "error_password_min_8_chars";

        public override string ToString()
        {
            return _Key;
        }
    }

    public sealed class PasswordShouldHaveMaximum30Chars : NotValidPassword
    {
        const string _Key = "error_password_max_30_chars";

        public override string ToString()
        {
            return _Key;
        }
    }

    public sealed class PasswordsMismatch : NotValidPassword
    {
        const string _Key = "error_password_mismatch";

        public override string ToString() { return _Key; }
    }

    /// <summary>
    /// Current-PIN and new-PIN errors share the keys pin_should_be_4_chars and pin_should_be_int,
    /// so only the type, not ToString, shows which field failed.
    /// </summary>
    public abstract class NotValidPin : Error { }

    public sealed class CurrentPinShouldBeExactly4Characters : NotValidPin
    {
        const string _Key = "pin_should_be_4_chars";

        public override string ToString() { return _Key; }
    }

    public sealed class NewPinShouldBeExactly4Characters : NotValidPin
    {
        const string _Key = "pin_should_be_4_chars";

        public override string ToString() { return _Key; }
    }

    public sealed class NewPinDoesNotMatchConfirmationPin : NotValidPin
    {
        const string _Key = "pin_mismatch";

        public override string ToString() { return _Key; }
    }

    public sealed class NewPinIsNotAnInteger : NotValidPin
    {
        const string _Key = "pin_should_be_int";

        public override string ToString() { return _Key; }
    }

    public sealed class CurrentPinIsNotAnInteger : NotValidPin
    {
        const string _Key = "pin_should_be_int";

        public override string ToString() { return _Key; }
    }

    public class PasswordNotVerified : Error
    {
        const string _Key = "password_not_verified";

        public override string ToString() { return _Key; }
    }

    public class PaypalFailed : Error
    {
        const string _Key = "error_paypal_failed";

        public override string ToString() { return _Key; }
    }

    public class PlacesError : Error
    {
        const string _Key = "error_places";

        public override string ToString() { return _Key; }
    }

    /// <summary>
    /// Reset is a flag set by whoever raises the error; the key does not depend on it.
    /// </summary>
    public class ReservationExpired : Error
    {
        public ReservationExpired(bool reset) { Reset = reset; }
        public bool Reset { get; }

        const string _Key = "error_reservation_expired";

        public override string ToString() { return _Key; }
    }

    public class ReservationNotFound : Error
    {
        const string _Key = "reservation_not_found";

        public override string ToString() { return _Key; }
    }

    /// <summary>
    /// A Redux action, not an Error subclass, even though it sits with the error types.
    /// </summary>
    public class ResetError : IAction { }

    /// <summary>
    /// Built by ErrorFactory from ConditionsNotMetException and holding the same list instances.
    /// </summary>
    public class TelemetryConditionsNotMet : Error
    {
        const string _Key = "error_wrong_conditions";
        public List<Error> Errors { get; }
        public List<Condition> Conditions { get; }

        public TelemetryConditionsNotMet(List<Error> errors, List<Condition> conditions)
        {
            Errors = errors;
            Conditions = conditions;
        }

        public override string ToString() { return _Key; }
    }

    public class TermsNotChecked : Error
    {
        const string _Key = "error_terms_not_checked";

        public override string ToString() { return _Key; }
    }

    public class TypeNotSelected : Error
    {
        const string _Key = "error_type_not_selected";

        public override string ToString() { return _Key; }
    }

    /// <summary>
    /// ToString returns the Key set in the constructor, which HandleApiException fills with the
    /// server Description.
    /// </summary>
    public class UnauthorizedUser : Error
    {
        const string _Key = "error_unauthorized";
        public string Key { get; set; }

        public UnauthorizedUser(string key) { Key = key; }

        public override string ToString() { return Key; }
    }

    class UserNotVerified : Error
    {
        const string _Key = "error_user_not_verified";

        public override string ToString() { return _Key; }
    }

    public class VehicleNotCharging : Error
    {
        const string _Key = "error_vehicle_not_charging";

        public override string ToString() { return _Key; }
    }

    public class VehicleNotInGeofenceError : Error
    {
        const string _Key = "error_vehicle_not_in_geofence";

        public override string ToString() { return _Key; }
    }

    public class VehicleNotInStationError : Error
    {
        const string _Key = "error_vehicle_not_in_station";

        public override string ToString() { return _Key; }
    }


    public class VivaErrored : Error
    {
        const string _Key = "error_viva_api";

        public override string ToString() { return _Key; }
    }
}
