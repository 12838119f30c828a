using System.Text.RegularExpressions;
using Core.Domain.Errors;

namespace Core.Domain.ValidationRules
{
    public static class EmailValidator
    {
        private static string _emailPattern => "^[^@\\s]+@[^@\\s]+\\.[^@\\s]+$";

        /// <summary>
        /// An empty address, or one without a single @ followed by a dotted domain, gives
        /// NotValidEmail carrying the text as typed.
        /// </summary>
        public static Either<Error, ValidatedEmail> Validate(string email)
        {
            if (string.IsNullOrEmpty(email) || !Regex.IsMatch(email, _emailPattern))
                return new Either<Error, ValidatedEmail>(new NotValidEmail(email));

            return new Either<Error, ValidatedEmail>(new ValidatedEmail(email));
        }
    }
}
