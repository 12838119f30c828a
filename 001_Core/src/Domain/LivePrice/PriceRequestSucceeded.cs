/*
 * Carries the ReservationReport built from a live-price response, holding only the returned
 * Reservation.
 */
using Redux;
using Core.Data.DTO;

namespace Core.Domain.LivePrice
{
    public class PriceRequestSucceeded : IAction
    {
        public PriceRequestSucceeded(ReservationReport report)
        {
            Report = report;
        }

        public ReservationReport Report { get; set; }
    }
}
