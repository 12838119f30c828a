/*
 * Immutable registration state holding one Async<bool?>; the With method makes changes by
 * returning a new instance.
 */
using Core.Domain.Async;
using Core.Domain.Errors;
using Core.Data.DTO;

namespace Core.Domain.Profile.Register
{
    public class RegisterState
    {
        public RegisterState()
        {
            IsRegistered = new Async<bool?>();
        }

        private RegisterState(
            Async<bool?> isRegistered)
        {
            IsRegistered = isRegistered;
        }

        /// <summary>
        /// A null argument means the current value is kept, so With can never set IsRegistered to
        /// null.
        /// </summary>
        public RegisterState With(
            Async<bool?> IsRegistered = null) =>
            new RegisterState(
                isRegistered: IsRegistered ?? this.IsRegistered);
        public Async<bool?> IsRegistered { get; }
    }
}
