using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Data.DTO
{
    /// <summary>
    /// How a vehicle is charged: by minute, hour or day, or else by discount packages.
    /// </summary>
    public class PricingModel
    {
        [JsonProperty("minute_price")] public Price MinutePrice { get; set; }
        [JsonProperty("hour_price")] public Price HourPrice { get; set; }
        [JsonProperty("day_price")] public Price DayPrice { get; set; }
        [JsonProperty("discount_packages")] public List<DiscountPackage> DiscountPackages { get; set; }
        [JsonProperty("min_reservation_charge")] public Price MinReservationCharge { get; set; }
        /// <summary>
        /// Most days one reservation may last; null or 0 means no limit.
        /// </summary>
        [JsonProperty("day_limit")] public int? DayLimit { get; set; }
        [JsonProperty("max_travel_km")] public int? MaxTravelKm { get; set; }
        [JsonProperty("max_travel_minute")] public int? MaxTravelMinute { get; set; }
        /// <summary>
        /// Price per km past MaxTravelKm.
        /// </summary>
        [JsonProperty("after_n_km")] public Price AfterNKm { get; set; }
        /// <summary>
        /// Price per minute past MaxTravelMinute.
        /// </summary>
        [JsonProperty("after_n_min")] public Price AfterNMin { get; set; }
        [JsonProperty("collision_damage")] public Price CollisionDamage { get; set; }
        [JsonProperty("parking_cost")] public Price ParkingCost { get; set; }
    }

    /// <summary>
    /// A price per minute between two hours of use, with its discount as a fraction.
    /// </summary>
    public class DiscountPackage
    {
        [JsonProperty("start_hour")] public int StartHour { get; set; }
        [JsonProperty("end_hour")] public int EndHour { get; set; }
        [JsonProperty("cost")] public double Cost { get; set; }
        [JsonProperty("discount")] public double Discount { get; set; }
    }
}
