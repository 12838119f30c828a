/*
 * Exposes store-derived observables for the damages screen: the trip phase and whether damaged
 * parts are shown. ResolveTripState is the pure mapping from reservation state and tab to
 * BeforeTrip or AfterTrip that TripFlag relies on.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Core.Data.DTO;
using Core.Data.Network;
using Core.Domain.App;
using Core.Domain.Location;
using Core.Domain.Reservation;
using Core.Domain.Tabs;
using Core.Extensions;
using Core.Presentation;
using Core.Presentation.Base;

namespace Core.Domain.Lock.Damages
{
    public static class DamagesInteractor
    {
        /// <summary>
        /// The current tab is read once, when this property is accessed. Observable.Return emits it
        /// once, so every later ReservationReport change is paired with that same tab. A new value
        /// is computed only when ReservationReport changes.
        /// </summary>
        public static IObservable<TripState> TripFlag =>
            ZALNODORApp.Store
                .Select(state => state.ReservationState)
                .DistinctUntilChanged(state => state.ReservationReport)
                .CombineLatest(
                    Observable.Return(ZALNODORApp.Store.GetState().TabState.CurrentTab),
                    (reservationState, index) => new
                    {
                        State = reservationState,
                        TabIndex = index,
                    }
                )
                .Select( a => ResolveTripState(a.State, a.TabIndex))
                .DistinctUntilChanged()
                .ManageThreading();

        /// <summary>
        /// States with no company or no settings are skipped. The flag is emitted only when its
        /// value changes.
        /// </summary>
        public static IObservable<bool> ShowDamagedParts =>
            ZALNODORApp.Store
                .Select(state => state.CompanyState )
                .Where(state => state.Company != null && state.Company.Settings != null)
                .DistinctUntilChanged(state => state.Company.Settings.ShowDamagedParts)
                .Select(state => state.Company.Settings.ShowDamagedParts)
                .ManageThreading();

        /// <summary>
        /// On the Rental tab, a selected reservation in state Ended gives AfterTrip. On other tabs,
        /// a report reservation in state Paid gives AfterTrip. Any other case, including null
        /// reservations, gives BeforeTrip.
        /// </summary>
        public static TripState ResolveTripState(ReservationState state, Tabs.Tabs tab)
        {
            
            if (tab == Tabs.Tabs.Rental)
            {

                if (state.SelectedRentalReservation != null &&
                    state.SelectedRentalReservation.State == Constants.States.Ended)
                {
                    return TripState.AfterTrip;
                }
                else
                {
                    return TripState.BeforeTrip;
                }
            }
            else
            {
                if (state.ReservationReport != null && 
                state.ReservationReport.Reservation != null &&
                state.ReservationReport.Reservation.State == Constants.States.Paid)
                {
                    return TripState.AfterTrip;
                }
                else
                {
                    return TripState.BeforeTrip;
                }
            }
            
        }
        
        /// <summary>
        /// The two phases of a trip, used to tell damage photos taken before a trip from those
        /// taken after it.
        /// </summary>
        public enum TripState
        {
            BeforeTrip,
            AfterTrip
        }
    }
}
