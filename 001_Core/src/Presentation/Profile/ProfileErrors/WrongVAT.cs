/*
 * Error type whose ToString returns the fixed key error_VAT, for VAT values.
 */
using Core.Domain.Errors;

namespace Core.Presentation.Profile.ProfileErrors
{
    public class WrongVAT : Error
    {
        private const string _Key = "error_VAT";

        public override string ToString() => _Key;
    }
}
