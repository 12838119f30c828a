/*
 * Checks a PIN change request and, on success, returns both PINs parsed as integers.
 */
using Core.Domain.Errors;

namespace Core.Domain.ValidationRules
{
    public static class PinValidator
    {
        /// <summary>
        /// Checks run in order: current length, new length, match, then parsing the current PIN
        /// before the new one. The length must be exactly 4 characters, but TryParse also accepts a
        /// sign, so "-123" yields -123 and "0042" becomes 42, losing leading zeros.
        /// </summary>
        internal static Either<NotValidPin, (int, int)> Validate(string currentPin, string newPin, string confirmPin)
        {
            if (currentPin.Length != 4)
                return new Either<NotValidPin, (int, int)>(new CurrentPinShouldBeExactly4Characters());
            if (newPin.Length != 4)
                return new Either<NotValidPin, (int, int)>(new NewPinShouldBeExactly4Characters());
            if (newPin != confirmPin)
                return new Either<NotValidPin, (int, int)>(new NewPinDoesNotMatchConfirmationPin());
            
            if (int.TryParse(currentPin, out int currentPinInt))
            {
                if (int.TryParse(newPin, out int newPinInt))
                    return new Either<NotValidPin, (int, int)>((currentPinInt, newPinInt));
                else
                    return new Either<NotValidPin, (int, int)>(new NewPinIsNotAnInteger());
            }
            else
                return new Either<NotValidPin, (int, int)>(new CurrentPinIsNotAnInteger());
        }
    }
}
