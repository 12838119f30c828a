/*
 * Shows and edits a user's billing and shipping profile as an Android fragment that acts as the
 * view of BillingPresenter. OnStart resolves the presenter from the Autofac container, attaches
 * this view, and subscribes to every input; OnStop detaches it. The presenter pushes a loaded
 * BillingProfile into ShowBillingProfile. That profile is kept in _savedBilling as the baseline,
 * and its values are copied into BillingChanges. Each later edit writes into BillingChanges and
 * colors its field red when it differs from the baseline or green when it matches. Country and
 * dial-code choices come back from popups through PickerItemSelected, and the save button sends
 * BillingChanges to the presenter.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using Autofac;
using Core.Data.DTO;
using Core.Data.DTO.Accounts;
using Core.Data.Di;
using Core.Domain.Search;
using Core.Extensions;
using Core.Presentation.Profile.Billing;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.CustomViews;
using static QuaroLix.Droid.Base.SingleChoiceType;

namespace QuaroLix.Droid.Profile.Info
{
    public class BillingFragment : ZALNODORFragment, IBillingView, IPickerItemListener
    {
        /// <summary>
        /// Baseline for the red/green comparison in every text handler. It is replaced by
        /// ShowBillingProfile, so before the first load, edits are compared against an empty
        /// profile.
        /// </summary>
        private BillingProfile _savedBilling = new BillingProfile();
        private BillingPresenter _billingPresenter;
        /// <summary>
        /// Entries of the billing_types string array. They feed one adapter that both type spinners
        /// share, so position 0 means the same choice on each spinner.
        /// </summary>
        private string[] _billingTypeList;
        private ScrollView _billingLayout;
        private ProgressBar _billingLoading;
        private Button _billingSave;
        /// <summary>
        /// Unsaved-changes notice. RenderChangedValue shows it and RenderSavedValue hides it, so it
        /// reflects whichever field was rendered last.
        /// </summary>
        private TextView _unsavedBilling;
        private TextView _vatLbl, _taxOfficeLbl;
        
        private ZALNODOREditText 
            _vat, 
            _taxOffice, 
            _phone, 
            _mail;
        /// <summary>
        /// Set once the user picks a dial code in the popup. From then on, BindCountryCode ignores
        /// presenter-supplied codes so they cannot overwrite the user's choice. Nothing shown here
        /// resets it.
        /// </summary>
        private bool _mobileChanged;
        private TextView _countryCode;

        /// <summary>
        /// List from which picker selections are resolved by two-letter code. BindCountryCodes and
        /// BindCountries both overwrite it, so a selection is looked up in the list bound most
        /// recently.
        /// </summary>
        private ImmutableList<CountryCode> _countryCodes = default;

        private Spinner _billingType;
        private TextView 
            _billingFirstNameLabel, 
            _billingMiddleNameLabel, 
            _billingLastNameLabel, 
            _billingCompanyNameLabel,
            _billingCompanyTypeLabel,
            _billingCountry;

        private ZALNODOREditText 
            _billingFirstName, 
            _billingMiddleName, 
            _billingLastName, 
            _billingCompanyName, 
            _billingCompanyType,
            _billingAddress,
            _billingPostcode,
            _billingCity;

        /// <summary>
        /// Tells BindCountry which side a picked country belongs to: true for billing, false for
        /// shipping. It is set in BindCountries before the popup opens.
        /// </summary>
        private bool _fromBilling = default;
        /// <summary>
        /// Country picker popup. PickerItemSelected destroys it and sets it to null after a choice,
        /// so each BindCountries call builds a fresh one.
        /// </summary>
        private PopupFactory _countriesPopup;

        private Spinner _shippingType;
        
        private TextView 
            _shippingFirstNameLabel, 
            _shippingMiddleNameLabel, 
            _shippingLastNameLabel, 
            _shippingCompanyNameLabel,
            _shippingCompanyTypeLabel,
            _shippingCountry;

        private ZALNODOREditText 
            _shippingFirstName, 
            _shippingMiddleName, 
            _shippingLastName, 
            _shippingCompanyName, 
            _shippingCompanyType,
            _shippingAddress,
            _shippingPostcode,
            _shippingCity;

        private ConstraintLayout _shippingCard;
        private AppCompatCheckBox _shippingSameAsBilling;

        /// <summary>
        /// Opacity given to locked controls by the Disable methods. _enabledAlpha restores full
        /// opacity in EnableTaxOfficeLabel.
        /// </summary>
        private readonly float _disabledAlpha = 0.5f;
        private readonly float _enabledAlpha = 1f;

        /// <summary>
        /// Inline VAT prompt. ShowVatView swaps it with the save button, so only one of the two is
        /// visible at a time.
        /// </summary>
        private ConstraintLayout _askForVat;
        private Button _saveVat;
        private ZALNODORTextInputEditText _dialogVat;
        /// <summary>
        /// Dial-code picker popup. It has the same create-on-bind and destroy-on-select lifecycle
        /// as _countriesPopup.
        /// </summary>
        private PopupFactory _countryCodesPopup;

        /// <summary>
        /// Builds the presenter link on every start. The presenter is resolved and attached before
        /// the subscriptions exist, because several handlers call it directly.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            _billingPresenter = Ioc.Container.Resolve<BillingPresenter>();
            _billingPresenter.AttachView(this);
            SetupSubscriptions();
            // Syncs the shipping card with the checkbox's current state, since CheckedChange only
            // fires on later changes.
            RenderShippingForm();
        }

        /// <summary>
        /// Detaches before base.OnStop so the presenter stops addressing this view while it goes
        /// into the stopped state.
        /// </summary>
        public override void OnStop()
        {
            _billingPresenter.DetachView();
            base.OnStop();
        }

        protected override int LayoutResource => Resource.Layout.fragment_billing;
        /// <summary>
        /// Spinner position of the individual entry. ChangeBillingType and ChangeShippingType
        /// compare SelectedItemId against it; for an ArrayAdapter the item id is the position, so 0
        /// means the first array entry.
        /// </summary>
        public int Individual => 0;
        /// <summary>
        /// Accumulates the pending profile update. Text handlers, spinner handlers, pickers and
        /// CreateDefaultBillingProfile all write into it, and SaveClicked passes it to the
        /// presenter.
        /// </summary>
        public BillingProfileToUpdate BillingChanges = new BillingProfileToUpdate();

        /// <summary>
        /// Looks up every widget from the inflated layout and returns the same view. All later
        /// methods rely on these fields being non-null, so this must run before OnStart wires the
        /// subscriptions.
        /// </summary>
        internal override View InitView(View view)
        {
            _askForVat = view.FindViewById<ConstraintLayout>(Resource.Id.ask_for_vat);
            _saveVat = view.FindViewById<Button>(Resource.Id.save_vat);
            _dialogVat = view.FindViewById<ZALNODORTextInputEditText>(Resource.Id.vat_dialog);
            // The VAT prompt starts hidden and is shown only when the presenter calls AskForVat.
            _askForVat.Visibility = ViewStates.Gone;
            _billingTypeList = MainActivity.Resources.GetStringArray(Resource.Array.billing_types);
            _billingLayout = view.FindViewById<ScrollView>(Resource.Id.billing_layout);
            _billingLoading = view.FindViewById<ProgressBar>(Resource.Id.billing_loading);
            _vatLbl = view.FindViewById<TextView>(Resource.Id.vat_lbl);
            _taxOfficeLbl = view.FindViewById<TextView>(Resource.Id.tax_office_lbl);
            _vat = view.FindViewById<ZALNODOREditText>(Resource.Id.vat);
            _taxOffice = view.FindViewById<ZALNODOREditText>(Resource.Id.tax_office);
            _phone = view.FindViewById<ZALNODOREditText>(Resource.Id.phone);
            _countryCode = view.FindViewById<TextView>(Resource.Id.country_code);
            _mail = view.FindViewById<ZALNODOREditText>(Resource.Id.mail);
            _billingType = view.FindViewById<Spinner>(Resource.Id.billing_type);
            // A single adapter instance is assigned to both the billing and the shipping spinner,
            // so both offer the same billing_types entries.
            var adapter = new ArrayAdapter<String>(MainActivity, Resource.Layout.spinner_item, _billingTypeList);
            _billingType.Adapter = adapter;
            _billingFirstNameLabel = view.FindViewById<TextView>(Resource.Id.billing_first_name_label);
            _billingMiddleNameLabel = view.FindViewById<TextView>(Resource.Id.billing_middle_name_label);
            _billingLastNameLabel = view.FindViewById<TextView>(Resource.Id.billing_last_name_label);
            _billingCompanyNameLabel = view.FindViewById<TextView>(Resource.Id.billing_company_name_label);
            _billingCompanyTypeLabel = view.FindViewById<TextView>(Resource.Id.billing_company_type_label);
            _billingFirstName = view.FindViewById<ZALNODOREditText>(Resource.Id.billing_first_name);
            _billingMiddleName = view.FindViewById<ZALNODOREditText>(Resource.Id.billing_middle_name);
            _billingLastName = view.FindViewById<ZALNODOREditText>(Resource.Id.billing_last_name);
            _billingCompanyName = view.FindViewById<ZALNODOREditText>(Resource.Id.billing_company_name);
            _billingCompanyType = view.FindViewById<ZALNODOREditText>(Resource.Id.billing_company_type);
            _billingAddress = view.FindViewById<ZALNODOREditText>(Resource.Id.billing_address);
            _billingPostcode = view.FindViewById<ZALNODOREditText>(Resource.Id.billing_postcode);
            _billingCity = view.FindViewById<ZALNODOREditText>(Resource.Id.billing_city);
            _billingCountry = view.FindViewById<TextView>(Resource.Id.billing_country);
            _shippingType = view.FindViewById<Spinner>(Resource.Id.shipping_type);
            _shippingType.Adapter = adapter;
            _shippingFirstNameLabel = view.FindViewById<TextView>(Resource.Id.shipping_first_name_label);
            _shippingMiddleNameLabel = view.FindViewById<TextView>(Resource.Id.shipping_middle_name_label);
            _shippingLastNameLabel = view.FindViewById<TextView>(Resource.Id.shipping_last_name_label);
            _shippingCompanyNameLabel = view.FindViewById<TextView>(Resource.Id.shipping_company_name_label);
            _shippingCompanyTypeLabel = view.FindViewById<TextView>(Resource.Id.shipping_company_type_label);
            _shippingFirstName = view.FindViewById<ZALNODOREditText>(Resource.Id.shipping_first_name);
            _shippingMiddleName = view.FindViewById<ZALNODOREditText>(Resource.Id.shipping_middle_name);
            _shippingLastName = view.FindViewById<ZALNODOREditText>(Resource.Id.shipping_last_name);
            _shippingCompanyName = view.FindViewById<ZALNODOREditText>(Resource.Id.shipping_company_name);
            _shippingCompanyType = view.FindViewById<ZALNODOREditText>(Resource.Id.shipping_company_type);
            _shippingAddress = view.FindViewById<ZALNODOREditText>(Resource.Id.shipping_address);
            _shippingPostcode = view.FindViewById<ZALNODOREditText>(Resource.Id.shipping_postcode);
            _shippingCity = view.FindViewById<ZALNODOREditText>(Resource.Id.shipping_city);
            _shippingCountry = view.FindViewById<TextView>(Resource.Id.shipping_country);
            _shippingCard = view.FindViewById<ConstraintLayout>(Resource.Id.shipping_card);
            _shippingSameAsBilling = view.FindViewById<AppCompatCheckBox>(Resource.Id.shipping_same_as_billing);
            _billingSave = view.FindViewById<Button>(Resource.Id.btn_billing_save);
            _unsavedBilling = view.FindViewById<TextView>(Resource.Id.unsaved_billing);
            return view;
        }

        /// <summary>
        /// Wires every input to its handler and adds each subscription to Disposables. Each text
        /// handler follows the same pattern: it compares the field with its counterpart in
        /// _savedBilling, colors the field accordingly, and writes the text into BillingChanges.
        /// Because string.Equals(null) is false, a field whose saved value is null always renders
        /// as changed.
        /// </summary>
        private void SetupSubscriptions()
        {
            _saveVat
                .Events()
                .Click
                .Subscribe(_ =>
                {
                    // Sends the text typed in the inline VAT prompt to the presenter. Nothing here
                    // validates it or hides the prompt.
                    _billingPresenter.VatAdded(_dialogVat.Text);
                })
                .DisposeWith(Disposables);
            
            _vat
                .EditTextEvents()
                .TextChanged
                .Subscribe(_ =>
                {
                    // Example: saved Vat "123" and the field is edited to "1234": the texts
                    // differ, so the field turns red and the unsaved notice appears. Deleting the
                    // last character brings back green and hides the notice.
                    if (!_vat.Text.Equals(_savedBilling.Vat))
                        RenderChangedValue(_vat);
                    else
                        RenderSavedValue(_vat);

                    BillingChanges.Vat = _vat.Text;
                })
                .DisposeWith(Disposables);
            
             _taxOffice
                .EditTextEvents()
                .TextChanged
                .Subscribe(_ =>
                {
                    if (!_taxOffice.Text.Equals(_savedBilling.TaxOffice))
                        RenderChangedValue(_taxOffice);
                    else
                        RenderSavedValue(_taxOffice);

                    BillingChanges.TaxOffice = _taxOffice.Text;
                })
                .DisposeWith(Disposables);
            
            _phone
                .EditTextEvents()
                .TextChanged
                .Subscribe(_ =>
                {
                    if (!_phone.Text.Equals(_savedBilling.ContactPhone))
                        RenderChangedValue(_phone);
                    else
                        RenderSavedValue(_phone);

                    BillingChanges.ContactPhone = _phone.Text;
                })
                .DisposeWith(Disposables);
            
            _mail
                .EditTextEvents()
                .TextChanged
                .Subscribe(_ =>
                {
                    if (!_mail.Text.Equals(_savedBilling.ContactEmail))
                        RenderChangedValue(_mail);
                    else
                        RenderSavedValue(_mail);

                    BillingChanges.ContactEmail = _mail.Text;
                })
                .DisposeWith(Disposables);
            
            // Spinner selection switches which name fields are visible and sets
            // BillingCustomerType. Programmatic SetSelection calls from ShowBillingProfile and
            // ShowCompanyFields also go through this handler.
            _billingType
                .Events()
                .ItemSelected
                .Subscribe(_ =>
                {
                    ChangeBillingType();
                })
                .DisposeWith(Disposables);
            
            _billingFirstName
                .EditTextEvents()
                .TextChanged
                .Subscribe(_ =>
                {
                    if (!_billingFirstName.Text.Equals(_savedBilling.BillingFirstName))
                        RenderChangedValue(_billingFirstName);
                    else
                        RenderSavedValue(_billingFirstName);
                    
                    BillingChanges.BillingFirstName = _billingFirstName.Text;
                })
                .DisposeWith(Disposables);
            
            _billingMiddleName
                .EditTextEvents()
                .TextChanged
                .Subscribe(_ =>
                {
                    if (!_billingMiddleName.Text.Equals(_savedBilling.BillingMiddleName))
                        RenderChangedValue(_billingMiddleName);
                    else
                        RenderSavedValue(_billingMiddleName);
                    
                    BillingChanges.BillingMiddleName = _billingMiddleName.Text;
                })
                .DisposeWith(Disposables);
            
            _billingLastName
                .EditTextEvents()
                .TextChanged
                .Subscribe(_ =>
                {
                    if (!_billingLastName.Text.Equals(_savedBilling.BillingLastName))
                        RenderChangedValue(_billingLastName);
                    else
                        RenderSavedValue(_billingLastName);
                    
                    BillingChanges.BillingLastName = _billingLastName.Text;
                })
                .DisposeWith(Disposables);
            
            _billingCompanyName
                .EditTextEvents()
                .TextChanged
                .Subscribe(_ =>
                {
                    if (!_billingCompanyName.Text.Equals(_savedBilling.BillingCompanyName))
                        RenderChangedValue(_billingCompanyName);
                    else
                        RenderSavedValue(_billingCompanyName);
                    
                    BillingChanges.BillingCompanyName = _billingCompanyName.Text;
                })
                .DisposeWith(Disposables);
            
            _billingCompanyType
                .EditTextEvents()
                .TextChanged
                .Subscribe(_ =>
                {
                    if (!_billingCompanyType.Text.Equals(_savedBilling.BillingCompanyType))
                        RenderChangedValue(_billingCompanyType);
                    else
                        RenderSavedValue(_billingCompanyType);
                    
                    BillingChanges.BillingCompanyType = _billingCompanyType.Text;
                })
                .DisposeWith(Disposables);
            
            _billingAddress
                .EditTextEvents()
                .TextChanged
                .Subscribe(_ =>
                {
                    if (!_billingAddress.Text.Equals(_savedBilling.BillingAddress))
                        RenderChangedValue(_billingAddress);
                    else
                        RenderSavedValue(_billingAddress);
                    
                    BillingChanges.BillingAddress = _billingAddress.Text;
                })
                .DisposeWith(Disposables);
            
            _billingPostcode
                .EditTextEvents()
                .TextChanged
                .Subscribe(_ =>
                {
                    if (!_billingPostcode.Text.Equals(_savedBilling.BillingPostCode))
                        RenderChangedValue(_billingPostcode);
                    else
                        RenderSavedValue(_billingPostcode);
                    
                    BillingChanges.BillingPostCode = _billingPostcode.Text;
                })
                .DisposeWith(Disposables);
            
            _billingCity
                .EditTextEvents()
                .TextChanged
                .Subscribe(_ =>
                {
                    // Unlike the other handlers, this one writes BillingChanges before rendering.
                    // The outcome is the same because rendering does not read BillingChanges.
                    BillingChanges.BillingCity = _billingCity.Text;
                    
                    if (!_billingCity.Text.Equals(_savedBilling.BillingCity))
                        RenderChangedValue(_billingCity);
                    else
                        RenderSavedValue(_billingCity);
                })
                .DisposeWith(Disposables);
            
            _billingCountry
                .Events()
                .Click
                .Subscribe(_ =>
                {
                    // True marks the billing side. The shipping country handler below passes
                    // false.
                    _billingPresenter.CountryClicked(true);
                })
                .DisposeWith(Disposables);
            
            _shippingType
                .Events()
                .ItemSelected
                .Subscribe(_ =>
                {
                    ChangeShippingType();
                })
                .DisposeWith(Disposables);

            // Ticking "same as billing" only hides the shipping card. The billing values are
            // copied into the shipping values at save time in SaveClicked, not here.
            _shippingSameAsBilling
                .Events()
                .CheckedChange
                .Subscribe(_ =>
                {
                    RenderShippingForm();
                })
                .DisposeWith(Disposables);
            
            _shippingFirstName
                .EditTextEvents()
                .TextChanged
                .Subscribe(_ =>
                {
                    if (!_shippingFirstName.Text.Equals(_savedBilling.ShippingFirstName))
                        RenderChangedValue(_shippingFirstName);
                    else
                        RenderSavedValue(_shippingFirstName);

                    BillingChanges.ShippingFirstName = _shippingFirstName.Text;
                })
                .DisposeWith(Disposables);
            
            _shippingMiddleName
                .EditTextEvents()
                .TextChanged
                .Subscribe(_ =>
                {
                    if (!_shippingMiddleName.Text.Equals(_savedBilling.ShippingMiddleName))
                        RenderChangedValue(_shippingMiddleName);
                    else
                        RenderSavedValue(_shippingMiddleName);
                    
                    BillingChanges.ShippingMiddleName = _shippingMiddleName.Text;
                })
                .DisposeWith(Disposables);
            
            _shippingLastName
                .EditTextEvents()
                .TextChanged
                .Subscribe(_ =>
                {
                    if (!_shippingLastName.Text.Equals(_savedBilling.ShippingLastName))
                        RenderChangedValue(_shippingLastName);
                    else
                        RenderSavedValue(_shippingLastName);
                    
                    BillingChanges.ShippingLastName = _shippingLastName.Text;
                })
                .DisposeWith(Disposables);
            
            _shippingCompanyName
                .EditTextEvents()
                .TextChanged
                .Subscribe(_ =>
                {
                    if (!_shippingCompanyName.Text.Equals(_savedBilling.ShippingCompanyName))
                        RenderChangedValue(_shippingCompanyName);
                    else
                        RenderSavedValue(_shippingCompanyName);
                    
                    BillingChanges.ShippingCompanyName = _shippingCompanyName.Text;
                })
                .DisposeWith(Disposables);
            
            _shippingCompanyType
                .EditTextEvents()
                .TextChanged
                .Subscribe(_ =>
                {
                    if (!_shippingCompanyType.Text.Equals(_savedBilling.ShippingCompanyType))
                        RenderChangedValue(_shippingCompanyType);
                    else
                        RenderSavedValue(_shippingCompanyType);
                    
                    BillingChanges.ShippingCompanyType = _shippingCompanyType.Text;
                    
                })
                .DisposeWith(Disposables);
            
            _shippingAddress
                .EditTextEvents()
                .TextChanged
                .Subscribe(_ =>
                {
                    if (!_shippingAddress.Text.Equals(_savedBilling.ShippingAddress))
                        RenderChangedValue(_shippingAddress);
                    else
                        RenderSavedValue(_shippingAddress);
                    
                    BillingChanges.ShippingAddress = _shippingAddress.Text;
                })
                .DisposeWith(Disposables);
            
            _shippingPostcode
                .EditTextEvents()
                .TextChanged
                .Subscribe(_ =>
                {
                    if (!_shippingPostcode.Text.Equals(_savedBilling.ShippingPostcode))
                        RenderChangedValue(_shippingPostcode);
                    else
                        RenderSavedValue(_shippingPostcode);
                    
                    BillingChanges.ShippingPostCode = _shippingPostcode.Text;
                })
                .DisposeWith(Disposables);
            
            _shippingCity
                .EditTextEvents()
                .TextChanged
                .Subscribe(_ =>
                {
                    if (!_shippingCity.Text.Equals(_savedBilling.ShippingCity))
                        RenderChangedValue(_shippingCity);
                    else
                        RenderSavedValue(_shippingCity);
                    
                    BillingChanges.ShippingCity = _shippingCity.Text;
                })
                .DisposeWith(Disposables);
            
            _shippingCountry
                .Events()
                .Click
                .Subscribe(_ =>
                {
                    _billingPresenter.CountryClicked(false);
                })
                .DisposeWith(Disposables);
            
            _billingSave
                .Events()
                .Click
                .Subscribe(_ =>
                {
                    SaveClicked();
                })
                .DisposeWith(Disposables);
            
            _countryCode
                .Events()
                .Click
                .Subscribe(_ =>
                {
                    // Asks the presenter for dial codes. Its answer is expected back through
                    // BindCountryCodes, which opens the picker.
                    _billingPresenter.CountryCodesClicked();
                })
                .DisposeWith(Disposables);
        }

        /// <summary>
        /// Finalizes BillingChanges and sends it to the presenter. When shipping mirrors billing,
        /// the shipping customer type, spinner position and every shipping address field are
        /// overwritten from the billing values first. This relies on BillingCustomerType already
        /// having been set by ChangeBillingType or ShowCompanyFields/ShowIndivifualFields.
        /// </summary>
        private void SaveClicked()
        {
            if (_shippingSameAsBilling.Checked)
            {
                // Maps the billing type string onto its shipping counterpart. Example:
                // "billing_individual" becomes "shipping_individual", and any other value becomes
                // "shipping_company".
                BillingChanges.ShippingCustomerType = 
                    BillingChanges.BillingCustomerType
                        .Equals("billing_individual") ? "shipping_individual" : "shipping_company";
                
                // Keeps the hidden shipping spinner in line with the copied type: position 0 for
                // individual, 1 otherwise.
                _shippingType.SetSelection(
                    BillingChanges.BillingCustomerType
                        .Equals("billing_individual") ? 0 : 1);
                BillingChanges.ShippingFirstName = BillingChanges.BillingFirstName;
                BillingChanges.ShippingMiddleName = BillingChanges.BillingMiddleName;
                BillingChanges.ShippingLastName = BillingChanges.BillingLastName;
                BillingChanges.ShippingCompanyName = BillingChanges.BillingCompanyName;
                BillingChanges.ShippingCompanyType = BillingChanges.BillingCompanyType;
                BillingChanges.ShippingAddress = BillingChanges.BillingAddress;
                BillingChanges.ShippingPostCode = BillingChanges.BillingPostCode;
                BillingChanges.ShippingCity = BillingChanges.BillingCity;
                // The country is copied as whatever BillingChanges holds. After a pick that is a
                // two-letter code; after a load it is the raw BillingCountry string.
                BillingChanges.ShippingCountry = BillingChanges.BillingCountry;
            }
                
            _billingPresenter.UpdateBillingProfile(BillingChanges);
        }

        /// <summary>
        /// Translates the billing spinner position into the form layout and the customer-type
        /// string sent on save. Any position other than 0 counts as company.
        /// </summary>
        private void ChangeBillingType()
        {
            if (_billingType.SelectedItemId == Individual)
            {
                ShowBillingAsIndividualOrAsCompany(true);
                BillingChanges.BillingCustomerType = "billing_individual";
            }
            else
            {
                ShowBillingAsIndividualOrAsCompany(false);
                BillingChanges.BillingCustomerType = "billing_company";
            }
        }

        /// <summary>
        /// Shows either the three person-name rows or the two company rows of the billing card and
        /// hides the other set, using Gone so hidden rows take no space.
        /// </summary>
        private void ShowBillingAsIndividualOrAsCompany(bool isIndividual)
        {
            if (isIndividual)
            {
                _billingFirstNameLabel.Visibility = ViewStates.Visible;
                _billingMiddleNameLabel.Visibility = ViewStates.Visible;
                _billingLastNameLabel.Visibility = ViewStates.Visible;
                _billingFirstName.Visibility = ViewStates.Visible;
                _billingMiddleName.Visibility = ViewStates.Visible;
                _billingLastName.Visibility = ViewStates.Visible;
                _billingCompanyNameLabel.Visibility = ViewStates.Gone;
                _billingCompanyTypeLabel.Visibility = ViewStates.Gone;
                _billingCompanyName.Visibility = ViewStates.Gone;
                _billingCompanyType.Visibility = ViewStates.Gone;
            }
            else
            {
                _billingFirstNameLabel.Visibility = ViewStates.Gone;
                _billingMiddleNameLabel.Visibility = ViewStates.Gone;
                _billingLastNameLabel.Visibility = ViewStates.Gone;
                _billingFirstName.Visibility = ViewStates.Gone;
                _billingMiddleName.Visibility = ViewStates.Gone;
                _billingLastName.Visibility = ViewStates.Gone;
                _billingCompanyNameLabel.Visibility = ViewStates.Visible;
                _billingCompanyTypeLabel.Visibility = ViewStates.Visible;
                _billingCompanyName.Visibility = ViewStates.Visible;
                _billingCompanyType.Visibility = ViewStates.Visible;
            }
        }
        
        /// <summary>
        /// Shipping twin of ChangeBillingType. It writes ShippingCustomerType, which SaveClicked
        /// overwrites when shipping mirrors billing.
        /// </summary>
        private void ChangeShippingType()
        {
            if (_shippingType.SelectedItemId == Individual)
            {
                ShowShippingAsIndividualOrAsCompany(true);
                BillingChanges.ShippingCustomerType = "shipping_individual";
            }
            else
            {
                ShowShippingAsIndividualOrAsCompany(false);
                BillingChanges.ShippingCustomerType = "shipping_company";
            }
        }
        
        /// <summary>
        /// Shipping twin of ShowBillingAsIndividualOrAsCompany, applied to the shipping card's
        /// rows.
        /// </summary>
        private void ShowShippingAsIndividualOrAsCompany(bool isIndividual)
        {
            if (isIndividual)
            {
                _shippingFirstNameLabel.Visibility = ViewStates.Visible;
                _shippingMiddleNameLabel.Visibility = ViewStates.Visible;
                _shippingLastNameLabel.Visibility = ViewStates.Visible;
                _shippingFirstName.Visibility = ViewStates.Visible;
                _shippingMiddleName.Visibility = ViewStates.Visible;
                _shippingLastName.Visibility = ViewStates.Visible;
                _shippingCompanyNameLabel.Visibility = ViewStates.Gone;
                _shippingCompanyTypeLabel.Visibility = ViewStates.Gone;
                _shippingCompanyName.Visibility = ViewStates.Gone;
                _shippingCompanyType.Visibility = ViewStates.Gone;
            }
            else
            {
                _shippingFirstNameLabel.Visibility = ViewStates.Gone;
                _shippingMiddleNameLabel.Visibility = ViewStates.Gone;
                _shippingLastNameLabel.Visibility = ViewStates.Gone;
                _shippingFirstName.Visibility = ViewStates.Gone;
                _shippingMiddleName.Visibility = ViewStates.Gone;
                _shippingLastName.Visibility = ViewStates.Gone;
                _shippingCompanyNameLabel.Visibility = ViewStates.Visible;
                _shippingCompanyTypeLabel.Visibility = ViewStates.Visible;
                _shippingCompanyName.Visibility = ViewStates.Visible;
                _shippingCompanyType.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Hides the whole shipping card while shipping mirrors billing.
        /// </summary>
        private void RenderShippingForm()
        {
            _shippingCard.Visibility = _shippingSameAsBilling.Checked ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Loads a fetched profile into the form. The baseline is stored first so that the
        /// TextChanged handlers fired by the assignments below compare against the new values and
        /// render green. Only the name fields matching the account type are filled; the other set
        /// keeps its previous text.
        /// </summary>
        public void ShowBillingProfile(BillingProfile result)
        {
            _savedBilling = result;
            
            // Seeds BillingChanges, so a save without edits sends back the loaded values with
            // nulls turned into empty strings.
            CreateDefaultBillingProfile(result);
            
            //==Billing====================================================
            _vat.Text = result.Vat;
            RenderSavedValue(_vat);
            // VAT stays editable only while the profile has none, so a stored VAT cannot be
            // changed from this form.
            _vat.Enabled = string.IsNullOrEmpty(result.Vat);
            
            _taxOffice.Text = result.TaxOffice ?? string.Empty;
            RenderSavedValue(_taxOffice);

            _phone.Text = result.ContactPhone ?? string.Empty;
            RenderSavedValue(_phone);

            _mail.Text = result.ContactEmail ?? string.Empty;
            RenderSavedValue(_mail);

            // Position 1 is company and 0 is individual. The resulting ItemSelected event also
            // sets BillingCustomerType.
            _billingType.SetSelection(result.IsBillingCompany ? 1 : 0);

            if (!string.IsNullOrEmpty(result.ContactPhoneCodePrefix))
            {
                RenderSavedValue(_countryCode);
                // The prefix is stored without a plus sign and shown with one. Example: prefix
                // "44" is displayed as "+44-". When the prefix is empty, the label keeps whatever
                // text it had.
                _countryCode.Text = "+" + result.ContactPhoneCodePrefix + "-";
            }
            
            if (result.IsBillingCompany)
            {
                _billingCompanyName.Text = result.BillingCompanyName ?? string.Empty;
                RenderSavedValue(_billingCompanyName);
                _billingCompanyType.Text = result.BillingCompanyType ?? string.Empty;
                RenderSavedValue(_billingCompanyType);
            }
            else
            {
                _billingFirstName.Text = result.BillingFirstName ?? string.Empty;
                RenderSavedValue(_billingFirstName);
                _billingMiddleName.Text = result.BillingMiddleName ?? string.Empty;
                RenderSavedValue(_billingMiddleName);
                _billingLastName.Text = result.BillingLastName ?? string.Empty;
                RenderSavedValue(_billingLastName);
            }

            _billingAddress.Text = result.BillingAddress ?? string.Empty;
            RenderSavedValue(_billingAddress);
            _billingPostcode.Text = result.BillingPostCode ?? string.Empty;
            RenderSavedValue(_billingPostcode);
            _billingCity.Text = result.BillingCity ?? string.Empty;
            RenderSavedValue(_billingCity);

            // Prefers the name of the resolved country object and falls back to the raw
            // BillingCountry string. If neither exists, the label is left as it was but still
            // recolored green.
            if (result.CountryBillingCode != null)
            {
                _billingCountry.Text = result.CountryBillingCode.Name;
            }
            else if (!string.IsNullOrEmpty(result.BillingCountry))
            {
                _billingCountry.Text = result.BillingCountry;
            }
            RenderSavedValue(_billingCountry);
            
            //==Shipping====================================================
            _shippingType.SetSelection(result.IsShippingCompany ? 1 : 0);
            // Shipping name fields are filled on the same individual-or-company basis as billing,
            // but keyed on IsShippingCompany.
            if (!result.IsShippingCompany)
            {
                _shippingFirstName.Text = result.ShippingFirstName ?? string.Empty;
                RenderSavedValue(_shippingFirstName);
                _shippingMiddleName.Text = result.ShippingMiddleName ?? string.Empty;
                RenderSavedValue(_shippingMiddleName);
                _shippingLastName.Text = result.ShippingLastName ?? string.Empty;
                RenderSavedValue(_shippingLastName);
            }
            else
            {
                _shippingCompanyName.Text = result.ShippingCompanyName ?? string.Empty;
                RenderSavedValue(_shippingCompanyName);
                _shippingCompanyType.Text = result.ShippingCompanyType ?? string.Empty;
                RenderSavedValue(_shippingCompanyType);
            }

            _shippingAddress.Text = result.ShippingAddress ?? string.Empty;
            RenderSavedValue(_shippingAddress);
            _shippingPostcode.Text = result.ShippingPostcode ?? string.Empty;
            RenderSavedValue(_shippingPostcode);
            _shippingCity.Text = result.ShippingCity ?? string.Empty;
            RenderSavedValue(_shippingCity);

            if (result.CountryShippingCode != null)
            {
                _shippingCountry.Text = result.CountryShippingCode.Name;
            }
            else if (!string.IsNullOrEmpty(result.ShippingCountry))
            {
                _shippingCountry.Text = result.ShippingCountry;
            }
            RenderSavedValue(_shippingCountry);
            
            //==View========================================================
            ShowBillingAsIndividualOrAsCompany(!result.IsBillingCompany);
            // The && binds tighter than ||. Example: a company shipping profile with the checkbox
            // ticked and an individual billing profile gives false || (true && true) = true, so
            // individual rows are shown.
            ShowShippingAsIndividualOrAsCompany(!result.IsShippingCompany ||
                                                _shippingSameAsBilling.Checked && !result.IsBillingCompany);
            // Hides any VAT prompt left from earlier and brings the save button back after a load.
            ShowVatView(false);
        }

        /// <summary>
        /// Copies every editable value of the profile into BillingChanges, turning nulls into empty
        /// strings. Countries are copied only when non-empty, so otherwise the previous country in
        /// BillingChanges stays. Customer types are not set here; the spinner handlers set them.
        /// </summary>
        public void CreateDefaultBillingProfile(BillingProfile result)
        {
            //==Billing====================================================
            BillingChanges.Vat = result.Vat ?? string.Empty;
            BillingChanges.TaxOffice = result.TaxOffice ?? string.Empty;

            BillingChanges.ContactPhone = result.ContactPhone ?? string.Empty;
            BillingChanges.ContactPhoneCodePrefix = result.ContactPhoneCodePrefix ?? string.Empty;
            BillingChanges.ContactEmail = result.ContactEmail ?? string.Empty;

            BillingChanges.BillingFirstName = result.BillingFirstName ?? string.Empty;
            BillingChanges.BillingMiddleName = result.BillingMiddleName ?? string.Empty;
            BillingChanges.BillingLastName = result.BillingLastName ?? string.Empty;
            BillingChanges.BillingCompanyName = result.BillingCompanyName ?? string.Empty;
            BillingChanges.BillingCompanyType = result.BillingCompanyType ?? string.Empty;
            BillingChanges.BillingAddress = result.BillingAddress ?? string.Empty;
            BillingChanges.BillingPostCode = result.BillingPostCode ?? string.Empty;
            BillingChanges.BillingCity = result.BillingCity ?? string.Empty;
            if (!string.IsNullOrEmpty(result.BillingCountry))
            {
                BillingChanges.BillingCountry = result.BillingCountry;
            }

            //==Shipping====================================================
            BillingChanges.ShippingFirstName = result.ShippingFirstName ?? string.Empty;
            BillingChanges.ShippingMiddleName = result.ShippingMiddleName ?? string.Empty;
            BillingChanges.ShippingLastName = result.ShippingLastName ?? string.Empty;
            BillingChanges.ShippingCompanyName = result.ShippingCompanyName ?? string.Empty;
            BillingChanges.ShippingCompanyType = result.ShippingCompanyType ?? string.Empty;
            BillingChanges.ShippingAddress = result.ShippingAddress ?? string.Empty;
            BillingChanges.ShippingPostCode = result.ShippingPostcode ?? string.Empty;
            BillingChanges.ShippingCity = result.ShippingCity ?? string.Empty;
            if (!string.IsNullOrEmpty(result.ShippingCountry))
            {
                BillingChanges.ShippingCountry = result.ShippingCountry;
            }
        }
        
        /// <summary>
        /// Swaps the progress bar and the form, so exactly one of them is visible.
        /// </summary>
        public void ShowLoading(bool loading)
        {
            _billingLoading.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
            _billingLayout.Visibility = loading ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Delegates error display to the hosting activity's dialog.
        /// </summary>
        public void ShowError(Core.Domain.Errors.Error error)
        {
            MainActivity.ShowErrorDialog(error);
        }

        /// <summary>
        /// Discards pending edits through the presenter; this method itself does not touch
        /// BillingChanges or the fields.
        /// </summary>
        public void ClearChanges()
        {
            _billingPresenter.ClearChanges();
        }
        
        /// <summary>
        /// Marks a view as edited: a TextView gets the red color, and the unsaved notice is shown.
        /// The work is posted to the UI thread so callers on other threads can use it.
        /// </summary>
        private void RenderChangedValue(View view)
        {
            MainActivity.RunOnUiThread(() =>
            {
                if (view is TextView textView)
                {
                    textView.SetTextColor(new Color(ContextCompat.GetColor(MainActivity,
                        Resource.Color.color_basic_red)));
                }

                _unsavedBilling.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Marks a view as matching the saved profile: a TextView turns green and the unsaved
        /// notice is hidden, even if other fields still differ.
        /// </summary>
        private void RenderSavedValue(View view)
        {
            MainActivity.RunOnUiThread(() =>
            {
                if (view is TextView textView)
                {
                    textView.SetTextColor(new Color(ContextCompat.GetColor(MainActivity,
                        Resource.Color.color_atlantis_green)));
                }

                _unsavedBilling.Visibility = ViewStates.Gone;
            });
        }

        /// <summary>
        /// Applies a dial code that did not come from the user's own pick. It is skipped once
        /// _mobileChanged is set. One leading plus is stripped before storing. Example: "+44" is
        /// stored as "44" and shown as "+44-".
        /// </summary>
        public void BindCountryCode(CountryCode dialCode)
        {
            if (_mobileChanged) return;
            
            _countryCode.Text = dialCode.DialCode + "-";
            RenderChangedValue(_countryCode);
            BillingChanges.ContactPhoneCodePrefix = dialCode.DialCode;
            if (BillingChanges.ContactPhoneCodePrefix.StartsWith("+"))
            {
                BillingChanges.ContactPhoneCodePrefix = BillingChanges.ContactPhoneCodePrefix.Substring(1);
            }
        }

        /// <summary>
        /// Applies the user's dial-code pick and sets _mobileChanged so later BindCountryCode calls
        /// are ignored. The displayed text uses " -" with a space, unlike BindCountryCode.
        /// </summary>
        public void BindCountryCodeFromUser(CountryCode dialCode)
        {
            _mobileChanged = true;
            _countryCode.Text = dialCode.DialCode + " -";
            RenderChangedValue(_countryCode);
            BillingChanges.ContactPhoneCodePrefix = dialCode.DialCode;
            if (BillingChanges.ContactPhoneCodePrefix.StartsWith("+"))
            {
                BillingChanges.ContactPhoneCodePrefix = BillingChanges.ContactPhoneCodePrefix.Substring(1);
            }
        }

        /// <summary>
        /// Receives popup choices. The item id is matched against CountryTwoLetterCode in
        /// _countryCodes without regard to case, the match is bound, and the popup that produced
        /// the choice is destroyed and cleared.
        /// </summary>
        public void PickerItemSelected(SingleChoiceItem item, SingleChoiceType singleChoiceType)
        {
            if (singleChoiceType == DialCode)
            {
                BindCountryCodeFromUser(
                    _countryCodes.FirstOrDefault(c => c.CountryTwoLetterCode.ToUpper() == item.Id.ToUpper()));
                // Repeats the red marking already applied inside BindCountryCodeFromUser.
                RenderChangedValue(_countryCode);
                _countryCodesPopup?.Destroy();
                _countryCodesPopup = null;
            }
            else if (singleChoiceType == Country)
            {
                BindCountry(_countryCodes.FirstOrDefault(c => 
                    c.CountryTwoLetterCode.ToUpper() == item.Id.ToUpper()));
                _countriesPopup?.Destroy();
                _countriesPopup = null;
            }
        }

        /// <summary>
        /// Shows the country name but stores the two-letter code in BillingChanges. The side is
        /// chosen by _fromBilling from the last BindCountries call.
        /// </summary>
        private void BindCountry(CountryCode countryCode)
        {
            if (_fromBilling)
            {
                _billingCountry.Text = countryCode.Name;
                RenderChangedValue(_billingCountry);
                BillingChanges.BillingCountry = countryCode.CountryTwoLetterCode;
            }
            else
            {
                _shippingCountry.Text = countryCode.Name;
                RenderChangedValue(_shippingCountry);
                BillingChanges.ShippingCountry = countryCode.CountryTwoLetterCode;
            }
        }
        
        /// <summary>
        /// Presenter entry point that replaces the save button with the inline VAT prompt.
        /// </summary>
        public void AskForVat()
        {
            ShowVatView(true);
        }

        private void ShowVatView(bool show)
        {
            _billingSave.Visibility = show ? ViewStates.Gone : ViewStates.Visible;
            _askForVat.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Stores the list even when it is null or empty, then stops without opening a popup.
        /// Otherwise each entry becomes a picker item whose id is the two-letter code and whose
        /// label is the name followed by the dial code. The popup is created with this fragment as
        /// listener.
        /// </summary>
        public void BindCountryCodes(ImmutableList<CountryCode> countryCodes)
        {
            _countryCodes = countryCodes;

            // The ?. after the null check is redundant because the || has already ruled out null.
            if (countryCodes == null || countryCodes?.Count == 0) return;

            var items = new List<SingleChoiceItem>();
            
            foreach (var countryCode in countryCodes)
            {
                items.Add(new SingleChoiceItem(countryCode.CountryTwoLetterCode,
                    countryCode.Name + " " + countryCode.DialCode));
            }

            _countryCodesPopup = new PopupFactory(Context, items, this);
            _countryCodesPopup.Create(DialCode);
        }
        
        /// <summary>
        /// Like BindCountryCodes, but it also records which side asked, and its labels pair each
        /// name with its two-letter code. The popup is opened in Country mode so that
        /// PickerItemSelected routes the choice to BindCountry.
        /// </summary>
        public void BindCountries(ImmutableList<CountryCode> countryCodes, bool fromBilling)
        {
            _countryCodes = countryCodes;
            _fromBilling = fromBilling;

            if (countryCodes == null || countryCodes?.Count == 0) return;

            var items = new List<SingleChoiceItem>();
            
            foreach (var countryCode in countryCodes)
            {
                items.Add(new SingleChoiceItem(countryCode.CountryTwoLetterCode,
                    countryCode.Name + " " + countryCode.CountryTwoLetterCode));
            }

            _countriesPopup = new PopupFactory(Context, items, this);
            _countriesPopup.Create(Country);
        }

        /// <summary>
        /// Locks the billing type, company fields, address and country, and dims them to half
        /// opacity. The individual name fields are not touched by this method.
        /// </summary>
        public void DisableBillingView()
        {
            _billingType.Enabled = false;
            _billingCompanyName.Enabled = false;
            _billingCompanyType.Enabled = false;
            _billingAddress.Enabled = false;
            _billingPostcode.Enabled = false;
            _billingCity.Enabled = false;
            _billingCountry.Enabled = false;
            _billingType.Alpha = _disabledAlpha;
            _billingCompanyName.Alpha = _disabledAlpha;
            _billingCompanyType.Alpha = _disabledAlpha;
            _billingAddress.Alpha = _disabledAlpha;
            _billingPostcode.Alpha = _disabledAlpha;
            _billingCity.Alpha = _disabledAlpha;
            _billingCountry.Alpha = _disabledAlpha;
        }
        
        /// <summary>
        /// Locks the shipping type, company fields, address, country and the same-as-billing
        /// checkbox, dimming each one.
        /// </summary>
        public void DisableShippingView()
        {
            _shippingType.Enabled = false;
            _shippingCompanyName.Enabled = false;
            _shippingCompanyType.Enabled = false;
            _shippingAddress.Enabled = false;
            _shippingPostcode.Enabled = false;
            _shippingCity.Enabled = false;
            _shippingCountry.Enabled = false;
            _shippingSameAsBilling.Enabled = false;
            _shippingType.Alpha = _disabledAlpha;
            _shippingCompanyName.Alpha = _disabledAlpha;
            _shippingCompanyType.Alpha = _disabledAlpha;
            _shippingAddress.Alpha = _disabledAlpha;
            _shippingPostcode.Alpha = _disabledAlpha;
            _shippingCity.Alpha = _disabledAlpha;
            _shippingCountry.Alpha = _disabledAlpha;
            _shippingSameAsBilling.Alpha = _disabledAlpha;
        }

        /// <summary>
        /// Locks and dims VAT, tax office, phone, e-mail and the dial-code selector.
        /// </summary>
        public void DisablePersonalDetails()
        {
            _vat.Enabled = false;
            _taxOffice.Enabled = false;
            _phone.Enabled = false;
            _mail.Enabled = false;
            _countryCode.Enabled = false;
            _vat.Alpha = _disabledAlpha;
            _taxOffice.Alpha = _disabledAlpha;
            _phone.Alpha = _disabledAlpha;
            _mail.Alpha = _disabledAlpha;
            _countryCode.Alpha = _disabledAlpha;
        }

        /// <summary>
        /// Dims and locks VAT and tax office. An empty VAT is replaced by "-" and written into
        /// BillingChanges, so a save sends "-" rather than an empty value.
        /// </summary>
        public void DisableVatFields()
        {
            _vatLbl.Alpha = _disabledAlpha;
            _vat.Alpha = _disabledAlpha;
            if (string.IsNullOrEmpty(_vat.Text))
            {
                _vat.Text = "-";
            }

            _vat.Enabled = false;
            BillingChanges.Vat = _vat.Text;
            _taxOfficeLbl.Alpha = _disabledAlpha;
            _taxOffice.Alpha = _disabledAlpha;
            _taxOffice.Enabled = false;
        }

        /// <summary>
        /// Forces the company layout on both spinners, sets both customer types, then locks the
        /// spinners. Only the billing rows are switched directly; the shipping rows follow from the
        /// spinner's selection event.
        /// </summary>
        public void ShowCompanyFields()
        {
            _billingType.SetSelection(1);
            _shippingType.SetSelection(1);
            ShowBillingAsIndividualOrAsCompany(false);
            BillingChanges.BillingCustomerType = "billing_company";
            BillingChanges.ShippingCustomerType = "shipping_company";
            DisableAccountType();
        }

        /// <summary>
        /// Individual counterpart of ShowCompanyFields, which also locks the VAT fields. Here the
        /// shipping rows are switched directly and the billing rows follow from the spinner's
        /// selection event.
        /// </summary>
        public void ShowIndivifualFields()
        {
            _billingType.SetSelection(0);
            _shippingType.SetSelection(0);
            ShowShippingAsIndividualOrAsCompany(true);
            BillingChanges.BillingCustomerType = "billing_individual";
            BillingChanges.ShippingCustomerType = "shipping_individual";
            DisableVatFields();
            DisableAccountType();
        }
        
        /// <summary>
        /// Dims and disables both type spinners so the account type chosen by the two methods above
        /// cannot be changed.
        /// </summary>
        private void DisableAccountType()
        {
            _billingType.Alpha = _disabledAlpha;
            _billingType.Enabled = false;
            _shippingType.Alpha = _disabledAlpha;
            _shippingType.Enabled = false;
        }
        
        /// <summary>
        /// Dims the VAT field and label and makes tax office fully visible and editable. The VAT
        /// field's Enabled state is left as it is.
        /// </summary>
        public void EnableTaxOfficeLabel()
        {
            _vatLbl.Alpha = _disabledAlpha;
            _vat.Alpha = _disabledAlpha;
            _taxOfficeLbl.Alpha = _enabledAlpha;
            _taxOfficeLbl.Enabled = true;
            _taxOffice.Alpha = _enabledAlpha;
            _taxOffice.Enabled = true;
        }
    }
}
