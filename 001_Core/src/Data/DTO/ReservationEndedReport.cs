/*
 * Describes a reservation-end reply: a status flag, the end checks in EndTripData, the payment
 * provider and an optional price. EndTripData holds nullable geofence and station results plus
 * EndTelemetry's key, engine and charging readings, where null means the key was absent. Errors
 * and Conditions have no key attributes, so they bind by property name.
 */
using Core.Domain.Errors;
using Core.Extensions;
using Core.Presentation.LivePrice;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Core.Data.DTO
{
    public class ReservationEndedReport
    {
        [JsonProperty("status")]
        public bool Status { get; set; }

        [JsonProperty("data")]
        public EndTripData EndTripData { get; set; }

        [JsonProperty("payment_provider")]
        public string PaymentProvider { get; set; }

        [JsonProperty("price")]
        public double? Price { get; set; }

        public List<Error> Errors { get; set; }

        public List<Condition> Conditions { get; set; }
    }

    public class EndTripData
    {
        [JsonProperty("geofence")]
        public bool? Geofence { get; set; }

        [JsonProperty("station")]
        public bool? Station { get; set; }

        [JsonProperty("telemetry")]
        public EndTelemetry EndTelemetry { get; set; }
    }

    public class EndTelemetry
    {
        [JsonProperty("car_key_placed")]
        public bool? CarKeyPlaced { get; set; }

        [JsonProperty("engine_on")]
        public bool? EngineOn { get; set; }

        [JsonProperty("charging")]
        public bool? Charging { get; set; }
    }
}
