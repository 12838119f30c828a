/*
 * Fixed negative ids for extra entries, and a callback that hands over the equipment list when
 * More is chosen.
 */
using Core.Data.DTO;
using System.Collections.Generic;

namespace QuaroLix.Droid.MapRental.StationRentals
{
    public enum ExtraIds
    {
        Fuel = -1,
        Gear = -2,
        Seats = -3,
        SuitcaseSeats = -4,
        More = -5
    }

    public interface IEquipmentsDelegate
    {
        void MoreSelected(List<Equipment> equipments);
    }
}
