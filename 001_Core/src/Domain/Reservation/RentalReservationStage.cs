/*
 * Lists the UI states of the rental map flow, from plain browsing through station and
 * vehicle-group views to reservation and lock states.
 */
namespace Core.Domain.Reservation
{
    public enum RentalReservationStage
    {
        NormalState,
        StationDetailState,
        VehicleGroupResultsState,
        VehicleGroupDetailState,
        NormalStateWithReservations,
        NormalStateWithActiveReservation,
        LockState
    }

}
