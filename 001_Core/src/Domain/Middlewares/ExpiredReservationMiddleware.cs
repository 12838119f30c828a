/*
 * Middleware that turns reservation state into expiry actions as each action passes through. With
 * no stored token, an active rental reservation whose Id is not -1 triggers
 * ExpiredReservationEnded. With a token, an active rental reporting Expired that is not already
 * ending triggers ReservationExpired, and so does an UpdateExpiringMinutes action carrying
 * Expired. State is read from the global store, not the store argument, and the incoming action is
 * always forwarded afterwards.
 */
using System.Linq;
using Autofac;
using Core.Data.Di;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Profile.Login;
using Core.Domain.Reservation;
using Redux;

namespace Core.Domain.Middlewares
{
    public static class ExpiredReservationMiddleware
    {
        private static bool _isExpiredReservationEnded;
        public static Middleware<AppState> CreateMiddleware() => store => next => action =>
        {
            using (var container = Ioc.Container.BeginLifetimeScope())
            {
                var accountManager = container.Resolve<IAccountManager>();
                if (string.IsNullOrEmpty(accountManager.GetToken()))
                {
                    // Excluding ExpiredReservationEnded matters because this check runs before the
                    // dispatched action reaches reducers. Without the exclusion, the unchanged
                    // state would make it dispatch itself again endlessly.
                    if (ZALNODORApp.Store.GetState().ReservationState.RentalReservationActive != null &&
                        ZALNODORApp.Store.GetState().ReservationState.RentalReservationActive.Id != -1 &&
                        !(action is ExpiredReservationEnded))
                    {
                        store.Dispatch(new ExpiredReservationEnded());
                    }

                    return next.Invoke(action);
                }
            }

            if (ZALNODORApp.Store.GetState().ReservationState.RentalReservations.Result != null &&
                ZALNODORApp.Store.GetState().ReservationState.RentalReservations.Result.Count > 0)
            {
                // The ReservationExpired exclusion stops the same recursion. Logout and ResetError
                // are also let through without triggering another expiry.
                if (ZALNODORApp.Store.GetState().ReservationState.RentalReservations.Result.Any(x => x.RentalActive) &&
                    ZALNODORApp.Store.GetState().ReservationState.RentalReservationActive.Id != -1 &&
                    ZALNODORApp.Store.GetState().ReservationState.RentalReservationActive.ReservationInformation.ExpiresIn == Data.DTO.ExpiringSteps.Expired &&
                    !ZALNODORApp.Store.GetState().ReservationState.EndingReservation &&
                    !(action is ReservationExpired) &&
                    !(action is Logout) && !(action is Errors.ResetError))
                {
                    _isExpiredReservationEnded = false;
                    store.Dispatch(new ReservationExpired());
                    // Returns early so the UpdateExpiringMinutes check below cannot dispatch a
                    // second ReservationExpired for the same action.
                    return next.Invoke(action);
                }
            }


            // An expiry reported by the incoming update is acted on even when the stored
            // reservation list does not show it yet.
            if (action is UpdateExpiringMinutes update && update.ExpiresIn == Data.DTO.ExpiringSteps.Expired)
            {
                _isExpiredReservationEnded = false;
                store.Dispatch(new ReservationExpired());
            }

            return next.Invoke(action);
        };
    }
}
