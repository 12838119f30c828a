/*
 * Shows a driver's profile in an Android fragment and lets the user edit it, with a
 * DriverPresenter taken from the Autofac container doing the loading and saving. InitView looks up
 * the views, and OnViewCreated attaches the presenter. OnStart then wires Rx subscriptions that
 * turn clicks and focus losses into edits of the shared DriverChanges object or into presenter
 * calls. The presenter calls back through ShowDriverProfile, the Bind methods and the
 * SetImageURLOf methods, which fill both the views and DriverChanges. Text colour marks each field
 * as changed or saved, and the unsaved banner follows the same state. The save button sends the
 * whole DriverChanges object to UpdateDriverProfile.
 */
using System;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Autofac;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.Camera;
using QuaroLix.Droid.Camera.Interfaces;
using QuaroLix.Droid.Interactors;
using Core.Data.Di;
using Core.Data.DTO.Accounts;
using Core.Extensions;
using Core.Presentation.Profile.Driver;
using Core.Domain.Search;
using Object = Java.Lang.Object;
using Core.Data.DTO;

namespace QuaroLix.Droid.Profile.Info
{
    /// <summary>
    /// Plays three roles: the view the presenter drives (IDriverView), the listener for the
    /// single-choice popups (IPickerItemListener), and the selfie callback for CameraFragment
    /// (ICamera).
    /// </summary>
    public class DriverFragment : ZALNODORFragment, IDriverView, IPickerItemListener, ICamera
    {
        /// <summary>
        /// Entries for the ID-type spinner, read from a string array resource. Position 0 stands
        /// for "identity" and any other position for "passport" (see the ItemSelected subscription
        /// and ShowDriverProfile).
        /// </summary>
        private string[] _idTypesList;
        private ScrollView _driverLayout;
        private ProgressBar _driverLoading;
        private TextView _gender;
        private DriverPresenter _driverPresenter;
        private Spinner _idType;
        private EditText _firstName;
        private EditText _lastName;
        private EditText _mobile;
        private EditText _licence;
        private EditText _idNumber;
        private TextView _countryCode;
        private TextView _licenseCountryIssue;
        private TextView _idCountryIssue;
        private TextView _dob;
        private TextView _unsavedDriver;
        private TextView _uploadIdFront;
        private TextView _uploadIdBack;
        private TextView _uploadLicenceFront;
        private TextView _uploadLicenceBack;
        private TextView _driverSave;
        private TextView _takeSelfie;

        /// <summary>
        /// Cached pick-or-take dialog. ImageOptionSelected sets it back to null, so the next
        /// request builds a fresh one.
        /// </summary>
        private AndroidX.AppCompat.App.AlertDialog _photoDialog;
        /// <summary>
        /// Records which date the open picker is for, so FetchDobFromDialog knows where to write
        /// the result. Only DateBirth is handled.
        /// </summary>
        private DateField _dateField;
        /// <summary>
        /// Dial-code list from BindCountryCodes. PickerItemSelected uses it to map a picked item's
        /// two-letter Id back to its CountryCode.
        /// </summary>
        private ImmutableList<CountryCode> _countryCodes;
        private PopupFactory _countryCodesPopup;
        private List<SingleChoiceItem> _genders;
        private PopupFactory _gendersPopup;
        private ImmutableList<CountryCode> _countryLicenseCodes;
        private PopupFactory _countrLicenseyCodesPopup;
        private PopupFactory _countryIdCodesPopup;
        
        /// <summary>
        /// Pending edits sent on save. CreateDefaultDriverProfile seeds it with the server values,
        /// so a save resends unchanged fields along with the edited ones.
        /// </summary>
        public DriverProfileToUpdate DriverChanges = new DriverProfileToUpdate();
        /// <summary>
        /// Starting date for the birth-date picker. It defaults to 18 years before the current day
        /// until a profile with a birth date replaces it.
        /// </summary>
        public DateTime BirthDate = DateTime.Now.Date.AddYears(-18);
        /// <summary>
        /// Set once the user picks a dial code; after that BindCountryCode ignores the presenter's
        /// default so it can't overwrite the user's choice.
        /// </summary>
        private bool _mobileChanged;
        /// <summary>
        /// Same guard for the ID issuing country against BindIdCountryCode.
        /// </summary>
        private bool _countryIdChanged;
        /// <summary>
        /// Same guard for the licence issuing country against BindLicenseCountryCode.
        /// </summary>
        private bool _countryLicencseChanged;

        /// <summary>
        /// The presenter is resolved and attached each time the view is created, and OnDestroyView
        /// detaches it.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _driverPresenter = Core.Data.Di.Ioc.Container
                .Resolve<DriverPresenter>();
            _driverPresenter.AttachView(this);
        }

        public override void OnStart()
        {
            base.OnStart();

            // The subscriptions dereference the view fields, so InitView must already have filled
            // them by the time OnStart runs.
            SetupSubscriptions();
        }
        
        public override void OnDestroyView()
        {
            // Detaching before the base teardown stops the presenter from calling back into views
            // that are being destroyed.
            _driverPresenter.DetachView();

            base.OnDestroyView();
        }
        
        private void SetupSubscriptions()
        {
            // Each subscription goes into Disposables, so its event handler is removed when that
            // collection is disposed.
            Observable.FromEventPattern(
                    handler => _takeSelfie.Click += handler,
                    handler => _takeSelfie.Click -= handler)
                .Subscribe(_ =>
                {
                    ShowSelfieCamera();
                }).DisposeWith(Disposables);

            // FocusChange fires both when the field gains focus and when it loses it. The Where
            // filter keeps only the losses, so the typed text is copied into DriverChanges when
            // the user leaves the field. The field is marked changed even if the text is the same
            // as before.
            Observable.FromEventPattern<View.FocusChangeEventArgs>(
                    handler => _firstName.FocusChange += handler,
                    handler => _firstName.FocusChange -= handler).Where(_ => !_firstName.HasFocus)
                .Subscribe(_ =>
                {
                    DriverChanges.FirstName = _firstName.Text;
                    RenderChangedValue(_firstName);
                }).DisposeWith(Disposables);

            Observable.FromEventPattern<View.FocusChangeEventArgs>(
                    handler => _lastName.FocusChange += handler,
                    handler => _lastName.FocusChange -= handler).Where(_ => !_lastName.HasFocus)
                .Subscribe(_ =>
                {
                    DriverChanges.LastName = _lastName.Text;
                    RenderChangedValue(_lastName);
                }).DisposeWith(Disposables);

            Observable.FromEventPattern<View.FocusChangeEventArgs>(
                    handler => _mobile.FocusChange += handler,
                    handler => _mobile.FocusChange -= handler).Where(_ => !_mobile.HasFocus)
                .Subscribe(_ =>
                {
                    DriverChanges.Phone = _mobile.Text;
                    RenderChangedValue(_mobile);
                }).DisposeWith(Disposables);

            Observable.FromEventPattern<View.FocusChangeEventArgs>(
                    handler => _licence.FocusChange += handler,
                    handler => _licence.FocusChange -= handler).Where(_ => !_licence.HasFocus)
                .Subscribe(_ =>
                {
                    DriverChanges.LicenseNumber = _licence.Text;
                    RenderChangedValue(_licence);
                }).DisposeWith(Disposables);

            Observable.FromEventPattern<View.FocusChangeEventArgs>(
                    handler => _idNumber.FocusChange += handler,
                    handler => _idNumber.FocusChange -= handler).Where(_ => !_idNumber.HasFocus)
                .Subscribe(_ =>
                {
                    DriverChanges.IdNumber = _idNumber.Text;
                    RenderChangedValue(_idNumber);
                }).DisposeWith(Disposables);

            // Opens the date picker for the birth date. The picked value comes back through
            // FetchDobFromDialog.
            Observable.FromEventPattern(
                    handler => _dob.Click += handler,
                    handler => _dob.Click -= handler)
                .Subscribe(_ =>
                {
                    RenderDatePicker(DateField.DateBirth);
                }).DisposeWith(Disposables);

            // The presenter decides what to load; the dial-code popup appears when it calls
            // BindCountryCodes.
            Observable.FromEventPattern(
                    handler => _countryCode.Click += handler,
                    handler => _countryCode.Click -= handler)
                .Subscribe(_ =>
                {
                    _driverPresenter.CountryCodesClicked();
                }).DisposeWith(Disposables);

            // Does nothing until BindGenders has supplied a non-empty list.
            Observable.FromEventPattern(
                    handler => _gender.Click += handler,
                    handler => _gender.Click -= handler)
                .Subscribe(_ =>
                {
                    ShowGenders();
                }).DisposeWith(Disposables);

            // ArrayAdapter uses the position as the item id, so the first spinner entry maps to
            // "identity" and every other entry maps to "passport".
            Observable.FromEventPattern<AdapterView.ItemSelectedEventArgs>(
                    handler => _idType.ItemSelected += handler,
                    handler => _idType.ItemSelected -= handler)
                .Subscribe(_ =>
                {
                    DriverChanges.IdType = _idType.SelectedItemId == 0 ? "identity" : "passport";
                }).DisposeWith(Disposables);

            Observable.FromEventPattern(
                    handler => _uploadIdFront.Click += handler,
                    handler => _uploadIdFront.Click -= handler)
                .Subscribe(_ =>
                {
                    _driverPresenter.UploadIdClicked();
                }).DisposeWith(Disposables);
            
            Observable.FromEventPattern(
                    handler => _uploadIdBack.Click += handler,
                    handler => _uploadIdBack.Click -= handler)
                .Subscribe(_ =>
                {
                    _driverPresenter.UploadIdBackClicked();
                }).DisposeWith(Disposables);

            Observable.FromEventPattern(
                    handler => _uploadLicenceFront.Click += handler,
                    handler => _uploadLicenceFront.Click -= handler)
                .Subscribe(_ =>
                {
                    _driverPresenter.UploadLicenseClicked();
                }).DisposeWith(Disposables);
            
            Observable.FromEventPattern(
                    handler => _uploadLicenceBack.Click += handler,
                    handler => _uploadLicenceBack.Click -= handler)
                .Subscribe(_ =>
                {
                    _driverPresenter.UploadLicenseBackClicked();
                }).DisposeWith(Disposables);

            // The save call runs as a side effect in Do, and the empty Subscribe() is what
            // activates the chain on each click.
            Observable.FromEventPattern(
                    handler => _driverSave.Click += handler,
                    handler => _driverSave.Click -= handler)
                .Do(_ =>
                {
                    _driverPresenter.UpdateDriverProfile(DriverChanges);
                }).Subscribe().DisposeWith(Disposables);

            // true means licence country. The country list comes back through BindCountries, whose
            // flag chooses which field and popup are used.
            Observable.FromEventPattern(
                     handler => _licenseCountryIssue.Click += handler,
                     handler => _licenseCountryIssue.Click -= handler)
                 .Subscribe(_ =>
                 {
                     _driverPresenter.CountryClicked(true);
                 }).DisposeWith(Disposables);

            Observable.FromEventPattern(
                    handler => _idCountryIssue.Click += handler,
                    handler => _idCountryIssue.Click -= handler)
                .Subscribe(_ =>
                {
                    _driverPresenter.CountryClicked(false);
                }).DisposeWith(Disposables);
        }

        /// <summary>
        /// Builds a new gender popup on every click. PickerItemSelected destroys it after a choice.
        /// </summary>
        private void ShowGenders()
        {
            if (_genders == null || _genders?.Count == 0)
                return;

            _gendersPopup = new PopupFactory(Context, _genders, this);
            _gendersPopup?.Create(SingleChoiceType.Gender);
        }

        /// <summary>
        /// Layout inflated for this fragment.
        /// </summary>
        protected override int LayoutResource
        {
            get { return Resource.Layout.driver_fragment; }
        }

        /// <summary>
        /// Looks up every view the other methods use. It must run before SetupSubscriptions and the
        /// presenter callbacks, since they dereference these fields without null checks.
        /// </summary>
        internal override View InitView(View view)
        {
            _idTypesList = MainActivity.Resources.GetStringArray(Resource.Array.idTypesList);

            _driverLayout = view.FindViewById<ScrollView>(Resource.Id.driverLayout);
            _driverLoading = view.FindViewById<ProgressBar>(Resource.Id.driverLoading);
            _gender = view.FindViewById<TextView>(Resource.Id.gender);
            _idType = view.FindViewById<Spinner>(Resource.Id.idType);
            var adapter = new ArrayAdapter<string>(MainActivity, Resource.Layout.spinner_text_item, _idTypesList);
            _idType.Adapter = adapter;
            _firstName = view.FindViewById<EditText>(Resource.Id.firstName);
            _lastName = view.FindViewById<EditText>(Resource.Id.lastName);
            _countryCode = view.FindViewById<TextView>(Resource.Id.countryCode);
            _mobile = view.FindViewById<EditText>(Resource.Id.mobile);
            _dob = view.FindViewById<TextView>(Resource.Id.dob);
            _licence = view.FindViewById<EditText>(Resource.Id.licence);
            _idNumber = view.FindViewById<EditText>(Resource.Id.idNumber);
            _uploadIdFront = view.FindViewById<TextView>(Resource.Id.uploadIdFront);
            _uploadIdBack = view.FindViewById<TextView>(Resource.Id.uploadIDBack);
            _uploadLicenceFront = view.FindViewById<TextView>(Resource.Id.uploadLicenceFront);
            _uploadLicenceBack = view.FindViewById<TextView>(Resource.Id.uploadLicenceBack);
            _takeSelfie = view.FindViewById<TextView>(Resource.Id.takeSelfie);
            // Button derives from TextView, so the save button can be held in a TextView field.
            _driverSave = view.FindViewById<Button>(Resource.Id.driverSave);
            _unsavedDriver = view.FindViewById<TextView>(Resource.Id.unsavedDriver);
            // The banner starts hidden. RenderChangedValue and the SetImageURLOf methods show it,
            // and RenderSavedValue hides it.
            _unsavedDriver.Visibility = ViewStates.Gone;
            _licenseCountryIssue = view.FindViewById<TextView>(Resource.Id.licenseCountryIssue);
            _idCountryIssue = view.FindViewById<TextView>(Resource.Id.idCountryIssue);

            _licenseCountryIssue.Enabled = true;
            _idCountryIssue.Enabled = true;

            return view;
        }
        
        /// <summary>
        /// Seeds DriverChanges first, then fills each view and marks it saved (neutral colour,
        /// banner hidden).
        /// </summary>
        public void ShowDriverProfile(DriverProfile result)
        {
            CreateDefaultDriverProfile(result);

            // An id type of "identity" selects position 0 and any other non-empty value selects 1.
            // An empty value selects 0 and also sets DriverChanges.IdType to "identity", replacing
            // the empty string that CreateDefaultDriverProfile stored.
            if (!string.IsNullOrEmpty(result.IdType))
                _idType.SetSelection(result.IdType.Equals("identity") ? 0 : 1);
            else
            {
                _idType.SetSelection(0);
                DriverChanges.IdType = "identity";
            }

            // Prefers the display value of the resolved gender item and falls back to the raw
            // gender string. If both are missing, the previous text stays.
            if (result.GenderItem != null)
                _gender.Text = result.GenderItem.Value;
            else if (!string.IsNullOrEmpty(result.Gender))
                _gender.Text = result.Gender;
            RenderSavedValue(_gender);
            
            _firstName.Text = result.FirstName ?? string.Empty;
            RenderSavedValue(_firstName);
            
            _lastName.Text = result.LastName ?? string.Empty;
            RenderSavedValue(_lastName);

            // The stored prefix has no plus sign, so one is added back for display: prefix "44"
            // shows as "+44 -".
            if (!string.IsNullOrEmpty(result.PhoneCodePrefix))
                _countryCode.Text = "+" + result.PhoneCodePrefix + " -";
            RenderSavedValue(_countryCode);

            _mobile.Text = result.Phone ?? string.Empty;
            RenderSavedValue(_mobile);

            // Shown as yyyy-MM-dd, the same format DriverChanges.BirthDate uses.
            if (result.BirthDate != null)
                _dob.Text = result.BirthDate.Value.Date.ToString("yyyy-MM-dd") ?? string.Empty;
            RenderSavedValue(_dob);

            _licence.Text = result.LicenseNumber ?? string.Empty;
            RenderSavedValue(_licence);

            _idNumber.Text = result.IdNumber ?? string.Empty;
            RenderSavedValue(_idNumber);

            // Prefers the resolved country's name and falls back to the raw issuing-country
            // string.
            if (result.LicenseCountryCode != null)
                _licenseCountryIssue.Text = result.LicenseCountryCode.Name;
            else if (!string.IsNullOrEmpty(result.LicenseIssueCountry))
                _licenseCountryIssue.Text = result.LicenseIssueCountry;
            RenderSavedValue(_licenseCountryIssue);

            if (result.IdCountryCode != null)
                _idCountryIssue.Text = result.IdCountryCode.Name;
            else if (!string.IsNullOrEmpty(result.IdIssueCountry))
                _idCountryIssue.Text = result.IdIssueCountry;
            RenderSavedValue(_idCountryIssue);

            // Runs after CreateDefaultDriverProfile has set every file field to empty, so on this
            // path only the server's uploaded flags decide the labels.
            CheckIfImagesAreUploadedOrPending(result);
        }

        /// <summary>
        /// Sets each upload label in priority order: a pending file in DriverChanges shows
        /// "pending"; otherwise a missing upload shows the prompt to add a photo; otherwise it
        /// shows "uploaded". The same rule is repeated for ID front and back, licence front and
        /// back, and selfie.
        /// </summary>
        private void CheckIfImagesAreUploadedOrPending(DriverProfile result)
        {
            if (!string.IsNullOrEmpty(DriverChanges.IdFile))
                _uploadIdFront.Text = GetString(Resource.String.driver_profile_idphotopending);
            else if (!result.HasIdFileUploaded && string.IsNullOrEmpty(DriverChanges.IdFile))
                _uploadIdFront.Text = GetString(Resource.String.driver_profile_idphoto);
            else if (result.HasIdFileUploaded)
                _uploadIdFront.Text = GetString(Resource.String.driver_profile_photouploaded);
            
            if (!string.IsNullOrEmpty(DriverChanges.IdFileBack))
                _uploadIdBack.Text = GetString(Resource.String.driver_profile_idphotopending);
            else if (!result.HasIdFileUploadedBack && string.IsNullOrEmpty(DriverChanges.IdFileBack))
                _uploadIdBack.Text = GetString(Resource.String.driver_profile_idphoto);
            else if (result.HasIdFileUploadedBack)
                _uploadIdBack.Text = GetString(Resource.String.driver_profile_photouploaded);
            
            if (!string.IsNullOrEmpty(DriverChanges.LicenseFile))
                _uploadLicenceFront.Text = GetString(Resource.String.driver_profile_idphotopending);
            else if (!result.HasLicenseFileUploaded && string.IsNullOrEmpty(DriverChanges.LicenseFile))
                _uploadLicenceFront.Text = GetString(Resource.String.driver_profile_idphoto);
            else if (result.HasLicenseFileUploaded)
                _uploadLicenceFront.Text = GetString(Resource.String.driver_profile_photouploaded);
            
            if (!string.IsNullOrEmpty(DriverChanges.LicenseFileBack))
                _uploadLicenceBack.Text = GetString(Resource.String.driver_profile_idphotopending);
            else if (!result.HasLicenseFileUploadedBack && string.IsNullOrEmpty(DriverChanges.LicenseFileBack))
                _uploadLicenceBack.Text = GetString(Resource.String.driver_profile_idphoto);
            else if (result.HasLicenseFileUploadedBack)
                _uploadLicenceBack.Text = GetString(Resource.String.driver_profile_photouploaded);
            
            if (!string.IsNullOrEmpty(DriverChanges.Selfie))
                _takeSelfie.Text = GetString(Resource.String.driver_profile_idphotopending);
            else if (!result.HasSelfie && string.IsNullOrEmpty(DriverChanges.Selfie))
                _takeSelfie.Text = GetString(Resource.String.driver_profile_idphoto);
            else if (result.HasSelfie)
                _takeSelfie.Text = GetString(Resource.String.driver_profile_photouploaded);
        }

        /// <summary>
        /// Rebuilds DriverChanges from the server profile. Null strings become empty, and all
        /// pending image files are cleared, so an earlier local pick is dropped. Gender is copied
        /// only when non-empty, so otherwise the earlier value in DriverChanges stays.
        /// </summary>
        private void CreateDefaultDriverProfile(DriverProfile result)
        {
            if (!string.IsNullOrEmpty(result.Gender))
                DriverChanges.Gender = result.Gender;
            
            DriverChanges.FirstName = result.FirstName ?? string.Empty;
            DriverChanges.LastName = result.LastName ?? string.Empty;
            DriverChanges.PhoneCodePrefix = result.PhoneCodePrefix ?? string.Empty;
            DriverChanges.Phone =  result.Phone ?? string.Empty;

            if (result.BirthDate.HasValue)
                DriverChanges.BirthDate = result.BirthDate.Value.Date.ToString("yyyy-MM-dd") ?? string.Empty;

            DriverChanges.LicenseNumber = result.LicenseNumber ?? string.Empty;
            DriverChanges.IdNumber = result.IdNumber ?? string.Empty;
            DriverChanges.IdType = result.IdType ?? string.Empty;
            DriverChanges.IdFile = string.Empty;
            DriverChanges.IdFileBack = string.Empty;
            DriverChanges.LicenseFile = string.Empty;
            DriverChanges.LicenseFileBack = string.Empty;
            DriverChanges.Selfie = string.Empty;

            // Moves the picker's starting date to the saved birth date. Without one, the
            // 18-years-ago default is kept.
            if (result.BirthDate != null)
                BirthDate = result.BirthDate.Value;

            // Stores the two-letter code of the resolved country when one is present, otherwise
            // the raw issuing-country string.
            if (result.LicenseCountryCode != null)
                DriverChanges.LicenseIssueCountry = result.LicenseCountryCode.CountryTwoLetterCode;
            else if (!string.IsNullOrEmpty(result.LicenseIssueCountry))
                DriverChanges.LicenseIssueCountry = result.LicenseIssueCountry;

            if (result.IdCountryCode != null)
                DriverChanges.IdIssueCountry = result.IdCountryCode.CountryTwoLetterCode;
            else if (!string.IsNullOrEmpty(result.IdIssueCountry))
                DriverChanges.IdIssueCountry = result.IdIssueCountry;
        }

        /// <summary>
        /// Errors are shown by the hosting activity's dialog.
        /// </summary>
        public void ShowError(Core.Domain.Errors.Error error)
        {
            MainActivity.ShowErrorDialog(error);
        }

        /// <summary>
        /// Shows either the progress bar or the form, never both.
        /// </summary>
        public void ShowLoading(bool loading)
        {
            _driverLoading.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
            _driverLayout.Visibility = loading ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Creates the dialog on the first call. Later calls only re-show it if it has been hidden,
        /// which avoids stacking duplicate dialogs.
        /// </summary>
        public void ShowPickOrTakePhotoDialog()
        {
            if (_photoDialog == null)
            {
                // The order matters: ImageOptionSelected treats index 0 as "take picture".
                var items = new[] {
                    Context.GetString(Resource.String.photo_take_picture),
                    Context.GetString(Resource.String.photo_view_photo)
                };

                var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(Context);
                builder.SetTitle(Context.GetString(Resource.String.my_profile_profile_image_confirmation));
                builder.SetItems(items, (sender, args) => ImageOptionSelected(args.Which));
                _photoDialog = builder.Show();
            }
            else if (!_photoDialog.IsShowing)
            {
                _photoDialog.Show();
            }
        }
        
        /// <summary>
        /// Only option 0 reaches the presenter; any other option just closes the dialog. The field
        /// is cleared so the next request builds a new dialog.
        /// </summary>
        private void ImageOptionSelected(int option)
        {
            if (option == 0)
                _driverPresenter.TakePhotoClicked();

            _photoDialog.Dismiss();
            _photoDialog = null;
        }

        /// <summary>
        /// Only forwards to the presenter; DriverChanges itself is not reset here.
        /// </summary>
        public void ClearChanges()
        {
            _driverPresenter.ClearChanges();
        }

        /// <summary>
        /// Android's DatePickerDialog counts months from 0 while DateTime counts from 1, hence
        /// Month - 1. A birth date in March opens the picker at month index 2.
        /// </summary>
        private void RenderDatePicker(DateField dateField)
        {
            _dateField = dateField;

            var picker = new Android.App.DatePickerDialog(MainActivity, new DatePickerListener(this), BirthDate.Year, BirthDate.Month - 1, BirthDate.Day);
            picker.Show();
        }
        
        /// <summary>
        /// Treats month as a 1-based DateTime month. It updates the label, the picker's starting
        /// date and the pending yyyy-MM-dd string together, then marks the field changed.
        /// </summary>
        public void FetchDobFromDialog(int year, int month, int dayOfMonth)
        {
            switch (_dateField)
            {
                case DateField.DateBirth:
                    _dob.Text = new DateTime(year, month, dayOfMonth).ToString("yyyy-MM-dd");
                    BirthDate = new DateTime(year, month, dayOfMonth);
                    DriverChanges.BirthDate = BirthDate.ToString("yyyy-MM-dd");
                    RenderChangedValue(_dob);
                    break;
            }
        }

        /// <summary>
        /// Stores the picked file as pending for the ID front, switches the label to "pending" and
        /// shows the unsaved banner. The three methods below do the same for their own images.
        /// </summary>
        public void SetImageURLOfIdFile(string file)
        {
            DriverChanges.IdFile = file;
            _uploadIdFront.Text = Context.GetString(Resource.String.driver_profile_idphotopending);
            _unsavedDriver.Visibility = ViewStates.Visible;
        }

        public void SetImageURLOfLicense(string file)
        {
            DriverChanges.LicenseFile = file;
            _uploadLicenceFront.Text = Context.GetString(Resource.String.driver_profile_idphotopending);
            _unsavedDriver.Visibility = ViewStates.Visible;
        }

        public void SetImageURLOfIdBackFile(string file)
        {
            DriverChanges.IdFileBack = file;
            _uploadIdBack.Text = Context.GetString(Resource.String.driver_profile_idphotopending);
            _unsavedDriver.Visibility = ViewStates.Visible;
        }

        public void SetImageURLOfLicenseBack(string file)
        {
            DriverChanges.LicenseFileBack = file;
            _uploadLicenceBack.Text = Context.GetString(Resource.String.driver_profile_idphotopending);
            _unsavedDriver.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Marks a field as edited. The work is posted through RunOnUiThread, so callers on other
        /// threads can use it. A TextView turns pink; any other view only shows the unsaved banner.
        /// </summary>
        private void RenderChangedValue(View view)
        {
            MainActivity.RunOnUiThread(() =>
            {
                if (view != null)
                {
                    if (view is TextView textView)
                        textView.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(MainActivity, Resource.Color.zalnodorPink)));
                }

                _unsavedDriver.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Reverse of RenderChangedValue: neutral text colour and banner hidden. Because
        /// ShowDriverProfile calls it for every field, the banner ends up hidden after a profile
        /// load.
        /// </summary>
        private void RenderSavedValue(View view)
        {
            MainActivity.RunOnUiThread(() =>
            {
                if (view != null)
                {
                    if (view is TextView textView)
                        textView.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(MainActivity, Resource.Color.zalnodorText2)));
                }

                _unsavedDriver.Visibility = ViewStates.Gone;
            });
        }

        /// <summary>
        /// Caches the list even when it is null or empty, but shows a popup only for a non-empty
        /// list. Each item uses the two-letter code as Id and "Name DialCode" as its label.
        /// </summary>
        public void BindCountryCodes(ImmutableList<CountryCode> countryCodes)
        {
            _countryCodes = countryCodes;

            if (countryCodes == null || countryCodes?.Count == 0)
                return;

            var items = new List<SingleChoiceItem>();

            foreach (var country in countryCodes)
            {
                items.Add(new SingleChoiceItem(country.CountryTwoLetterCode, country.Name + " " + country.DialCode));
            }

            _countryCodesPopup = new PopupFactory(Context, items, this);
            _countryCodesPopup?.Create(SingleChoiceType.DialCode);
        }
        
        /// <summary>
        /// Default dial code from the presenter. It is skipped once the user has chosen one. A dial
        /// code of "+44" shows as "+44 -" and is stored as "44".
        /// </summary>
        public void BindCountryCode(CountryCode dialCode)
        {
            if (_mobileChanged)
                return;

            _countryCode.Text = dialCode.DialCode + " -" ;
            RenderChangedValue(_countryCode);
            DriverChanges.PhoneCodePrefix = dialCode.DialCode;

            if (DriverChanges.PhoneCodePrefix.StartsWith("+"))
                DriverChanges.PhoneCodePrefix = DriverChanges.PhoneCodePrefix.Substring(1);
        }

        /// <summary>
        /// Same as BindCountryCode, but records that the user chose this code, so later presenter
        /// defaults are ignored.
        /// </summary>
        public void BindCountryCodeFromUser(CountryCode dialCode)
        {
            _mobileChanged = true;
            _countryCode.Text = dialCode.DialCode + " -" ;
            RenderChangedValue(_countryCode);
            DriverChanges.PhoneCodePrefix = dialCode.DialCode;

            if (DriverChanges.PhoneCodePrefix.StartsWith("+"))
                DriverChanges.PhoneCodePrefix = DriverChanges.PhoneCodePrefix.Substring(1);
        }

        /// <summary>
        /// Routes a popup choice by its type. Each branch updates the view and DriverChanges, marks
        /// the field changed, then destroys and drops its own popup.
        /// </summary>
        public void PickerItemSelected(SingleChoiceItem item, SingleChoiceType singleChoiceType)
        {
            if (singleChoiceType == SingleChoiceType.DialCode)
            {
                // The two-letter codes are compared in upper case, so the match ignores case.
                BindCountryCodeFromUser(_countryCodes.FirstOrDefault(c => c.CountryTwoLetterCode.ToUpper() == item.Id.ToUpper()));
                RenderChangedValue(_countryCode);

                _countryCodesPopup?.Destroy();
                _countryCodesPopup = null;
                return;
            }
            
            if (singleChoiceType == SingleChoiceType.Gender)
            {
                // Shows the item's label but stores its Id.
                _gender.Text = item.Value;
                DriverChanges.Gender = item.Id;
                RenderChangedValue(_gender);

                _gendersPopup?.Destroy();
                _gendersPopup = null;
                return;
            }
            
            if (singleChoiceType == SingleChoiceType.LicenseCountry)
            {
                _countryLicencseChanged = true;
                
                _licenseCountryIssue.Text = item.Value;
                DriverChanges.LicenseIssueCountry = item.Id;
                RenderChangedValue(_licenseCountryIssue);

                _countrLicenseyCodesPopup?.Destroy();
                _countrLicenseyCodesPopup = null;
                return;
            }
            
            if (singleChoiceType == SingleChoiceType.IdCountry)
            {
                _countryIdChanged = true;
                
                _idCountryIssue.Text = item.Value;
                DriverChanges.IdIssueCountry = item.Id;
                RenderChangedValue(_idCountryIssue);

                _countryIdCodesPopup?.Destroy();
                _countryIdCodesPopup = null;
                return;
            }
        }

        /// <summary>
        /// Only stores the list; ShowGenders builds the popup when the gender field is clicked.
        /// </summary>
        public void BindGenders(List<SingleChoiceItem> genders)
        {
            _genders = genders;
        }

        /// <summary>
        /// Default licence country from the presenter. It shows the name, stores the two-letter
        /// code, and is ignored once the user has picked a country.
        /// </summary>
        public void BindLicenseCountryCode(CountryCode countryCode)
        {
            if (_countryLicencseChanged)
                return;
            
            _licenseCountryIssue.Text = countryCode.Name;
            RenderChangedValue(_licenseCountryIssue);
            DriverChanges.LicenseIssueCountry = countryCode.CountryTwoLetterCode;
        }

        /// <summary>
        /// Same as BindLicenseCountryCode, for the ID issuing country.
        /// </summary>
        public void BindIdCountryCode(CountryCode countryCode)
        {
            if (_countryIdChanged)
                return;
            
            _idCountryIssue.Text = countryCode.Name;
            RenderChangedValue(_idCountryIssue);
            DriverChanges.IdIssueCountry = countryCode.CountryTwoLetterCode;
        }

        /// <summary>
        /// One country list serves both fields. fromLicense decides which popup type, and so which
        /// field, a pick updates. Labels read "Name XX", where XX is the two-letter code, which is
        /// also the item Id.
        /// </summary>
        public void BindCountries(ImmutableList<CountryCode> immutableList, bool fromLicense)
        {
            _countryLicenseCodes = immutableList;

            if (immutableList == null || immutableList?.Count == 0)
                return;
            
            if (fromLicense)
            {
                var items = new List<SingleChoiceItem>();

                foreach (var country in immutableList)
                {
                    items.Add(new SingleChoiceItem(country.CountryTwoLetterCode, country.Name + " " + country.CountryTwoLetterCode));
                }

                _countrLicenseyCodesPopup = new PopupFactory(Context, items, this);
                _countrLicenseyCodesPopup?.Create(SingleChoiceType.LicenseCountry);
            }
            else
            {
                var items = new List<SingleChoiceItem>();

                foreach (var country in immutableList)
                {
                    items.Add(new SingleChoiceItem(country.CountryTwoLetterCode, country.Name + " " + country.CountryTwoLetterCode));
                }

                _countryIdCodesPopup = new PopupFactory(Context, items, this);
                _countryIdCodesPopup?.Create(SingleChoiceType.IdCountry);
            }
        }

        /// <summary>
        /// Marks the selfie as pending and shows the unsaved banner, like the other image setters.
        /// </summary>
        public void SetImageURLOfSelfie(string v)
        {
            DriverChanges.Selfie = v;
            _takeSelfie.Text = Context.GetString(Resource.String.driver_profile_idphotopending);
            _unsavedDriver.Visibility = ViewStates.Visible;
        }
        
        public void ShowSelfieCamera()
        {
            // The camera is added over the fragment container rather than replacing it, so this
            // fragment stays underneath; it gets its callback before it is added.
            // CommitAllowingStateLoss avoids an exception if state has already been saved.
            var camera = new CameraFragment();
            camera.SetCameraSelfie(this);
            MainActivity.SupportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right)
                .Add(Resource.Id.fragment_container, camera)
                .CommitAllowingStateLoss();
        }

        /// <summary>
        /// Any CameraFragment that attaches as a child of this fragment gets this fragment as its
        /// selfie callback.
        /// </summary>
        public override void OnAttachFragment(Fragment fragment)
        {
            base.OnAttachFragment(fragment);

            if (fragment is CameraFragment cameraFragment)
            {
                cameraFragment.SetCameraSelfie(this);
            }
        }

        /// <summary>
        /// ICamera callback with the captured image bytes, which are handed to the presenter.
        /// </summary>
        public void SavePicture(byte[] array)
        {
            _driverPresenter.SelfieTaken(array);
        }
    }
}
