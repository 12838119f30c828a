/*
 * Holds a password string that PasswordValidator returns after its checks pass.
 */
namespace Core.Domain.ValidationRules
{
    public class ValidatedPassword
    {
        public ValidatedPassword(string value)
        {
            Value = value;
        }
        public string Value { get; set; }
    }
}
