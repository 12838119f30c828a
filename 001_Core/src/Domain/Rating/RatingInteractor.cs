/*
 * Exposes the rating state as observable streams for presentation code. Each stream projects every
 * store state, suppresses repeated values and, except for the rental stream, passes through
 * ManageThreading. The two private predicates decide when a share or rental rating prompt should
 * appear, using both the rating and reservation slices of state.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.Domain.App;
using static Core.Domain.App.Constants;
using Core.Domain.Errors;
using Core.Extensions;
using Core.Presentation.Base;

namespace Core.Domain.Rating
{
    public static class RatingInteractor
    {
        public static IObservable<bool> Loading
        {
            get
            {
                return ZALNODORApp.Store
                    .Select(state => state.RatingState.Loading)
                    .DistinctUntilChanged()
                    .ManageThreading();
            }
        }

        public static IObservable<bool> RatingSuccedded
        {
            get
            {
                // Only transitions to true are emitted, so each success reported by the action
                // creator produces one event even though the flag drops back to false right after.
                return ZALNODORApp.Store
                    .Select(state => state.RatingState.RatingSucceeded)
                    .DistinctUntilChanged()
                    .Where(rating => rating)
                    .ManageThreading();
            }

        }

        public static IObservable<Error> Error
        {
            get
            {
                // Nulls are dropped before DistinctUntilChanged, so an error equal to the last
                // emitted one is suppressed even if the state was cleared in between.
                return ZALNODORApp.Store
                    .Select(state => state.RatingState.Error)
                    .Where(e => e != null)
                    .DistinctUntilChanged()
                    .ManageThreading();
            }
        }

        public static IObservable<bool> NeedShareRating
        {
            get
            {
                return ZALNODORApp.Store
                    .Select(state => ShowShareRating(state))
                    .DistinctUntilChanged()
                    .ManageThreading();
            }
        }

        public static IObservable<UiState> NeedRentalRating
        {
            get
            {
                // Only states with an ended, selected rental pass. DistinctUntilChanged works on
                // the show condition, so each time it becomes true the screen shows at most once.
                return ZALNODORApp.Store
                    .Select(state => ShouldShowRentalRating(state))
                    .DistinctUntilChanged()
                    .Where(show => show)
                    .Select(_ => new ShowRentalRating() as UiState);
            }
        }

        private static bool ShowShareRating(AppState state)
        {
            // Needs both the sharing flag and a paid reservation in the current report; either
            // becoming false makes the stream emit false.
            return state.RatingState.NeedRatingSharing 
                && state.ReservationState.ReservationReport.Reservation.State == States.Paid;
        }

        private static bool ShouldShowRentalRating(AppState state)
        {
            // A null selection, an Id of -1 or a cleared rental flag all yield false; only when
            // all three guards pass is the rental's state checked against Ended.
            if (state.ReservationState.SelectedRentalReservation != null
                && state.ReservationState.SelectedRentalReservation.Id != -1 
                && state.RatingState.NeedRatingRental)
            {
                return state.ReservationState.SelectedRentalReservation.State == States.Ended;
            }
            return false;
        }
    }
}
