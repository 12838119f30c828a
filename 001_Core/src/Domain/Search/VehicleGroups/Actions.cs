/*
 * Defines Redux actions for reserving a vehicle group. They cover choosing the group to reserve by
 * id, changing the protection by title, adjusting extras, and toggling pay-now. They also include
 * the request, failure and success actions for fetching a rental reservation cost. Most carry
 * read-only data, but the cost failure and success actions expose settable Error and
 * ReservationCost properties.
 */
using Core.Data.DTO;
using Core.Domain.Errors;
using Redux;

namespace Core.Domain.Search.VehicleGroups
{
    public class CreateVehicleGroupToReserve : IAction
    {
        public CreateVehicleGroupToReserve(int selectedId)
        {
            SelectedId = selectedId;
        }

        public int SelectedId { get; }
    }
    public class ChangeProtection : IAction
    {
        public ChangeProtection(string title)
        {
            Title = title;
        }

        public string Title { get; }
    }

    /// <summary>
    /// A range extra takes a new int value for the extra with the given id, while the toggle extra
    /// below carries only the id.
    /// </summary>
    public class ChangeRangeExtra : IAction
    {
        public ChangeRangeExtra(int id, int value)
        {
            Id = id;
            Value = value;
        }

        public int Id { get; }
        public int Value { get; }
    }

    public class ChangeToggleExtra : IAction
    {
        public ChangeToggleExtra(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }
    public class PayNowChanged : IAction
    {
        public PayNowChanged()
        {
        }
    }
    
    public class RentalReservationCostRequested : IAction
    {
        public RentalReservationCostRequested()
        {
        }
    }

    public class RentalReservationCostRequestFailed : IAction
    {
        public RentalReservationCostRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }
    
    public class RentalReservationCostRequestSucceeded : IAction
    {
        public RentalReservationCostRequestSucceeded(ReservationCost reservationCost)
        {
            this.ReservationCost = reservationCost;
        }

        public ReservationCost ReservationCost { get; set; }
    }
    
    
    
    
    
}
