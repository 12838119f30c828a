/*
 * Declares one call passing registration form input from a view.
 */
namespace Core.Presentation.Register
{
    public interface IRegisterPresenter
    {
        void RegisterUser(string username, string pass, string confirmPass, string customerType, bool terms, bool wantsBiometrics);
    }
}
