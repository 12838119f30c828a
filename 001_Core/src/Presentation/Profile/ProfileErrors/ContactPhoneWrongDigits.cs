/*
 * Error type whose ToString returns the fixed key error_phone_digits, for wrong phone digits.
 */
using Core.Domain.Errors;

namespace Core.Presentation.Profile.ProfileErrors
{
    internal class ContactPhoneWrongDigits : Error
    {
        private const string _Key = "error_phone_digits";

        public override string ToString() => _Key;
    }
}
