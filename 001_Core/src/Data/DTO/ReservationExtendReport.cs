/*
 * Covers extending a reservation. ReservationExtendRequest turns a new stop DateTime into the UTC
 * string sent under "stop_time". ReservationExtendReport reads back the ids, the request and stop
 * times in both UTC and local string form, the status and the prices, and derives State from the
 * Status string.
 */
using Core.Domain;
using static Core.Domain.App.Constants;
using Core.Extensions;
using Newtonsoft.Json;
using System.Globalization;

namespace Core.Data.DTO
{
    public class ReservationExtendReport
    {
        private States _state;

        [JsonProperty("rid")]
        public int ReservationId { get; set; }

        [JsonProperty("vid")]
        public int VehicleId { get; set; }

        [JsonProperty("request_time")]
        public string RequestTime { get; set; }

        [JsonProperty("request_time_local")]
        public string RequestTimeLocal { get; set; }

        [JsonProperty("stop_time")]
        public string StopTime { get; set; }

        [JsonProperty("stop_time_local")]
        public string StopTimeLocal { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("price")]
        public double Price { get; set; }

        [JsonProperty("price_raw")]
        public double PriceRaw { get; set; }

        /// <summary>
        /// Recomputed from Status through ToState on every read, so it follows any later change to
        /// Status.
        /// </summary>
        public States State { get => Status.ToState(); private set => _state = value; }
    }

    public class ReservationExtendRequest
    {
        public ReservationExtendRequest(System.DateTime newDateTime)
        {
            // ToUniversalTime treats Unspecified kinds as local time; for example, local 14:30:45
            // at UTC+2 becomes "T12:30:45.000Z". The milliseconds are the literal 000, and the
            // invariant culture keeps the digits and separators fixed.
            StopTime = newDateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH\\:mm\\:ss.000Z", CultureInfo.InvariantCulture);
        }
        [JsonProperty("stop_time")]
        public string StopTime { get; set; }
    }
}
