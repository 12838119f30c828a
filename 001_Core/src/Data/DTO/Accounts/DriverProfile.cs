/*
 * Holds a driver's name, contact, identity document and licence details as read from JSON.
 * Document images appear only as booleans telling whether each front, back or selfie file exists.
 * Two country-code properties are kept out of JSON entirely and are left for other code to fill.
 */
using System;
using Core.Domain.Search;
using Newtonsoft.Json;

namespace Core.Data.DTO.Accounts
{
    public class DriverProfile
    {
        [JsonProperty("firstname")] public string FirstName { get; set; }
        [JsonProperty("lastname")] public string LastName { get; set; }
        [JsonProperty("phone_number")] public string Phone { get; set; }
        [JsonProperty("phone_code_prefix")] public string PhoneCodePrefix { get; set; }
        [JsonProperty("gender")] public string Gender { get; set; }
        /// <summary>
        /// Has no JsonProperty and no JsonIgnore, so Newtonsoft maps it by its own name,
        /// GenderItem, separately from the gender string above.
        /// </summary>
        public SingleChoiceItem GenderItem { get; set; }
        /// <summary>
        /// Nullable, so a missing or null birth_date gives null instead of DateTime.MinValue.
        /// </summary>
        [JsonProperty("birth_date")] public DateTime? BirthDate { get; set; }
        [JsonProperty("id_number")] public string IdNumber { get; set; }
        [JsonProperty("id_type")] public string IdType { get; set; }
        [JsonProperty("id_issue_country")] public string IdIssueCountry { get; set; }
        [JsonProperty("license_number")] public string LicenseNumber { get; set; }
        [JsonProperty("license_issue_country")] public string LicenseIssueCountry { get; set; }
        /// <summary>
        /// These flags report only whether a file was uploaded; no file content is carried by this
        /// type.
        /// </summary>
        [JsonProperty("id_file_upload")] public bool HasIdFileUploaded { get; set; }
        [JsonProperty("id_file_back_upload")] public bool HasIdFileUploadedBack { get; set; }
        [JsonProperty("license_file_upload")] public bool HasLicenseFileUploaded { get; set; }
        [JsonProperty("license_file_back_upload")] public bool HasLicenseFileUploadedBack { get; set; }
        /// <summary>
        /// validated is kept as a string, not a bool.
        /// </summary>
        [JsonProperty("validated")] public string Validated { get; set; }
        [JsonProperty("selfie")] public bool HasSelfie { get; set; }

        /// <summary>
        /// JsonIgnore keeps both country codes out of serialization, so parsing never sets them.
        /// </summary>
        [JsonIgnore]
        public CountryCode LicenseCountryCode { get; set; }

        [JsonIgnore]
        public CountryCode IdCountryCode { get; set; }
    }
}
