/*
 * Actions for the billing profile: loading it, updating it and adding a VAT value. Each load and
 * update is split into requested, failed and succeeded steps.
 */
using Core.Data.DTO.Accounts;
using Core.Domain.Errors;
using Redux;

namespace Core.Domain.Profile.Accounts.Billing
{
    /// <summary>
    /// VAT is get-only and is fixed when the action is built.
    /// </summary>
    public class AddVat : IAction
    {
        public AddVat(string vat)
        {
            VAT = vat;
        }

        public string VAT { get; }
    }

    public class BillingAccountRequested : IAction
    {
        public BillingAccountRequested()
        {

        }
    }

    public class BillingAccountRequestFailed : IAction
    {
        public BillingAccountRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }

    /// <summary>
    /// Only the load success carries data, the whole BillingProfile; the update success has no
    /// payload.
    /// </summary>
    public class BillingAccountRequestSucceeded : IAction
    {

        public BillingAccountRequestSucceeded(BillingProfile billingAccount)
        {
            BillingAccount = billingAccount;
        }

        public BillingProfile BillingAccount { get; set; }
    }

    public class UpdateBillingAccountRequested : IAction
    {
        public UpdateBillingAccountRequested()
        {

        }

    }

    /// <summary>
    /// Update failures have their own type, apart from BillingAccountRequestFailed, so a load error
    /// and an update error stay distinct.
    /// </summary>
    public class UpdateBillingAccountFailed : IAction
    {
        public UpdateBillingAccountFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }

    public class UpdateBillingAccountSucceeded : IAction
    {
        public UpdateBillingAccountSucceeded()
        {

        }

    }

}
