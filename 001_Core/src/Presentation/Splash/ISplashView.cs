/*
 * Declares splash callbacks for navigating to companies, showing or setting up environments, and
 * displaying the user's language.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.Splash
{
    public interface ISplashView : IView
    {
        void NavigateToCompanies();
        void ShowEnvironments();
        void SetupProductionEnvironment();
        void ShowUserLanguage(Language language);
    }
}
