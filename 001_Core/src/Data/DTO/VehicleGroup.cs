using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Data.DTO
{
    /// <summary>
    /// A rental vehicle category, with its prices, extras and protection options.
    /// </summary>
    public class VehicleGroup
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("information")] public VehicleGroupInformation Information { get; set; }
        [JsonProperty("pricing_model")] public PricingModel PricingModel { get; set; }
        /// <summary>
        /// Cost of the searched rental period.
        /// </summary>
        [JsonProperty("total_cost")] public Price TotalCost { get; set; }
        [JsonProperty("extras")] public List<ExtrasInVehicleGroup> Extras { get; set; }
        /// <summary>
        /// The first one is the default choice.
        /// </summary>
        [JsonProperty("protections")] public List<Protection> Protections { get; set; }
        [JsonProperty("equipments")] public List<Equipment> Equipments { get; set; }
    }

    public class VehicleGroupInformation
    {
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("fuel_type")] public string FuelType { get; set; }
        [JsonProperty("gear_box")] public string GearBox { get; set; }
        [JsonProperty("passenger_seats")] public int? PassengerSeats { get; set; }
        [JsonProperty("suitcases_seats")] public int? SuitcasesSeats { get; set; }
        /// <summary>
        /// Fraction off for paying now; null when the group offers no pay-now.
        /// </summary>
        [JsonProperty("pay_now_discount")] public double? PayNowDiscount { get; set; }
        [JsonProperty("driver")] public VehicleGroupDriver Driver { get; set; }
    }

    /// <summary>
    /// What the group asks of its driver.
    /// </summary>
    public class VehicleGroupDriver
    {
        [JsonProperty("min_age")] public int? MinAge { get; set; }
        [JsonProperty("min_licensed_years")] public int? MinLicensedYears { get; set; }
    }

    /// <summary>
    /// An extra that can be added to a rental; Count is how many the member chose.
    /// </summary>
    public class ExtrasInVehicleGroup
    {
        [JsonProperty("id")] public int? Id { get; set; }
        [JsonProperty("alias")] public string Alias { get; set; }
        [JsonProperty("default")] public int? Default { get; set; }
        [JsonProperty("fee")] public double? Fee { get; set; }
        [JsonProperty("max")] public int? Max { get; set; }
        [JsonProperty("min")] public int? Min { get; set; }
        /// <summary>
        /// True for an on/off extra, otherwise a count between Min and Max.
        /// </summary>
        [JsonProperty("toggle")] public bool? Toggle { get; set; }
        [JsonProperty("count")] public int Count { get; set; }
    }

    public class Protection
    {
        [JsonProperty("id")] public int? Id { get; set; }
        [JsonProperty("cpid")] public int? Cpid { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("details")] public string Details { get; set; }
        [JsonProperty("price")] public Price Price { get; set; }
    }
}
