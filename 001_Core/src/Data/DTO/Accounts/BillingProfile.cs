/*
 * Plain Newtonsoft.Json data holder for a member's billing and shipping details, with no logic of
 * its own. Each property is bound to a snake_case key by its JsonProperty attribute, so
 * deserializing a server answer fills it and serializing writes the same keys back. Billing and
 * shipping keep parallel sets of name, company, address, postcode, city and country fields.
 */
using Newtonsoft.Json;

namespace Core.Data.DTO.Accounts
{
    /// <summary>
    /// Billing data as read from the server; the shared fields use the keys of
    /// BillingProfileToUpdate. The two country codes are filled in by the app.
    /// </summary>
    public class BillingProfile
    {
        [JsonProperty("vat")] public string Vat { get; set; }
        [JsonProperty("tax_office")] public string TaxOffice { get; set; }
        /// <summary>
        /// The C# name differs from its key: ContactPhone is read from and written to phone_number,
        /// and the dialing prefix travels separately in phone_code_prefix.
        /// </summary>
        [JsonProperty("phone_number")] public string ContactPhone { get; set; }
        [JsonProperty("phone_code_prefix")] public string ContactPhoneCodePrefix { get; set; }
        [JsonProperty("contact_email")] public string ContactEmail { get; set; }
        [JsonProperty("billing_first_name")] public string BillingFirstName { get; set; }
        [JsonProperty("billing_middle_name")] public string BillingMiddleName { get; set; }
        [JsonProperty("billing_last_name")] public string BillingLastName { get; set; }
        [JsonProperty("billing_company_name")] public string BillingCompanyName { get; set; }
        [JsonProperty("billing_company_type")] public string BillingCompanyType { get; set; }
        [JsonProperty("billing_address")] public string BillingAddress { get; set; }
        /// <summary>
        /// The casing differs between BillingPostCode here and ShippingPostcode below. Both bind
        /// through their attributes, so renaming either property leaves the JSON keys unchanged.
        /// </summary>
        [JsonProperty("billing_postcode")] public string BillingPostCode { get; set; }
        [JsonProperty("billing_city")] public string BillingCity { get; set; }
        [JsonProperty("billing_country")] public string BillingCountry { get; set; }
        [JsonProperty("shipping_first_name")] public string ShippingFirstName { get; set; }
        [JsonProperty("shipping_middle_name")] public string ShippingMiddleName { get; set; }
        [JsonProperty("shipping_last_name")] public string ShippingLastName { get; set; }
        [JsonProperty("shipping_company_name")] public string ShippingCompanyName { get; set; }
        [JsonProperty("shipping_company_type")] public string ShippingCompanyType { get; set; }
        [JsonProperty("shipping_address")] public string ShippingAddress { get; set; }
        [JsonProperty("shipping_postcode")] public string ShippingPostcode { get; set; }
        [JsonProperty("shipping_city")] public string ShippingCity { get; set; }
        [JsonProperty("shipping_country")] public string ShippingCountry { get; set; }
        /// <summary>
        /// True when the member has no VAT number to give.
        /// </summary>
        [JsonProperty("no_vat")] public bool NoVat { get; set; }
        /// <summary>
        /// True when the VAT number belongs to a company the server knows.
        /// </summary>
        [JsonProperty("known_vat")] public bool KnownVat { get; set; }
        /// <summary>
        /// When a key is missing from the JSON, Newtonsoft leaves these bools at false, so an
        /// absent flag and a false one look the same.
        /// </summary>
        [JsonProperty("is_billing_company")] public bool IsBillingCompany { get; set; }
        [JsonProperty("is_shipping_company")] public bool IsShippingCompany { get; set; }
        /// <summary>
        /// These two are typed as CountryCode rather than string, and they are left at their
        /// default when the key is absent.
        /// </summary>
        [JsonProperty("country_billing_code")] public CountryCode CountryBillingCode { get; set; }
        [JsonProperty("country_shipping_code")] public CountryCode CountryShippingCode { get; set; }
    }
}
