/*
 * Defines what the billing profile screen shows: the profile, country and dial-code lists, the VAT
 * prompt, company versus individual fields, and disabling parts of the form.
 */
using Core.Data.DTO;
using Core.Data.DTO.Accounts;
using Core.Domain.Errors;
using Core.Presentation.Base;
using System.Collections.Immutable;


namespace Core.Presentation.Profile.Billing
{
    public interface IBillingView : IView
    {
        void ShowLoading(bool loading);
        void ShowError(Error error);
        void ShowBillingProfile(BillingProfile result);
        void BindCountryCodes(ImmutableList<CountryCode> countryCodes);
        void BindCountryCode(CountryCode dialCode);
        /// <summary>
        /// AskForVat, ShowCompanyFields and ShowIndivifualFields let the presenter switch which
        /// form parts are visible.
        /// </summary>
        void AskForVat();
        void ShowCompanyFields();
        void ShowIndivifualFields();
        /// <summary>
        /// fromBilling tells the view which country field the list is bound to.
        /// </summary>
        void BindCountries(ImmutableList<CountryCode> immutableList, bool fromBilling);
        void DisableBillingView();
        void DisableShippingView();
        void DisablePersonalDetails();
        void DisableVatFields();
        void EnableTaxOfficeLabel();
    }
}
