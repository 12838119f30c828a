/*
 * Runs the driver-profile screen. On start it dispatches a profile request, subscribes to the
 * profile and country-code streams, binds the fixed gender list, wires the selfie trigger to the
 * camera and clears any app error. For document photos, an Upload*Clicked method first records the
 * target slot in _pickedFile and opens the pick-or-take dialog. PickPhotoClicked or
 * TakePhotoClicked then reads the chosen file as Base64, and UploadFile sends it as a data URI to
 * the view setter for that slot before resetting it to Idle, so the upload click must come before
 * the pick or take. Gender and country values in the profile are resolved against the constants
 * and the cached country list before display.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using Core.Data.DTO;
using Core.Data.DTO.Accounts;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Domain.Auth;
using Core.Domain.Photo;
using Core.Domain.Profile;
using Core.Domain.Search;
using Core.Extensions;
using Core.Presentation.Base;
using Plugin.Media;

namespace Core.Presentation.Profile.Driver
{
    public class DriverPresenter : BasePresenter<IDriverView>
    {
        private readonly IAccountManager _accountManager;
        
        /// <summary>
        /// Holds the current pick or take pipeline; UploadFile disposes it once a file arrives.
        /// </summary>
        private IDisposable _subscription;
        
        private IObservable<bool> Selfie => _selfieClicked.AsObservable();

        /// <summary>
        /// Relays TakeSelfie to the subscription made in StartSubscriptions, which opens the selfie
        /// camera after ManageThreading.
        /// </summary>
        private Subject<bool> _selfieClicked = new Subject<bool>();

        /// <summary>
        /// Target slot for the next file; while Idle, UploadFile matches no case and sends the file
        /// nowhere.
        /// </summary>
        private PhotoType _pickedFile = PhotoType.Idle;

        public DriverPresenter(
            IAccountManager accountManager,
            AppActionCreator appActionCreator,
            ProfileActionCreator profileActionCreator
        ) : base(appActionCreator)
        {
            _accountManager = accountManager;
            _profileActionCreator = profileActionCreator;
        }

        public override void StartSubscriptions()
        {
            ZALNODORApp.Store.Dispatch(_profileActionCreator.RequestDriverProfile(_accountManager, Disposables));

            ProfileInteractor.DriverProfile.Subscribe(OnDriverProfile).DisposeWith(Disposables);

            ProfileInteractor.CountryCodes.Subscribe(OnCountryCodes).DisposeWith(Disposables);

            // Observable.Return emits the gender list once and completes, so OnGenders runs during
            // this call.
            Observable.Return(GetGenders()).Subscribe(OnGenders).DisposeWith(Disposables);

            Selfie.ManageThreading().Subscribe(_ => View?.ShowSelfieCamera());

            ZALNODORApp.Store.Dispatch(AppActionCreator.ResetError);
        }
        
        /// <summary>
        /// Prepended to every Base64 string to form the data URI handed to the view.
        /// </summary>
        private const string Base64Prefix = "data:image/png;base64,";
        
        private readonly ProfileActionCreator _profileActionCreator;

        private List<SingleChoiceItem> GetGenders()
        {
            return Constants.Genders;
        }
        
        public void TakeSelfie()
        {
            _selfieClicked.OnNext(true);
        }

        public void UpdateDriverProfile(DriverProfileToUpdate updates)
        {
            ZALNODORApp.Store.Dispatch(_profileActionCreator.UpdateDriverProfile(updates, _accountManager, Disposables));
        }

        public void UploadIdClicked()
        {
            // Each of the four upload methods sets its own slot, initialises the media plugin and
            // opens the same dialog.
            _pickedFile = PhotoType.Id;
            CrossMedia.Current.Initialize();
            View?.ShowPickOrTakePhotoDialog();
        }

        public void UploadIdBackClicked()
        {
            _pickedFile = PhotoType.IdBack;
            CrossMedia.Current.Initialize();
            View?.ShowPickOrTakePhotoDialog();
        }

        public void UploadLicenseClicked()
        {
            _pickedFile = PhotoType.License;
            CrossMedia.Current.Initialize();
            View?.ShowPickOrTakePhotoDialog();
        }

        public void UploadLicenseBackClicked()
        {
            _pickedFile = PhotoType.LicenseBack;
            CrossMedia.Current.Initialize();
            View?.ShowPickOrTakePhotoDialog();
        }

        public void PickPhotoClicked()
        {
            // Turns the picker task into an observable, reads the whole file into memory and
            // Base64-encodes it; an exception anywhere in the chain goes to OnPhotoPickedError,
            // which does nothing, so _pickedFile keeps its slot.
            _subscription = CrossMedia.Current.PickPhotoAsync(PhotoSettings.GeneratePickPhotoSettings())
                .ToObservable()
                .Select(mediaFile => File.ReadAllBytes(mediaFile.Path))
                .Select(Convert.ToBase64String)
                .ManageThreading()
                .Subscribe(UploadFile, OnPhotoPickedError);
        }

        public void TakePhotoClicked()
        {
            // Same chain as PickPhotoClicked but with the camera settings.
            _subscription = CrossMedia.Current.TakePhotoAsync(PhotoSettings.GenerateTakePhotoSettings())
                .ToObservable()
                .Select(mediaFile => File.ReadAllBytes(mediaFile.Path))
                .Select(Convert.ToBase64String)
                .ManageThreading()
                .Subscribe(UploadFile, OnPhotoPickedError);
        }

        /// <summary>
        /// Sets the slot itself, so it does not depend on an earlier upload click; UploadFile still
        /// disposes any pending pick or take pipeline.
        /// </summary>
        public void SelfieTaken(byte[] imageArray)
        {
            _pickedFile = PhotoType.Selfie;
            UploadFile(Convert.ToBase64String(imageArray));
        }

        /// <summary>
        /// Empties Disposables and re-subscribes only to the driver profile; the country-code and
        /// gender subscriptions are not restored.
        /// </summary>
        public void ClearChanges()
        {
            Disposables.Clear();
            ProfileInteractor.DriverProfile.Subscribe(OnDriverProfile).DisposeWith(Disposables);
        }
        
        /// <summary>
        /// Example: with _pickedFile set to License and file "abc", the view gets
        /// SetImageURLOfLicense("data:image/png;base64,abc"). The slot then returns to Idle, so a
        /// later file without a new click is dropped.
        /// </summary>
        private void UploadFile(string file)
        {
            _subscription?.Dispose();

            switch (_pickedFile)
            {
                case PhotoType.Id:
                    View?.SetImageURLOfIdFile(Base64Prefix + file);
                    break;
                case PhotoType.IdBack:
                    View?.SetImageURLOfIdBackFile(Base64Prefix + file);
                    break;
                case PhotoType.License:
                    View?.SetImageURLOfLicense(Base64Prefix + file);
                    break;
                case PhotoType.LicenseBack:
                    View?.SetImageURLOfLicenseBack(Base64Prefix + file);
                    break;
                case PhotoType.Selfie:
                    View?.SetImageURLOfSelfie(Base64Prefix + file);
                    break;
            }

            _pickedFile = PhotoType.Idle;
        }

        private void OnPhotoPickedError(Exception e)
        {

        }

        /// <summary>
        /// Shows any error and returns; otherwise it fills GenderItem and the two country entries
        /// on the emitted Result in place before showing it.
        /// </summary>
        private void OnDriverProfile(Async<DriverProfile> async)
        {
            View?.ShowLoading(async.Loading);

            if(async.Error != null)
            {
                View?.ShowError(async.Error);
                return;
            }

            if(async.Result != null)
            {
                if (!string.IsNullOrEmpty(async.Result.Gender))
                {
                    // An unmatched gender leaves GenderItem as it was rather than clearing it.
                    var item = GetGenderItemFromGender(async.Result.Gender);
                    if (item != null)
                    {
                        async.Result.GenderItem = item;
                    }
                }
                
                if (!string.IsNullOrEmpty(async.Result.LicenseIssueCountry))
                {
                    async.Result.LicenseCountryCode = GetCountryCodeFromProfile(async.Result.LicenseIssueCountry);
                }
                
                if (!string.IsNullOrEmpty(async.Result.IdIssueCountry))
                {
                    async.Result.IdCountryCode = GetCountryCodeFromProfile(async.Result.IdIssueCountry);
                }
                View?.ShowDriverProfile(async.Result);
            }
        }
        
        /// <summary>
        /// For each of phone prefix, licence country and ID country that the saved profile lacks,
        /// binds the entry for the account's country.
        /// </summary>
        private void OnCountryCodes(Async<ImmutableList<CountryCode>> async)
        {
            View?.ShowLoading(async.Loading);

            if(async.Error != null)
            {
                View?.ShowError(async.Error);
                return;
            }

            // Unlike the billing screen, an empty list or a null account code is not checked. A
            // lookup that throws skips its own binding and every binding after it, and a failed
            // match passes null to the view.
            if (async.Result != null)
            {
                try
                {
                    if (string.IsNullOrEmpty(ZALNODORApp.Store.GetState()?.ProfileState?.DriverProfile?.Result?.PhoneCodePrefix))
                    {
                        View?.BindCountryCode(async.Result.ToList()
                            .FirstOrDefault(country =>
                                !string.IsNullOrEmpty(country.CountryTwoLetterCode) &&
                                country.CountryTwoLetterCode.Equals(_accountManager.GetCountryCode().ToUpper())));
                    }
                    
                    if (string.IsNullOrEmpty(ZALNODORApp.Store.GetState()?.ProfileState?.DriverProfile?.Result?.LicenseIssueCountry))
                    {
                        View?.BindLicenseCountryCode(async.Result.ToList()
                            .FirstOrDefault(country =>
                                !string.IsNullOrEmpty(country.CountryTwoLetterCode) &&
                                country.CountryTwoLetterCode.Equals(_accountManager.GetCountryCode().ToUpper())));
                    }

                    if (string.IsNullOrEmpty(ZALNODORApp.Store.GetState()?.ProfileState?.DriverProfile?.Result?.IdIssueCountry))
                    {
                        View?.BindIdCountryCode(async.Result.ToList()
                            .FirstOrDefault(country =>
                                !string.IsNullOrEmpty(country.CountryTwoLetterCode) &&
                                country.CountryTwoLetterCode.Equals(_accountManager.GetCountryCode().ToUpper())));
                    }
                }
                catch (Exception)
                {
                    //ignore
                }
            }
        }
        
        public void CountryCodesClicked()
        {
            if (ZALNODORApp.Store.GetState()?.ProfileState?.CountryCodes?.Result != null)
            {
                if (ZALNODORApp.Store.GetState()?.ProfileState?.CountryCodes?.Result.Count > 0)
                {
                    View?.BindCountryCodes(ZALNODORApp.Store.GetState()?.ProfileState?.CountryCodes?.Result
                        .Where(code => !string.IsNullOrEmpty(code.DialCode)).ToImmutableList());
                    return;
                }
            }

            // Only requests the list; the picker opens on a later click once the cached list is
            // non-empty.
            ZALNODORApp.Store.Dispatch(_profileActionCreator.RequestCodes(Disposables));
        }

        public void OnGenders(List<SingleChoiceItem> genders)
        {
            View?.BindGenders(genders);
        }
        
        /// <summary>
        /// Matches the gender Id exactly and case-sensitively against the constants, returning null
        /// when nothing matches.
        /// </summary>
        private SingleChoiceItem GetGenderItemFromGender(string key)
        {
            var genders = Constants.Genders;
            if (genders != null && genders.Count > 0)
            {
                var genderItem = genders.FirstOrDefault(gender => gender.Id.Equals(key));
                if (genderItem != null)
                {
                    return genderItem;
                }
            }
            return null;
        }
        
        public void CountryClicked(bool fromLicense = false)
        {
            if (ZALNODORApp.Store.GetState()?.ProfileState?.CountryCodes?.Result != null)
            {
                if (ZALNODORApp.Store.GetState()?.ProfileState?.CountryCodes?.Result.Count > 0)
                {
                    // Offers only entries with a two-letter code and forwards fromLicense to the
                    // view unchanged.
                    View?.BindCountries(ZALNODORApp.Store.GetState()?.ProfileState?.CountryCodes?.Result
                        .Where(code => !string.IsNullOrEmpty(code.CountryTwoLetterCode)).ToImmutableList(), fromLicense);
                    return;
                }
            }

            ZALNODORApp.Store.Dispatch(_profileActionCreator.RequestCodes(Disposables));
        }
        
        /// <summary>
        /// Same lookup as on the billing screen: reads the list from shared state, upper-cases only
        /// the key, and returns null when the list is empty or has no match.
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
