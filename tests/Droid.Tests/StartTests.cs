using Android.Widget;
using Core.Domain.App;
using QuaroLix.Droid.MapRental;
using QuaroLix.Droid.Splash;
using QuaroLix.Droid.TabsApp;
using Xunit;

namespace Droid.Tests
{
    /// <summary>
    /// From MainActivity through the splash and the company step to the tabs, with the
    /// server's init data in the store; and the retry dialog when the server is down.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void Start_loads_the_company_and_opens_the_tabs_on_the_rental_map()
        {
            var activity = Host.Started();

            Host.WaitFor(() => Host.Find<MapRentalFragment>(activity));
            var company = Host.WaitFor(() => ZALNODORApp.Store.GetState().InitState.Init.Result?.Company);
            Assert.Equal("EUR", company.Info.Currency);
        }

        [Fact]
        public void Login_from_the_user_tab_saves_the_member()
        {
            Host.LoggedIn();
            Assert.Equal("driver@example.com", ZALNODORApp.Store.GetState().ProfileState.User.Result.Email);
        }

        [Fact]
        public void Server_down_shows_the_retry_dialog_and_retry_succeeds_once_it_is_up()
        {
            Host.StopServer();
            var activity = Host.Launch();

            var retry = Host.WaitFor(() => Host.Find<RetryDialogFragment>(activity));
            Assert.Null(Host.Find<TabsAppFragment>(activity));

            Host.StartServer();
            retry.View.FindViewById<Button>(QuaroLix.Droid.Resource.Id.close).Tap();

            Host.WaitFor(() => Host.Find<TabsAppFragment>(activity));
        }
    }
}
