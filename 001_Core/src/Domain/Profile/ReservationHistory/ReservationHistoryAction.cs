/*
 * Internal Redux actions for the outcome of loading reservation history: a failure that carries an
 * Error and a success that carries the results as an IEnumerable of ReservationHistory DTOs.
 */
using Core.Data.DTO;
using Core.Domain.Errors;
using Redux;
using System.Collections.Generic;

namespace Core.Domain.Profile.ReservationHistory
{
    class ReservationHistoryRequestFailed : IAction
    {
        public ReservationHistoryRequestFailed(Core.Domain.Errors.Error error)
        {
            this.Error = error;
        }

        public Error Error { get; }
    }

    class ReservationHistoryRequestSucceeded : IAction
    {
        public ReservationHistoryRequestSucceeded(IEnumerable<Core.Data.DTO.ReservationHistory> results)
        {
            this.ReservationHistory = results;
        }

        /// <summary>
        /// Stores the IEnumerable as it was passed in, so a lazy sequence would be evaluated again
        /// on each enumeration.
        /// </summary>
        public IEnumerable<Core.Data.DTO.ReservationHistory> ReservationHistory { get; }
    }
}
