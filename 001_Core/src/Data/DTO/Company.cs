/*
 * JSON data-transfer types for a company's configuration, read and written by Newtonsoft through
 * JsonProperty key names that often differ from the C# names. Company splits the payload into a
 * settings object and an info object. CompanyInfo holds the nested phone, address, bank setup,
 * options, powered-by, URL and mobile objects. BankSetup reaches the Viva values through Details.
 * Brand is a separate small record that none of the other types here refer to.
 */
using System;
using Newtonsoft.Json;

namespace Core.Data.DTO
{
    /// <summary>
    /// Brand carries an id, a name and an icon string from JSON, and no other type in this file
    /// refers to it.
    /// </summary>
    public class Brand {

        [JsonProperty("id")]
      public int Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("icon")]
        public string Icon { get; set; }
    }
    /// <summary>
    /// Top-level company payload with a "settings" object and an "info" object; either property
    /// stays null when its key is absent.
    /// </summary>
    public class Company
    {
        [JsonProperty("settings")]
        public Settings Settings { get; set; }
        [JsonProperty("info")]
        public CompanyInfo Info { get; set; }
    }
    public class CompanyInfo
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("alias")]
        public string Alias { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("tax_office")]
        public string TaxOffice { get; set; }
        [JsonProperty("phone")]
        public Phone Phone { get; set; }
        [JsonProperty("address")]
        public Address Address { get; set; }
        [JsonProperty("currency")]
        public string Currency { get; set; }
        /// <summary>
        /// Locales is kept as one string, and this class does not split it into separate locales.
        /// </summary>
        [JsonProperty("locales")]
        public string Locales { get; set; }
        /// <summary>
        /// Coordinates are plain doubles, so a missing key leaves them at 0 rather than null.
        /// </summary>
        [JsonProperty("latitude")]
        public double Latitude { get; set; }
        [JsonProperty("longitude")]
        public double Longitude { get; set; }
        [JsonProperty("bank_setup")]
        public BankSetup BankSetup { get; set; }
        /// <summary>
        /// The JSON key is "option" in the singular, while the property and its type are named
        /// Options.
        /// </summary>
        [JsonProperty("option")]
        public Options Options { get; set; }
        [JsonProperty("paypal_terms")]
        public string PaypalTerms { get; set; }
        [JsonProperty("powered_by")]
        public PoweredBy PoweredBy { get; set; }
        [JsonProperty("url")]
        public Url Url { get; set; }
        [JsonProperty("mobile")]
        public Mobile Mobile { get; set; }
        /// <summary>
        /// The member and billing required-field lists are each held as a single string, and their
        /// format is not parsed here.
        /// </summary>
        [JsonProperty("member_personal_required_fields")]
        public string MemberPersonalRequiredFields { get; set; }
        [JsonProperty("customer_billing_required_fields")]
        public string CustomerBillingRequiredFields { get; set; }
        [JsonProperty("send_invoice_to")]
        public string SendInvoiceTo { get; set; }
        /// <summary>
        /// A missing boolean key deserializes as false, so RentalSupport and SharingSupport are off
        /// unless the JSON sets them.
        /// </summary>
        [JsonProperty("rental_support")]
        public bool RentalSupport { get; set; }
        [JsonProperty("sharing_support")]
        public bool SharingSupport { get; set; }
        /// <summary>
        /// Updated is a public field, not a property; Newtonsoft still maps it through the
        /// attribute, and it stays a raw string rather than a parsed date.
        /// </summary>
        [JsonProperty("updated")]
        public string Updated;
    }
    public class Phone
    {
        [JsonProperty("code_prefix")]
        public string CodePrefix { get; set; }
        [JsonProperty("code_area")]
        public string CodeArea { get; set; }
        [JsonProperty("number")]
        public string Number { get; set; }
        [JsonProperty("emergency")]
        public string Emergency { get; set; }
    }
    public class Address
    {
        [JsonProperty("street")]
        public string Street { get; set; }
        [JsonProperty("postcode")]
        public string PostCode { get; set; }
        [JsonProperty("city")]
        public string City { get; set; }
        [JsonProperty("country")]
        public string Country { get; set; }
    }
    /// <summary>
    /// Each flag says whether one payment provider is enabled; only Viva has further settings,
    /// under Details.
    /// </summary>
    public class BankSetup
    {
        [JsonProperty("cardlink")]
        public bool Cardlink { get; set; }
        [JsonProperty("viva")]
        public bool Viva { get; set; }

        [JsonProperty("viva_native")]
        public bool VivaNative { get; set; }
        [JsonProperty("paypal")]
        public bool Paypal { get; set; }
        [JsonProperty("paymentexpress")]
        public bool PaymentExpress { get; set; }
        [JsonProperty("details")]
        public Details Details { get; set; }
    }
    public class Options
    {
        [JsonProperty("mass_cancellation")]
        public bool MassCancellation { get; set; }
        [JsonProperty("mass_lock")]
        public bool MassLock { get; set; }
        [JsonProperty("disable_immobilizer_if_reservation")]
        public bool DisableImmobilizerIfReservation { get; set; }
        [JsonProperty("unreserved_vehicle_alert")]
        public bool UnreservedVehicleAlert { get; set; }
        /// <summary>
        /// The property BetteryLevelAlert is bound to the "battery_level_alert" key, so code must
        /// use the property name as it stands.
        /// </summary>
        [JsonProperty("battery_level_alert")]
        public bool BetteryLevelAlert { get; set; }
        [JsonProperty("fuel_level_alert")]
        public bool FuelLevelAlert { get; set; }
        [JsonProperty("force_mobile_app_update")]
        public bool ForceMobileAppUpdate { get; set; }
    }
    public class PoweredBy
    {
        [JsonProperty("powered_by_icon")]
        public string Icon { get; set; }
        [JsonProperty("powered_by_url")]
        public string Url { get; set; }
        [JsonProperty("powered_by_name")]
        public string Name { get; set; }
    }
    public class Url
    {
        [JsonProperty("information")]
        public string Information { get; set; }
        [JsonProperty("terms")]
        public string Terms { get; set; }
        [JsonProperty("privacy")]
        public string Privacy { get; set; }
    }
    public class Mobile
    {
        /// <summary>
        /// These two keys are camelCase ("androidPackageID", "itunesLink") while the version keys
        /// are snake_case, so each attribute string must match the payload exactly.
        /// </summary>
        [JsonProperty("androidPackageID")]
        public string AndroidPackageId { get; set; }
        [JsonProperty("itunesLink")]
        public string iTunesLink { get; set; }
        [JsonProperty("android_version")]
        public string AndroidVersion { get; set; }
        [JsonProperty("ios_version")]
        public string iOSVersion { get; set; }
    }
    public class Details
    {
        [JsonProperty("viva")]
        public Viva Viva { get; set; }
    }
    /// <summary>
    /// Holds the domain, account and tokenization strings found under bank_setup.details.viva.
    /// </summary>
    public class Viva
    {
        [JsonProperty("domain")]
        public string Domain { get; set; }
        [JsonProperty("account")]
        public string Account { get; set; }
        [JsonProperty("tokenization")]
        public string Tokenization { get; set; }
    }
}
