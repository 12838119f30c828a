/*
 * Outgoing driver profile fields, all as strings under snake_case keys, including birth date and
 * the document and selfie files. Its keys differ from DriverProfile's, such as first_name against
 * firstname, so the two types do not serialize to the same JSON.
 */
using Newtonsoft.Json;

namespace Core.Data.DTO.Accounts
{
    public class DriverProfileToUpdate
    {
        [JsonProperty("first_name")] public string FirstName { get; set; }
        [JsonProperty("last_name")] public string LastName { get; set; }
        [JsonProperty("phone_number")] public string Phone { get; set; }
        [JsonProperty("phone_code_prefix")] public string PhoneCodePrefix { get; set; }
        [JsonProperty("gender")] public string Gender { get; set; }
        /// <summary>
        /// Birth date is a string here, so its format is whatever the caller puts in.
        /// </summary>
        [JsonProperty("birth_date")] public string BirthDate { get; set; }
        [JsonProperty("id_number")] public string IdNumber { get; set; }
        [JsonProperty("id_type")] public string IdType { get; set; }
        [JsonProperty("id_issue_country")] public string IdIssueCountry { get; set; }
        [JsonProperty("license_number")] public string LicenseNumber { get; set; }
        [JsonProperty("license_issue_country")] public string LicenseIssueCountry { get; set; }
        /// <summary>
        /// Document files are carried as strings in the payload, where DriverProfile only has
        /// booleans.
        /// </summary>
        [JsonProperty("id_card_file")] public string IdFile { get; set; }
        [JsonProperty("id_card_file_back")] public string IdFileBack { get; set; }
        [JsonProperty("driver_license_file")] public string LicenseFile { get; set; }
        [JsonProperty("driver_license_file_back")] public string LicenseFileBack { get; set; }
        [JsonProperty("selfie")] public string Selfie { get; set; }
        /// <summary>
        /// JsonIgnore keeps this value out of the payload.
        /// </summary>
        [JsonIgnore]
        public string CountryCode { get; set; }
    }
}
