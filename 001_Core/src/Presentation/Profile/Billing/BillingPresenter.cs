/*
 * Runs the billing-profile screen. On start it dispatches a request for the billing profile,
 * subscribes to the profile and country-code streams, and clears any error held in app state. Each
 * profile emission becomes view calls that show the data, ask for a VAT number or lock sections,
 * chosen from the customer type, the NoVat flag and whether the VAT is known. Country values saved
 * in the profile are resolved against the country list already held in shared state, so they stay
 * null until that list has loaded. User actions are turned into dispatched actions or into views
 * of the cached country list.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Core.Data.DTO;
using Core.Data.DTO.Accounts;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Domain.Auth;
using Core.Domain.Profile;
using Core.Domain.Stations;
using Core.Extensions;
using Core.Presentation.Base;

namespace Core.Presentation.Profile.Billing
{
    public class BillingPresenter : BasePresenter<IBillingView>
    {
        /// <summary>
        /// Supplies the customer type and account country code read on each emission, and is handed
        /// to every profile action this presenter dispatches.
        /// </summary>
        private readonly IAccountManager _accountManager;

        private readonly ProfileActionCreator _profileActionCreator;

        private readonly SationsShareActionCreator _stationsActionCreator;

        public BillingPresenter(
            IAccountManager accountManager,
            AppActionCreator appActionCreator,
            ProfileActionCreator profileActionCreator,
            SationsShareActionCreator stationsActionCreator
        ) : base(appActionCreator)
        {
            _accountManager = accountManager;
            _profileActionCreator = profileActionCreator;
            _stationsActionCreator = stationsActionCreator;
        }

        /// <summary>
        /// The profile request and both subscriptions are registered in Disposables, which
        /// ClearChanges later empties.
        /// </summary>
        public override void StartSubscriptions()
        {
            ZALNODORApp.Store.Dispatch(_profileActionCreator.RequestBillingProfile(_accountManager, Disposables));

            ProfileInteractor.BillingProfile.Subscribe(OnBillingProfile).DisposeWith(Disposables);

            ProfileInteractor.CountryCodes.Subscribe(OnCountryCodes).DisposeWith(Disposables);

            ZALNODORApp.Store.Dispatch(AppActionCreator.ResetError);
        }

        public void UpdateBillingProfile(BillingProfileToUpdate updates)
        {
            // Disposables is passed along, so any work the action registers there is disposed by
            // ClearChanges.
            ZALNODORApp.Store.Dispatch(_profileActionCreator.UpdateBillingProfile(updates, _accountManager, Disposables));
        }

        /// <summary>
        /// Handles every billing-profile emission; the loading indicator is updated first so it
        /// follows each emission, even an error.
        /// </summary>
        private void OnBillingProfile(Async<BillingProfile> async)
        {
            View?.ShowLoading(async.Loading);

            string customerType = _accountManager.GetCustomerType();
            // The error branch always returns, so no Result handling runs alongside an error.
            if (async.Error != null)
            {
                // Only this exact error text counts as "no profile yet": a company customer is
                // asked for a VAT and shown company fields, and anyone else gets the VAT fields
                // disabled. Any other error is shown as is.
                if (async.Error.ToString().Equals("No billing or shipping info found"))
                {
                    // The customer-type comparison is exact and case-sensitive, so only "company"
                    // selects the company path.
                    if (!string.IsNullOrEmpty(customerType) && customerType.Equals("company"))
                    {
                        View?.AskForVat();
                        View?.ShowCompanyFields();
                    }
                    else
                    {
                        View?.DisableVatFields();
                    }
                }
                else
                {
                    View?.ShowError(async.Error);
                }

                return;
            }
            
            if (async.Result != null)
            {
                // NoVat false: a company customer with no VAT saved is asked for one, and the
                // method returns before the profile is shown.
                if (async.Result.NoVat == false)
                {
                    if (string.IsNullOrEmpty(async.Result.Vat) && !string.IsNullOrEmpty(customerType) && customerType.Equals("company"))
                    {
                        View?.AskForVat();
                        return;
                    }
                    
                    if (!string.IsNullOrEmpty(async.Result.BillingCountry))
                    {
                        // Replaces the stored country value with its list entry, or null when the
                        // list is not loaded or has no match.
                        async.Result.CountryBillingCode = GetCountryCodeFromProfile(async.Result.BillingCountry);
                    }
                    if (!string.IsNullOrEmpty(async.Result.ShippingCountry))
                    {
                        async.Result.CountryShippingCode = GetCountryCodeFromProfile(async.Result.ShippingCountry);
                    }
                    
                    View?.ShowBillingProfile(async.Result);

                    // Example: a billing company with a known VAT gets the billing view and
                    // personal details disabled, while the shipping view stays editable unless
                    // IsShippingCompany is also set.
                    if (async.Result.IsBillingCompany && async.Result.KnownVat)
                    {
                        View?.DisableBillingView();
                    }

                    if (async.Result.IsShippingCompany && async.Result.KnownVat)
                    {
                        View?.DisableShippingView();
                    }

                    if ((async.Result.IsBillingCompany || async.Result.IsShippingCompany) &&
                        async.Result.KnownVat)
                    {
                        View?.DisablePersonalDetails();
                    }

                    // When either side is a company but the VAT is not known, the tax office label
                    // is enabled instead of locking sections.
                    if ((async.Result.IsBillingCompany || async.Result.IsShippingCompany) &&
                        async.Result.KnownVat == false)
                    {
                        View?.EnableTaxOfficeLabel();
                    }
                }
                else
                {
                    // NoVat true: the same country resolution, display and locking run without
                    // asking for a VAT, and the VAT fields are disabled at the end.
                    if (!string.IsNullOrEmpty(async.Result.BillingCountry))
                    {
                        async.Result.CountryBillingCode = GetCountryCodeFromProfile(async.Result.BillingCountry);
                    }
                    if (!string.IsNullOrEmpty(async.Result.ShippingCountry))
                    {
                        async.Result.CountryShippingCode = GetCountryCodeFromProfile(async.Result.ShippingCountry);
                    }
                    
                    View?.ShowBillingProfile(async.Result);

                    if (async.Result.IsBillingCompany && async.Result.KnownVat)
                    {
                        View?.DisableBillingView();
                    }

                    if (async.Result.IsShippingCompany && async.Result.KnownVat)
                    {
                        View?.DisableShippingView();
                    }

                    if (async.Result.IsBillingCompany || async.Result.IsShippingCompany &&
                        async.Result.KnownVat)
                    {
                        View?.DisablePersonalDetails();
                    }
                    
                    View?.DisableVatFields();
                }
            }
            else if(!string.IsNullOrEmpty(customerType) && customerType.Equals("company"))
            {
                View?.ShowCompanyFields();
            }
            else
            {
                View?.ShowIndivifualFields();
            }
        }

        public void VatAdded(string vat)
        {
            ZALNODORApp.Store.Dispatch(_profileActionCreator.CheckIfVatBelongsToCompany(vat, _accountManager, Disposables));
        }

        /// <summary>
        /// Disposes everything registered in Disposables, including the country-code subscription,
        /// and re-subscribes only to the billing profile; country codes are not subscribed again.
        /// </summary>
        public void ClearChanges()
        {
            Disposables.Clear();

            ProfileInteractor.BillingProfile.Subscribe(OnBillingProfile).DisposeWith(Disposables);
        }
        
        /// <summary>
        /// Pre-selects a dial code from the account's country, only when the list is non-empty, the
        /// account has a country code and the saved profile has no phone prefix.
        /// </summary>
        private void OnCountryCodes(Async<ImmutableList<CountryCode>> async)
        {
            View?.ShowLoading(async.Loading);

            if(async.Error != null)
            {
                View?.ShowError(async.Error);
                return;
            }

            if (async.Result != null && async.Result.Count > 0)
            {
                if (_accountManager.GetCountryCode() != null)
                {
                    if (string.IsNullOrEmpty(ZALNODORApp.Store.GetState()?.ProfileState?.BillingProfile?.Result?.ContactPhoneCodePrefix))
                    {
                        CountryCode countryCode;
                        try
                        {
                            // The account code is upper-cased before comparing, e.g. "de" matches
                            // an entry "DE"; no match yields null and nothing is bound.
                            countryCode = async.Result.ToList().FirstOrDefault(country => !string.IsNullOrEmpty(country?.CountryTwoLetterCode) && country.CountryTwoLetterCode.Equals(_accountManager.GetCountryCode()?.ToUpper()));
                        }
                        catch (Exception)
                        {
                            // If the lookup throws, a placeholder entry with "-" in every field is
                            // bound instead.
                            countryCode = new CountryCode
                            {
                                CountryTwoLetterCode = "-",
                                DialCode = "-",
                                Name = "-"
                            };
                        }

                        if (countryCode != null)
                        {
                            View?.BindCountryCode(countryCode);
                        }
                    }
                }
            }
        }
        
        public void CountryCodesClicked()
        {
            // Uses the cached list when it is non-empty, offering only entries that have a dial
            // code.
            if (ZALNODORApp.Store.GetState()?.ProfileState?.CountryCodes?.Result != null)
            {
                if (ZALNODORApp.Store.GetState()?.ProfileState?.CountryCodes?.Result.Count > 0)
                {
                    View?.BindCountryCodes(ZALNODORApp.Store.GetState()?.ProfileState?.CountryCodes?.Result
                        .Where(code => !string.IsNullOrEmpty(code.DialCode)).ToImmutableList());
                    return;
                }
            }

            // Otherwise only requests the list; the picker is not opened here, and the new list
            // reaches OnCountryCodes, which does not open it either.
            ZALNODORApp.Store.Dispatch(_profileActionCreator.RequestCodes(Disposables));
        }
        
        public void CountryClicked(bool fromBilling = false)
        {
            if (ZALNODORApp.Store.GetState()?.ProfileState?.CountryCodes?.Result != null)
            {
                if (ZALNODORApp.Store.GetState()?.ProfileState?.CountryCodes?.Result.Count > 0)
                {
                    // Offers only entries with a two-letter code and forwards fromBilling to the
                    // view unchanged.
                    View?.BindCountries(ZALNODORApp.Store.GetState()?.ProfileState?.CountryCodes?.Result
                        .Where(code => !string.IsNullOrEmpty(code.CountryTwoLetterCode)).ToImmutableList(), fromBilling);
                    return;
                }
            }

            ZALNODORApp.Store.Dispatch(_profileActionCreator.RequestCodes(Disposables));
        }
        
        /// <summary>
        /// Reads the country list straight from shared state, not from the country-code stream.
        /// Only the key is upper-cased, so "gr" matches "GR" but an entry stored in lower case
        /// never matches; empty list or no match returns null. Callers pass only non-empty keys.
        /// </summary>
        private CountryCode GetCountryCodeFromProfile(string key)
        {
            var countryCodes = ZALNODORApp.Store.GetState()?.ProfileState?.CountryCodes?.Result;
            if (countryCodes != null && countryCodes.Count > 0)
            {
                var countryCode = countryCodes.FirstOrDefault(country => !string.IsNullOrEmpty(country.CountryTwoLetterCode) && country.CountryTwoLetterCode.Equals(key.ToUpper()));
                if (countryCode != null)
                {
                    return countryCode;
                }
            }
            return null;
        }
    }
}
