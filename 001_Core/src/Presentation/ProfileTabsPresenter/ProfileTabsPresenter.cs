/*
 * Decides whether the profile screen shows its payments tab, by reading one account flag when
 * subscriptions start and passing it to the view.
 */
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Presentation.Base;

namespace Core.Presentation.ProfileTabsPresenter
{
    public class ProfileTabsPresenter : BasePresenter<IProfileTabsView>
    {
        private readonly IAccountManager _accountManager;
        
        public ProfileTabsPresenter(IAccountManager accountManager, AppActionCreator appActionCreator) : base(appActionCreator)
        {
            _accountManager = accountManager;
        }
        
        public override void StartSubscriptions()
        {
            CheckPaymentInfo();
        }
        
        private void CheckPaymentInfo()
        {
            // The value from GetHasPayPass goes to HidePaymentsTab as it is, with no inversion.
            // The null-conditional skips the call when no view is attached.
            View?.HidePaymentsTab(_accountManager.GetHasPayPass());
        }
    }
}
