/*
 * Checks password strings and wraps the result in an Either that holds either an error object or
 * the accepted value. The three overloads are independent, and none calls another.
 */
using Core.Domain.ValidationRules;
using Core.Domain.Errors;
using System.Text.RegularExpressions;

namespace Core.Domain.ValidationRules
{
    public static class PasswordValidator
    {
        private static string _atLeastOneDigitPattern => "([\\d])";
        private static string _atLeastOneUpperCaseCharPattern => "[A-Z]";
        private static string _atLeastOneSpecialCharPattern => "[-+_!@#$%^&*.,?]";
        /// <summary>
        /// Rules run in order and the first failure wins: empty, under 8, over 30, then one
        /// combined error if a digit, an A–Z capital or a listed symbol is missing. Example:
        /// "Abcdefg1" passes the length checks and has a digit and a capital but no symbol, so it
        /// fails.
        /// </summary>
        public static Either<Error, ValidatedPassword> Validate(string password)
        {
            if (string.IsNullOrEmpty(password)) return new Either<Error, ValidatedPassword>(new EmptyPassword());
            if (password.Length < 8) return new Either<Error, ValidatedPassword>(new PasswordShouldHaveMinimum8Chars());
            if (password.Length > 30) return new Either<Error, ValidatedPassword>(new PasswordShouldHaveMaximum30Chars());
                
            // \d in .NET matches any Unicode decimal digit, while [A-Z] accepts only ASCII
            // capitals.
            var hasDigit = Regex.Match(password, _atLeastOneDigitPattern);
            var hasUpperChar = Regex.Match(password, _atLeastOneUpperCaseCharPattern);
            var hasSpecialChar = Regex.Match(password, _atLeastOneSpecialCharPattern);

            if (!hasDigit.Success || !hasUpperChar.Success || !hasSpecialChar.Success)
                return new Either<Error, ValidatedPassword>(new PasswordShouldContainAtLeastAnUpperCaseNumericOrSpecialCharacter());

            return new Either<Error, ValidatedPassword>(new ValidatedPassword(password));
        }

        /// <summary>
        /// Only an exact, case-sensitive equality check; a null password makes Equals throw.
        /// </summary>
        public static Either<Error, ValidatedPassword> Validate(string password, string confirmPassword)
        {
            if (password.Equals(confirmPassword))
                return new Either<Error, ValidatedPassword>(new ValidatedPassword(password));

            return new Either<Error, ValidatedPassword>(new PasswordsMismatch());
        }
        /// <summary>
        /// Checks only the new password's length and whether it matches the confirmation; the
        /// current password is returned unchanged alongside it. A null newPassword throws.
        /// </summary>
        public static Either<NotValidPassword, (string, string)> Validate(string currentPassword, string newPassword, string confirmPassword)
        {
            if (newPassword.Length < 8) return new Either<NotValidPassword, (string, string)>(new PasswordShouldHaveMinimum8Chars());
            if (newPassword.Length > 30) return new Either<NotValidPassword, (string, string)>(new PasswordShouldHaveMaximum30Chars());

            if (!newPassword.Equals(confirmPassword)) return new Either<NotValidPassword, (string, string)>(new PasswordsMismatch());

            return new Either<NotValidPassword, (string, string)>((currentPassword, newPassword));
        }
    }
}
