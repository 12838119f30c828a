/*
 * Gives each extra a fixed negative integer id, from -1 to -5.
 */
namespace Core.Presentation.MapRental
{
    public enum ExtraIds
    {
        Fuel = -1,
        Gear = -2,
        Seats = -3,
        SuitcaseSeats = -4,
        More = -5
    }
}
