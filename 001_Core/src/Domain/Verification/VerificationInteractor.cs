/*
 * Exposes observables derived from the store for verification: the loading flag, the verified
 * status, the latest non-null error and the PIN-reset async state. Each one projects
 * ReservationState, drops consecutive duplicates, and through ManageThreading subscribes on the
 * background scheduler and delivers on the main thread. Since these are expression-bodied
 * properties, each read builds a new pipeline.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Core.Data.Network;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Domain.Errors;
using Core.Extensions;
using Redux;
namespace Core.Domain.Verification
{
    public static class VerificationInteractor
    {

        public static IObservable<bool> VerificationLoading =>
                      ZALNODORApp.Store.Select(state => state.ReservationState.Loading)
                      .DistinctUntilChanged()
                      .ManageThreading();

        /// <summary>
        /// A report without a Reservation is treated as not verified.
        /// </summary>
        public static IObservable<bool> Verified =>
                      ZALNODORApp.Store.Select(state => state.ReservationState.ReservationReport?.Reservation != null && state.ReservationState.ReservationReport.Reservation.State == Domain.App.Constants.States.Verified)
                      .DistinctUntilChanged()
                      .ManageThreading();

        /// <summary>
        /// Nulls are removed before DistinctUntilChanged. So if the same error comes back after
        /// being cleared, it is not emitted again.
        /// </summary>
        public static IObservable<Error> VerificationError =>
                      ZALNODORApp.Store.Select(state => state.ReservationState.Error)
                      .Where(e => e != null)
                      .DistinctUntilChanged()
                      .ManageThreading();

        public static IObservable<Async<bool?>> ResetPin =>
                             ZALNODORApp.Store.Select(state => state.ReservationState.ResetPin)
                             .DistinctUntilChanged()
                             .ManageThreading();

    }
}
