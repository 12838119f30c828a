/*
 * Request bodies for login, registration and PIN verification. Each one is filled by its
 * constructor and serialized with Newtonsoft.Json under the keys in its attributes. The login and
 * registration constructors take ValidatedEmail and ValidatedPassword, so callers must validate
 * first, for example by taking the right side of EmailValidator's result. Their strings are then
 * copied into plain settable properties.
 */
using Core.Domain.ValidationRules;
using Newtonsoft.Json;

namespace Core.Data.DTO
{
    /// <summary>
    /// Login body.
    /// </summary>
    public class LoginCredentials
    {
        public LoginCredentials(ValidatedEmail email, ValidatedPassword password, string token)
        {
            // This dereferences the wrappers, so a null ValidatedEmail or ValidatedPassword throws
            // NullReferenceException here.
            Email = email.Value;
            Password = password.Value;
            // The token is stored as given, null included.
            Token = token;
        }

        [JsonProperty("email")] public string Email { get; set; }
        [JsonProperty("password")] public string Password { get; set; }
        [JsonProperty("token")] public string Token { get; set; }
    }

    /// <summary>
    /// Registration body; the documents are base64 images, null when not given.
    /// </summary>
    public class Credentials
    {
        public Credentials(ValidatedEmail email, ValidatedPassword password, string idFile, string idFileBack,
            string license, string licenseBack, string selfie, string customerType)
        {
            // As in LoginCredentials, a null wrapper throws here. The five document strings and
            // CustomerType are stored unchanged.
            Email = email.Value;
            Password = password.Value;
            IdFile = idFile;
            IdFileBack = idFileBack;
            License = license;
            LicenseBack = licenseBack;
            Selfie = selfie;
            CustomerType = customerType;
        }

        [JsonProperty("email")] public string Email { get; set; }
        [JsonProperty("password")] public string Password { get; set; }
        [JsonProperty("id_file")] public string IdFile { get; set; }
        [JsonProperty("id_file_back")] public string IdFileBack { get; set; }
        [JsonProperty("license")] public string License { get; set; }
        [JsonProperty("license_back")] public string LicenseBack { get; set; }
        [JsonProperty("selfie")] public string Selfie { get; set; }
        [JsonProperty("customer_type")] public string CustomerType { get; set; }
    }

    /// <summary>
    /// Body that verifies a reservation with the member's PIN.
    /// </summary>
    public class PinToVerify
    {
        public PinToVerify(string pin)
        {
            // The PIN is kept as text and is not checked here.
            Pin = pin;
        }

        [JsonProperty("pin")] public string Pin { get; set; }
    }
}
