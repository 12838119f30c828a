/*
 * Drives sign-up. It collects up to five document photos as base64 data URIs, checks the terms and
 * customer-type inputs, and dispatches the registration request to the store. StartSubscriptions
 * must run first: it listens for the registration result and for whether documents are needed,
 * then dispatches ResetError and StartRegistration. An upload button records in _pickedFile which
 * photo slot is pending. Picking or taking a photo then encodes the file, and UploadFile puts the
 * result in that slot. On a successful result, the email and biometric choice kept by RegisterUser
 * are saved to the account manager.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Domain.Photo;
using Core.Domain.Profile.Register;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.Profile.Driver;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Core.Presentation.Register
{
    public class RegisterPresenter : BasePresenter<IRegisterView>, IRegisterPresenter
    {
        private readonly IAccountManager _accountManager;
        private readonly Domain.Profile.ProfileActionCreator _profileActionCreator;
        /// <summary>
        /// _userEmail and _wantsBiometrics are set only when RegisterUser passes its checks.
        /// OnRegister reads them later, when the result arrives.
        /// </summary>
        private string _userEmail;
        private bool _wantsBiometrics;
        private IDisposable _subscription;
        /// <summary>
        /// Prepended to each encoded image, so both the stored field and the view's image receive a
        /// data URI.
        /// </summary>
        private const string Base64Prefix = "data:image/png;base64,";

        private string _idFile;
        private string _idFileBack;
        private string _license;
        private string _licenseBack;
        private string _selfie;
        /// <summary>
        /// Names the slot the next encoded image fills, and is Idle between uploads. UploadFile's
        /// switch has no Idle case, so an image that arrives while Idle is stored nowhere.
        /// </summary>
        private PhotoType _pickedFile = PhotoType.Idle;

        public RegisterPresenter(IAccountManager accountManager, AppActionCreator appActionCreator, Domain.Profile.ProfileActionCreator profileActionCreator) : base(appActionCreator)
        {
            _accountManager = accountManager;
            _profileActionCreator = profileActionCreator;
        }

        public override void StartSubscriptions()
        {
            // Both subscriptions are added to Disposables; only the registration stream goes
            // through ManageThreading.
            RegisterInteractor.IsRegistered.ManageThreading().Subscribe(OnRegister).DisposeWith(Disposables);
            AppInteractor.RegisterHasDocuments.Subscribe(OnRegisterHasDocuments).DisposeWith(Disposables);
            ZALNODORApp.Store.Dispatch(AppActionCreator.ResetError);
            ZALNODORApp.Store.Dispatch(new StartRegistration());
        }

        private void OnRegisterHasDocuments(bool hasDocuments)
        {
            if (hasDocuments)
            {
                View?.ShowDocumentsElements();
            }
            else
            {
                View?.HideDocumentsElements();
            }
        }

        private void OnRegister(Domain.Async.Async<bool?> async)
        {
            // Loading is forwarded on every update. An error takes precedence over a result, and
            // only a Result of true saves anything, so null or false just updates the loading
            // state.
            View?.Loading(async.Loading);

            if (async.Error != null)
            {
                View?.ShowError(async.Error);
            }
            else if (async.Result.HasValue && async.Result.Value)
            {
                // Example: with wantsBiometrics true, the entered username is saved as the email
                // and face ID is enabled. With false, an empty string is saved and face ID is
                // disabled. HasAlreadyFaceId is reset to false in both cases.
                _accountManager.SaveEmailFromDeviceUser(_wantsBiometrics ? _userEmail : string.Empty);
                _accountManager.SaveEnabledFaceId(_wantsBiometrics);
                _accountManager.SaveHasAlreadyFaceId(false);
                View?.UserRegistered();
            }
        }

        public void RegisterUser(string username, string pass, string confirmPass, string customerType, bool terms, bool wantsBiometrics)
        {
            // Terms are checked before customer type, so when both are missing only
            // TermsNotChecked is reported. Both failures are dispatched to the store rather than
            // shown on the view directly.
            if (!terms)
            {
                ZALNODORApp.Store.Dispatch(_profileActionCreator.RegistrationRequestFailed(new TermsNotChecked()));
            }
            else if (string.IsNullOrEmpty(customerType))
            {
                ZALNODORApp.Store.Dispatch(_profileActionCreator.RegistrationRequestFailed(new TypeNotSelected()));
            }
            else
            {
                _userEmail = username;
                _wantsBiometrics = wantsBiometrics;
                // The photo fields are sent as they stand, so any slot never uploaded is sent as
                // null. Password and confirmation are not compared here.
                ZALNODORApp.Store.Dispatch(_profileActionCreator.RegisterRequest(username, pass, confirmPass, customerType, _idFile, _idFileBack, _license, _licenseBack, _selfie));    
            }
        }

        public void TermsClicked()
        {
            var url = "https://webapp.carrental.example/privacy";
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            View?.ShowTerms(url);
        }

        public void UploadIdClicked()
        {
            // Each upload button sets the slot before the dialog opens, so the later pick or take
            // knows where its image belongs.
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
            // Reads the picked file's bytes from its path and base64-encodes them. Any exception
            // in the chain goes to OnPhotoPickedError instead of UploadFile.
            _subscription = CrossMedia
                .Current.PickPhotoAsync(PhotoSettings.GeneratePickPhotoSettings())
                .ToObservable()
                .Select(mediaFile =>
                {
                    return File.ReadAllBytes(mediaFile.Path);
                })
                .Select(bytes => Convert.ToBase64String(bytes))
                .ManageThreading()
                .Subscribe(UploadFile, OnPhotoPickedError);
        }

        public void TakePhotoClicked()
        {
            _subscription = CrossMedia
                .Current.TakePhotoAsync(PhotoSettings.GenerateTakePhotoSettings())
                .ToObservable()
                .Select(mediaFile =>
                {
                    return File.ReadAllBytes(mediaFile.Path);
                })
                .Select(bytes => Convert.ToBase64String(bytes))
                .ManageThreading()
                .Subscribe(UploadFile, OnPhotoPickedError);
        }

        private void UploadFile(string file)
        {
            _subscription?.Dispose();
            switch (_pickedFile)
            {
                case PhotoType.Id:
                    View?.SetImageURLOfIdFile(Base64Prefix + file);
                    _idFile = Base64Prefix + file;
                    break;
                case PhotoType.IdBack:
                    View?.SetImageURLOfIdBackFile(Base64Prefix + file);
                    _idFileBack = Base64Prefix + file;
                    break;
                case PhotoType.License:
                    View?.SetImageURLOfLicense(Base64Prefix + file);
                    _license = Base64Prefix + file;
                    break;
                case PhotoType.LicenseBack:
                    View?.SetImageURLOfLicenseBack(Base64Prefix + file);
                    _licenseBack = Base64Prefix + file;
                    break;
                case PhotoType.Selfie:
                    View?.SetImageURLOfSelfie(Base64Prefix + file);
                    _selfie = Base64Prefix + file;
                    break;
            }

            // After the reset to Idle, a second image that arrives without a new button press
            // lands in no slot.
            _pickedFile = PhotoType.Idle;
        }

        private void OnPhotoPickedError(Exception e)
        {
        }
        
        public void SelfieTaken(byte[] imageArray)
        {
            // The selfie bypasses the pick dialog: it sets the Selfie slot and encodes the raw
            // bytes directly.
            _pickedFile = PhotoType.Selfie;
            UploadFile(Convert.ToBase64String(imageArray));
        }
    }
}
