/*
 * Callbacks for the login state, with the user's language when logged in, and for navigating to
 * each tab.
 */
using Core.Data.DTO;

namespace QuaroLix.Droid.TabsApp.Components
{
    public interface IUserLogged
    {
        void UserIsLogged(Language language);
        void UserIsNotLogged();
        void GoToMapRental();
        void GoToMapShare();
        void GoToProfile();
    }
}
