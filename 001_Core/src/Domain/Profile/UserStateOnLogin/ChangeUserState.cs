/*
 * Action carrying a LoginFrom value, the same type ProfileState keeps in LoginFrom.
 */
using Redux;

namespace Core.Domain.Profile.UserStateOnLogin
{
    public class ChangeUserState : IAction 
    {
        public ChangeUserState(LoginFrom loginFrom)
        {
            LoginFrom = loginFrom;
        }

        public LoginFrom LoginFrom { get; }
    }

}
