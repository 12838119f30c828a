/*
 * A reducer that maps registration actions to a new RegisterState and changes only IsRegistered,
 * using its LoadingState, ErrorState and ResultState methods. StartRegistration resets everything
 * to a fresh state.
 */
using Core.Domain.Async;
using Core.Domain.Errors;
using Redux;

namespace Core.Domain.Profile.Register
{
    public static class RegisterReducer
    {
        public static RegisterState Reduce(RegisterState previous, IAction action)
        {
            switch (action)
            {
                // ResetError sets the result to false on the existing value instead of building a
                // new RegisterState, unlike StartRegistration.
                case ResetError _:
                    return previous.With(
                        IsRegistered: previous.IsRegistered.ResultState(false));

                case RegistrationRequestLoading loading:
                    return previous.With(
                        IsRegistered: previous.IsRegistered.LoadingState());
                case RegistrationRequestedFromApi requestApi:
                    return previous.With(
                        IsRegistered: previous.IsRegistered.LoadingState());
                case RegistrationRequestFailed failed:
                    
                    return previous.With(IsRegistered: previous.IsRegistered.ErrorState(failed.Error));
                case UserRegistered registered:
                    return previous.With(
                        IsRegistered: previous.IsRegistered.ResultState(true));

                case StartRegistration _:
                    return new RegisterState();
            }
            // Any other action returns the same instance, so subscribers see no change.
            return previous;
        }
    }
}
