/*
 * Builds an AppState holding one reservation, given by its state string and unlock time, and
 * checks two readings of it: the share stage from AppInteractor and the trip moment from
 * DamagesInteractor for the Share tab. Each InlineData row is one reservation state with both
 * expected answers.
 */
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Lock.Damages;
using Core.Domain.Reservation;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// The rules the share trip screens rest on: which stage the member's reservation state
    /// gives, and whether the damage report counts as before or after the trip.
    /// </summary>
    public class ShareTripJobsTests
    {
        /// <summary>
        /// Among these rows only a paid reservation counts as after the trip for damages, and a
        /// failed payment with an unlock time still counts as before it.
        /// </summary>
        [Theory]
        [InlineData("ontrip", null, ShareReservationStage.OnTrip, DamagesInteractor.TripState.BeforeTrip)]
        [InlineData("paid", null, ShareReservationStage.NeedsLocking, DamagesInteractor.TripState.AfterTrip)]
        [InlineData("payment_failed", "2026-01-01 10:00:00", ShareReservationStage.Payment, DamagesInteractor.TripState.BeforeTrip)]
        [InlineData("verified", null, ShareReservationStage.NeedsUnlocking, DamagesInteractor.TripState.BeforeTrip)]
        public void Reservation_state_gives_the_share_stage_and_the_damages_moment(string state, string unlocked, ShareReservationStage stage, DamagesInteractor.TripState moment)
        {
            var app = new AppState();
            var reservation = new Reservation { StateString = state, ReservationInformation = new ReservationInformation { UnlockTime = unlocked } };
            app.ReservationState = app.ReservationState.With(ReservationReport: new ReservationReport { Reservation = reservation });

            Assert.Equal(stage, AppInteractor.ResolveShareReservationStage(app));
            Assert.Equal(moment, DamagesInteractor.ResolveTripState(app.ReservationState, Core.Domain.Tabs.Tabs.Share));
        }
    }
}
