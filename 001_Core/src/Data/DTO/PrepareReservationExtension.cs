/*
 * Bundles a reservation chosen for extension with its requested new stop date; both values are
 * fixed at construction.
 */
using System;
using Newtonsoft.Json;

namespace Core.Data.DTO
{
    public class PrepareReservationExtension
    {
        public PrepareReservationExtension(DateTime newStopDate, Reservation reservation)
        {
            NewStopDate = newStopDate;
            SelectedReservation = reservation;
        }
        public PrepareReservationExtension(Reservation reservation)
        {
            SelectedReservation = reservation;
        }
        /// <summary>
        /// With no arguments, SelectedReservation is a new Reservation whose Id is -1; NewStopDate
        /// stays default(DateTime) here and in the one-argument constructor.
        /// </summary>
        public PrepareReservationExtension()
        {
            SelectedReservation = new Reservation() { Id=-1 };
        }
        public DateTime NewStopDate { get; }
        public Reservation SelectedReservation { get; }
    }
}
