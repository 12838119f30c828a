/*
 * Holds a user's billing and shipping details as plain strings, each written to and read from JSON
 * by Newtonsoft under the snake_case key in its JsonProperty attribute. Nothing here checks or
 * converts values, so empty, null or malformed text passes through unchanged, and the shipping
 * group repeats the billing group field for field.
 */
using Newtonsoft.Json;

namespace Core.Data.DTO.Accounts
{
    public class BillingProfileToUpdate
    {
        [JsonProperty("vat")] public string Vat { get; set; }
        [JsonProperty("tax_office")] public string TaxOffice { get; set; }
        /// <summary>
        /// The JSON key is phone_number, not a contact_ key: renaming the property keeps the key
        /// unchanged, but editing the attribute changes the serialized name.
        /// </summary>
        [JsonProperty("phone_number")] public string ContactPhone { get; set; }
        [JsonProperty("phone_code_prefix")] public string ContactPhoneCodePrefix { get; set; }
        [JsonProperty("contact_email")] public string ContactEmail { get; set; }
        /// <summary>
        /// Customer and company types are free text, not enums, so any string is written as given.
        /// </summary>
        [JsonProperty("billing_customer_type")] public string BillingCustomerType { get; set; }
        [JsonProperty("billing_first_name")] public string BillingFirstName { get; set; }
        [JsonProperty("billing_middle_name")] public string BillingMiddleName { get; set; }
        [JsonProperty("billing_last_name")] public string BillingLastName { get; set; }
        [JsonProperty("billing_company_name")] public string BillingCompanyName { get; set; }
        [JsonProperty("billing_company_type")] public string BillingCompanyType { get; set; }
        [JsonProperty("billing_address")] public string BillingAddress { get; set; }
        [JsonProperty("billing_postcode")] public string BillingPostCode { get; set; }
        [JsonProperty("billing_city")] public string BillingCity { get; set; }
        [JsonProperty("billing_country")] public string BillingCountry { get; set; }

        /// <summary>
        /// Shipping fields use the same set of keys as billing with a shipping_ prefix, so both
        /// addresses travel in one object and can differ.
        /// </summary>
        [JsonProperty("shipping_customer_type")]
        public string ShippingCustomerType { get; set; }

        [JsonProperty("shipping_first_name")] public string ShippingFirstName { get; set; }
        [JsonProperty("shipping_middle_name")] public string ShippingMiddleName { get; set; }
        [JsonProperty("shipping_last_name")] public string ShippingLastName { get; set; }
        [JsonProperty("shipping_company_name")] public string ShippingCompanyName { get; set; }
        [JsonProperty("shipping_company_type")]
        public string ShippingCompanyType { get; set; }

        [JsonProperty("shipping_address")] public string ShippingAddress { get; set; }
        [JsonProperty("shipping_postcode")] public string ShippingPostCode { get; set; }
        [JsonProperty("shipping_city")] public string ShippingCity { get; set; }
        [JsonProperty("shipping_country")] public string ShippingCountry { get; set; }
    }
}
