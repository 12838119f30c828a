/*
 * Models a reservation's JSON cost breakdown as a tree of DTOs. ReservationCost holds total and
 * per-day prices, an extras block, a protection option and details. ReservationCostDetails adds
 * the day count and a TotalDetails for the whole period and another for one day, each with date
 * strings and a ReservationCostAnalysis. The analysis is a flat set of nullable numbers, so any
 * key the server leaves out stays null rather than zero.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Core.Data.DTO
{
    public class ReservationCost
    {
        [JsonProperty("total")]
        public Price Total { get; set; }

        [JsonProperty("day")]
        public Price PerDay { get; set; }

        [JsonProperty("extras")]
        public ExtrasPrice Extras { get; set; }

        [JsonProperty("protection_option")]
        public ProtectionWithPrice ProtectionWithPrice { get; set; }

        [JsonProperty("details")]
        public ReservationCostDetails Details { get; set; }
    }

    /// <summary>
    /// TotalDetails and DayDetails share one type, read from "total" and "day", so the whole period
    /// and a single day use the same analysis shape.
    /// </summary>
    public class ReservationCostDetails
    {
        [JsonProperty("days")]
        public int Days { get; set; }

        [JsonProperty("total")]
        public TotalDetails TotalDetails { get; set; }

        [JsonProperty("day")]
        public TotalDetails DayDetails { get; set; }
    }

    /// <summary>
    /// Start and stop dates are kept as the raw JSON strings and are not parsed here.
    /// </summary>
    public class TotalDetails
    {
        [JsonProperty("start_date")]
        public string StartDate { get; set; }

        [JsonProperty("stop_date")]
        public string StopDate { get; set; }

        [JsonProperty("reservation_cost_analysis")]
        public ReservationCostAnalysis ReservationCostAnalysis { get; set; }
    }

    /// <summary>
    /// Every member is nullable, so readers must check HasValue: a step the server omits reads as
    /// null, which is distinct from an explicit 0.
    /// </summary>
    public class ReservationCostAnalysis
    {
        [JsonProperty("basic")]
        public double? Basic { get; set; }

        [JsonProperty("basic_duration_minutes")]
        public double? BasicDurationMinutes { get; set; }

        [JsonProperty("bonus_minutes_from_registration")]
        public double? BonusMinutesFromRegistration { get; set; }

        [JsonProperty("duration_minutes_after_bonus_minutes")]
        public double? DurationMinutesAfterBonusMinutes { get; set; }

        /// <summary>
        /// This and the next two members are int?, while the other amounts are double?.
        /// </summary>
        [JsonProperty("day_limit_applied")]
        public int? DayLimitApplied { get; set; }

        [JsonProperty("overnight_rate_applied")]
        public int? OverNightRateApplied { get; set; }

        [JsonProperty("min_reservation_charge_applied")]
        public int? MinReservationChargeApplied { get; set; }

        [JsonProperty("excess_minutes_value")]
        public double? ExcessMinutesValue { get; set; }

        [JsonProperty("excess_minutes_cost")]
        public double? ExcellMinutesCost { get; set; }

        [JsonProperty("excess_distance_value")]
        public double? ExcessDistanceValue { get; set; }

        [JsonProperty("excess_distance_cost")]
        public double? ExcessDistanceCost { get; set; }

        /// <summary>
        /// Typed as object, so Newtonsoft.Json stores whatever JSON appears here untyped (a JObject
        /// or JArray for structured values), and readers must inspect or cast it.
        /// </summary>
        [JsonProperty("excess_distance_cost_details")]
        public object ExcessDistanceCostDetails { get; set; }

        [JsonProperty("after_bonus_minutes")]
        public double? AfterBonusMinutes { get; set; }

        [JsonProperty("after_refueling_bonus")]
        public double? AfterRefuelingBonus { get; set; }

        [JsonProperty("refueling_bonus_cost")]
        public double? RefuelingBonusCost { get; set; }

        [JsonProperty("after_discount")]
        public double? AfterDiscount { get; set; }

        [JsonProperty("discount_cost")]
        public double? DiscountCost { get; set; }

        [JsonProperty("after_pay_now_discount")]
        public double? AfterPayNowDiscount { get; set; }

        [JsonProperty("pay_now_discount_cost")]
        public double? PayNowDiscountCost { get; set; }

        [JsonProperty("after_bonus_value")]
        public double? AfterBonusValue { get; set; }

        [JsonProperty("bonus_value_from_registration")]
        public double? BonusValueAfterRegistration { get; set; }

        [JsonProperty("cost_after_lump_sum")]
        public double? CostAfterLumpSum { get; set; }

        [JsonProperty("lump_sum")]
        public double? LumpSum { get; set; }

        [JsonProperty("rental_protection_option")]
        public double? RentalProtectionOption { get; set; }

        [JsonProperty("rental_extras")]
        public double? RentalExtras { get; set; }

        [JsonProperty("driver_age_range_penalty")]
        public double? DriverAgeRangePenalty { get; set; }

        [JsonProperty("driver_license_acquired_range_penalty")]
        public double? DriverLicenseAcquiredRangePenalty { get; set; }

        [JsonProperty("cost_after_parking_cost")]
        public double? CostAfterParkingCost { get; set; }

        [JsonProperty("parking_cost")]
        public double? ParkingCost { get; set; }

        [JsonProperty("zero_cost_charge")]
        public double? ZeroCostCharge { get; set; }

        [JsonProperty("fuel_delta_cost")]
        public double? FuelDeltaCost { get; set; }

        [JsonProperty("vat_cost")]
        public double? VatCost { get; set; }

        [JsonProperty("without_vat")]
        public double? WithoutVat { get; set; }
    }

    /// <summary>
    /// Overall extras Total plus one ExtrasPriceDetail per extra in Data. Data has no preset list,
    /// so it is null when the key is missing.
    /// </summary>
    public class ExtrasPrice
    {
        [JsonProperty("total")]
        public Price Total { get; set; }

        [JsonProperty("data")]
        public List<ExtrasPriceDetail> Data { get; set; }
    }

    /// <summary>
    /// Per-extra line with Min, Max, Default and Count as ints alongside a total and daily Price.
    /// ExtrasDayPrice in ReservationReport.cs repeats these fields but uses plain doubles for the
    /// prices.
    /// </summary>
    public class ExtrasPriceDetail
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
        public Price Total { get; set; }

        [JsonProperty("day")]
        public Price Day { get; set; }
    }

    /// <summary>
    /// Protection option with text fields and its price nested under "price" as a total/day pair.
    /// CostAnalysis.ProtectionCost also uses this type.
    /// </summary>
    public class ProtectionWithPrice
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("details")]
        public string Details { get; set; }

        [JsonProperty("price")]
        public PricingModelProtection Price { get; set; }
    }

    /// <summary>
    /// Total and per-day Price pair for a protection option.
    /// </summary>
    public class PricingModelProtection
    {
        [JsonProperty("total")]
        public Price Total { get; set; }

        [JsonProperty("day")]
        public Price Day { get; set; }

    }
}
