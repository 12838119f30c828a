/*
 * Maps the full reservation JSON, which ReservationReport wraps under a "reservation" key, into
 * Reservation and its nested DTOs: duration, cost analysis, vehicle, vehicle group, member,
 * station locations and damage-image flags. Reservation turns the raw state string into a States
 * value on each read and combines it with the scope to decide whether a rental is active.
 * ReservationId is the outgoing form: it turns an int id into the string sent under "id".
 */
using Core.Domain;
using static Core.Domain.App.Constants;
using Core.Extensions;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Core.Data.DTO
{
    public class ReservationReport
    {
        [JsonProperty("reservation")]
        public Reservation Reservation { get; set; }
    }

    public class Reservation
    {
        private States _state;
        private bool _isActive;

        [JsonProperty("id")]
        public int Id { get; set; }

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

        [JsonProperty("vehiclegroup_id")]
        public int? VehicleGroupId { get; set; }

        /// <summary>
        /// Has no default list, so it is null when the key is absent.
        /// </summary>
        [JsonProperty("transaction_ids")]
        public List<int> TransactionIds { get; set; }

        [JsonProperty("information")]
        public ReservationInformation ReservationInformation { get; set; }

        [JsonProperty("state")]
        public string StateString { get; set; }

        /// <summary>
        /// Recomputed from StateString through ToState on every read.
        /// </summary>
        public States State { get => StateString.ToState(); private set => _state = value; }

        /// <summary>
        /// True only when State is Started or OnTrip and ReservationInformation.Scope equals
        /// "rental". For example, OnTrip with scope "rental" gives true, and Ended with any scope
        /// gives false. Scope is read only after the state check passes, so ReservationInformation
        /// must be non-null whenever the state is Started or OnTrip.
        /// </summary>
        public bool RentalActive { get => (State == States.Started || State == States.OnTrip) && ReservationInformation.Scope.Equals("rental"); private set => _isActive = value; }

        [JsonProperty("updated")]
        public string Updated { get; set; }

        [JsonProperty("created")]
        public string Created { get; set; }

        [JsonProperty("duration")]
        public Duration Duration { get; set; }

        [JsonProperty("extension_allowed")]
        public bool ExtensionAllowed { get; set; }

        [JsonProperty("cost_analysis")]
        public CostAnalysis CostAnalysis { get; set; }

        [JsonProperty("vehicle")]
        public Vehicle ReservedVehicleDetails { get; set; }

        [JsonProperty("vehiclegroup")]
        public VehicleGroup VehicleGroup { get; set; }

        [JsonProperty("member")]
        public Member Member { get; set; }

        [JsonProperty("station_locations")]
        public StationsLocation StationsLocation { get; set; }

        [JsonProperty("damages")]
        public DamagesInfo DamagesInfo { get; set; }
    }

    public class DamagesInfo
    {
        [JsonProperty("images")]
        public DamagesImagesSent DamagesImagesSent { get; set; }
    }

    /// <summary>
    /// Same before/after-unlock flag pair and keys as DamagesImagesSent.
    /// </summary>
    public class CarPartsSent
    {
        [JsonProperty("before_unlock")]
        public bool PartsBeforeUnlockSent { get; set; }

        [JsonProperty("after_unlock")]
        public bool PartsAfterUnlockSent { get; set; }
    }

    /// <summary>
    /// Two flags read from "before_unlock" and "after_unlock", nested under the reservation's
    /// "damages" key.
    /// </summary>
    public class DamagesImagesSent
    {
        [JsonProperty("before_unlock")]
        public bool ImagesBeforeUnlockSent { get; set; }

        [JsonProperty("after_unlock")]
        public bool ImagesAfterUnlockSent { get; set; }
    }



    /// <summary>
    /// Start and stop locations with nullable coordinates, so a missing latitude or longitude reads
    /// as null.
    /// </summary>
    public class StationsLocation
    {
        [JsonProperty("start_location")]
        public LocationDTO StartLocation { get; set; }

        [JsonProperty("stop_location")]
        public LocationDTO StopLocation { get; set; }
    }

    public class LocationDTO
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("latitude")]
        public double? Latitude { get; set; }

        [JsonProperty("longitude")]
        public double? Longitute { get; set; }
    }

    /// <summary>
    /// Cost summary inside a reservation. It reuses ProtectionWithPrice from ReservationCost.cs,
    /// lists per-day extras as ExtrasDayPrice, and holds VAT, net and net-per-day amounts as Price.
    /// </summary>
    public class CostAnalysis
    {
        [JsonProperty("protection_cost")]
        public ProtectionWithPrice ProtectionCost { get; set; }

        [JsonProperty("cost_per_extra_per_day")]
        public List<ExtrasDayPrice> ExtraCosts { get; set; }

        [JsonProperty("vat_cost")]
        public Price VatCost { get; set; }

        [JsonProperty("without_vat")]
        public Price WithoutVat { get; set; }

        [JsonProperty("without_vat_day")]
        public Price WithoutVatDay { get; set; }
    }

    /// <summary>
    /// Mirrors ExtrasPriceDetail, but Total and Day are plain doubles, so the JSON must carry
    /// numbers there rather than price objects.
    /// </summary>
    public class ExtrasDayPrice
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("toggle")]
        public int Toggle { get; set; }

        [JsonProperty("min")]
        public int Min { get; set; }

        [JsonProperty("max")]
        public int Max { get; set; }

        [JsonProperty("defaul")]
        public int Default { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("total")]
        public double Total { get; set; }

        [JsonProperty("day")]
        public double Day { get; set; }
    }

    public class ReservationId
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Stores the id as its string form, so id 42 serializes as {"id":"42"}.
        /// </summary>
        public ReservationId(int id)
        {
            Id = id.ToString();
        }
    }
}
