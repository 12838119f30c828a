/*
 * Shapes one reservation-history entry from JSON: nullable ids for the member, customer, vehicle
 * and pricing records, a list of transaction ids, a vehicle summary of image, brand and model
 * strings, and an Information block. Every id is int?, so a missing key reads as null rather than
 * 0. The start time stays an unparsed string.
 */
using Core.Extensions;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Data.DTO
{
    public class ReservationHistory
    {
        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("member_id")]
        public int? MemberId { get; set; }

        [JsonProperty("customer_id")]
        public int? CustomerId { get; set; }

        [JsonProperty("vehicle_id")]
        public int? VehicleId { get; set; }

        [JsonProperty("pricing_model_id")]
        public int? PricingModelId { get; set; }

        [JsonProperty("settings_id")]
        public int? SettingsId { get; set; }

        [JsonProperty("pricing_factor_id")]
        public int? PricingFactorId { get; set; }

        [JsonProperty("penalties_instance_id")]
        public int? PenaltiesInstanceId { get; set; }

        /// <summary>
        /// Preset to an empty list, unlike Reservation.TransactionIds, so an absent key never
        /// leaves it null.
        /// </summary>
        [JsonProperty("transaction_ids")]
        public List<int> TransactionIds { get; set; } = new List<int>();

        [JsonProperty("vehicle")]
        public ReservationHistoryVehicle ReservationHistoryVehicle { get; set; }

        [JsonProperty("information")]
        public Information Information { get; set; }
    }

    public class Information
    {
        [JsonProperty("start_datetime")]
        public string StartDateTime { get; set; }

        [JsonProperty("price")]
        public Price Price { get; set; }
    }

    public class ReservationHistoryVehicle
    {
        [JsonProperty("image")]
        public string Image { get; set; }

        [JsonProperty("brand")]
        public string Brand { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }
    }
}
