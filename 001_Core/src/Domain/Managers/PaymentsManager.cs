/*
 * Stores the injected account manager in a read-only field and exposes no other members.
 */
using Core.Data.Network;
using Core.Domain.Auth;

namespace Core.Domain.Managers
{
    public class PaymentsManager
    {
        private readonly IAccountManager _accountManager;

        public PaymentsManager(IAccountManager accountManager)
        {
            _accountManager = accountManager;
        }
    }
}
