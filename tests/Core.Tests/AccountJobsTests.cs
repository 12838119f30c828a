/*
 * Checks the password validator's three-argument form, which takes the current password, the new
 * one and its confirmation: the new password must be 8 to 30 characters and match its
 * confirmation, and a lowercase-only password passes.
 */
using Core.Domain.Errors;
using Core.Domain.ValidationRules;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// The rules of the new password on the security screen.
    /// </summary>
    public class AccountJobsTests
    {
        [Theory]
        [InlineData("short1A", "short1A", typeof(PasswordShouldHaveMinimum8Chars))]
        [InlineData("abcdefghijklmnopqrstuvwxyz12345", "abcdefghijklmnopqrstuvwxyz12345", typeof(PasswordShouldHaveMaximum30Chars))]
        [InlineData("Driver456", "Driver457", typeof(PasswordsMismatch))]
        [InlineData("lowercaseonly", "lowercaseonly", null)]
        public void New_password_needs_8_to_30_characters_and_its_confirmation_but_no_character_classes(string password, string confirm, System.Type expected)
        {
            // Match turns an error into its type and success into null, so a passing case compares
            // null with null; "short1A" has 7 characters and the alphabet plus "12345" has 31.
            var error = PasswordValidator.Validate("Driver123", password, confirm).Match(e => e.GetType(), _ => null);
            Assert.Equal(expected, error);
        }
    }
}
