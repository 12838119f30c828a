/*
 * Holds an email string in its own type, without checking it here.
 */
namespace Core.Domain.ValidationRules
{
    public class ValidatedEmail
    {
        public ValidatedEmail(string value)
        {
            Value = value;
        }
        public string Value { get; set; }
    }
}
