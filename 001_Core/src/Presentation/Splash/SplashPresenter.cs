using Core.Data.Di;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Extensions;
using Core.Presentation.Base;

namespace Core.Presentation.Splash
{
    /// <summary>
    /// Start screen presenter: sets up the server environment, applies the stored language and
    /// moves on to the companies screen.
    /// </summary>
    public class SplashPresenter : BasePresenter<ISplashView>
    {
        private readonly IAccountManager _accountManager;

        public SplashPresenter(IAccountManager accountManager, AppActionCreator appActionCreator) : base(appActionCreator)
        {
            _accountManager = accountManager;
        }

        /// <summary>
        /// Set when the environment was already chosen before the view attached again.
        /// </summary>
        public bool FromEnvironment { get; set; }

        /// <summary>
        /// Without a chosen environment the view sets up production first; it calls back
        /// SetEnvironment before this goes on.
        /// </summary>
        public override void StartSubscriptions()
        {
            if (!FromEnvironment)
                View?.SetupProductionEnvironment();

            View?.ShowUserLanguage(_accountManager.GetUserLanguage().ToLanguage());
            View?.NavigateToCompanies();
        }

        public void SetEnvironment(IPlatformRegistration platformRegistration)
        {
            ApplyEnvironment(platformRegistration);
        }

        /// <summary>
        /// Points the app at the registration's server. A different address rebuilds the container,
        /// so the API, the store and the rest are created anew for that server.
        /// </summary>
        internal static void ApplyEnvironment(IPlatformRegistration platformRegistration)
        {
            if (Ioc.Container != null && platformRegistration.BaseUrl == Constants.CurrentAddress)
                return;

            Constants.CurrentAddress = platformRegistration.BaseUrl;
            Ioc.Container = Ioc.RegisterCommonDependencies(platformRegistration, true).Build();
        }
    }
}
