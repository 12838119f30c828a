/*
 * Runs the account registration screen. When the view is created, a RegisterPresenter is resolved
 * from the Autofac container and attached. InitView binds the widgets and builds the customer type
 * choices, and OnStart turns clicks into presenter calls or local actions, each subscription tied
 * to Disposables. The presenter answers through the IRegisterView methods: loading state, errors,
 * terms link, the document upload rows, the photo source dialog and the photo labels. A selfie is
 * taken in a CameraFragment placed over this screen, which returns the image bytes through
 * SavePicture to the presenter.
 */
using AndroidX.AppCompat.App;
using Xamarin.Essentials;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Autofac;
using Core.Data.Di;
using Core.Domain.Errors;
using Core.Domain.Search;
using Core.Extensions;
using Core.Presentation.Register;
using Core.Presentation.Splash.States;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.Camera;
using QuaroLix.Droid.Camera.Interfaces;
using QuaroLix.Droid.CustomViews;
using QuaroLix.Droid.Login;
using Android.Net;

namespace QuaroLix.Droid.Register
{
    public class RegisterFragment : ZALNODORFragment, IRegisterView, ICamera, IPickerItemListener
    {
        private RegisterPresenter _presenter;

        private ImageButton _back;
        private ZALNODORTextInputEditText _username;
        private ZALNODORTextInputEditText _password;
        private ZALNODORTextInputEditText _confirmPassword;
        private CheckBox _termsCheck;
        private TextView _terms;
        private Button _registerButton;
        private ProgressBar _loading;
        private TextView _customerType;
        private List<SingleChoiceItem> _customerTypes;

        private PopupFactory _customerTypesPopup;
        private string _customerTypeValue;
        private TextView _uploadIdFront;
        private TextView _uploadIdBack;
        private TextView _uploadLicenceFront;
        private TextView _uploadLicenceBack;
        private TextView _driverSave;
        private TextView _takeSelfie;
        private TextView _uploadHint;

        private AlertDialog _photoDialog;

        protected override int LayoutResource => Resource.Layout.register;

        /// <summary>
        /// The presenter is resolved and attached here, after base.OnViewCreated, and released in
        /// OnDestroyView, so it only holds this view while the view exists.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            _presenter = Ioc.Container.Resolve<RegisterPresenter>();
            _presenter.AttachView(this);
        }

        internal override View InitView(View rootView)
        {
            // A clickable root consumes taps on empty areas, so they do not reach views under this
            // fragment in the same container.
            rootView.Clickable = true;
            _back = rootView.FindViewById<ImageButton>(Resource.Id.back);
            _registerButton = rootView.FindViewById<Button>(Resource.Id.registerButton);
            _username = rootView.FindViewById<ZALNODORTextInputEditText>(Resource.Id.username);
            _password = rootView.FindViewById<ZALNODORTextInputEditText>(Resource.Id.password);
            _confirmPassword = rootView.FindViewById<ZALNODORTextInputEditText>(Resource.Id.confirmPassword);
            _termsCheck = rootView.FindViewById<CheckBox>(Resource.Id.termsCheck);
            _terms = rootView.FindViewById<TextView>(Resource.Id.terms);
            _loading = rootView.FindViewById<ProgressBar>(Resource.Id.loading);
            _customerType = rootView.FindViewById<TextView>(Resource.Id.type);
            // The ids "individual" and "company" are paired with entries 0 and 1 of the
            // customer_type_list array, so that array needs at least two items. Neither starts
            // selected, so _customerTypeValue stays null until the user picks one.
            _customerTypes = new List<SingleChoiceItem>
            {
                new SingleChoiceItem("individual", MainActivity.Resources.GetStringArray(Resource.Array.customer_type_list)[0], false),
                new SingleChoiceItem("company", MainActivity.Resources.GetStringArray(Resource.Array.customer_type_list)[1], false)
            };

            _uploadIdFront = rootView.FindViewById<TextView>(Resource.Id.uploadIdFront);
            _uploadIdBack = rootView.FindViewById<TextView>(Resource.Id.uploadIdBack);
            _uploadLicenceFront = rootView.FindViewById<TextView>(Resource.Id.uploadLicenceFront);
            _uploadLicenceBack = rootView.FindViewById<TextView>(Resource.Id.uploadLicenceBack);
            _takeSelfie = rootView.FindViewById<TextView>(Resource.Id.takeSelfie);
            _uploadHint = rootView.FindViewById<TextView>(Resource.Id.uploadHint);

            return rootView;
        }

        public override void OnStart()
        {
            base.OnStart();
            SetupSubscription();
        }

        public override void OnDestroyView()
        {
            // The view is detached before base teardown, while the fragment's views still exist.
            _presenter.DetachView();
            base.OnDestroyView();
        }

        private void SetupSubscription()
        {
            // Back presses arrive from the activity-wide dispatcher, so the hidden and camera checks
            // stop this screen from navigating while another fragment is on top of it.
            BackPressedDispatcher.OnBackPressedIntent()
                .Where(_ => !IsHidden && !(MainActivity?.SupportFragmentManager.FindFragmentById(Resource.Id.mainFrame) is CameraFragment))
                .Subscribe(ConsumeBackPressed)
                .DisposeWith(Disposables);
            
            // The on-screen back button takes the same BackPressed path as the system back key,
            // but without the hidden and camera checks.
            Observable.FromEventPattern(h => _back.Click += h, h => _back.Click -= h)
                .Subscribe(_ => BackPressed())
                .DisposeWith(Disposables);
            
            Observable.FromEventPattern(h => _terms.Click += h, h => _terms.Click -= h)
                .Subscribe(_ => _presenter.TermsClicked())
                .DisposeWith(Disposables);

            // Throttle only lets a click through after 500 ms with no further click, so a burst of
            // taps makes one registration call. The throttle emits on its scheduler thread, so the
            // call is posted back to the UI thread, which matters for anything in RegisterUser that
            // touches views.
            Observable.FromEventPattern(h => _registerButton.Click += h, h => _registerButton.Click -= h)
                .Throttle(TimeSpan.FromMilliseconds(500))
                .Select(a => a.EventArgs)
                .Subscribe(_ => MainActivity?.RunOnUiThread(RegisterUser))
                .DisposeWith(Disposables);

            // Each of the document rows below only forwards the click to the presenter. The
            // presenter decides what follows, for example by calling ShowPickOrTakePhotoDialog.
            Observable.FromEventPattern(h => _customerType.Click += h, h => _customerType.Click -= h)
                .Subscribe(_ => ShowCustomerTypes())
                .DisposeWith(Disposables);

            Observable.FromEventPattern(h => _uploadIdFront.Click += h, h => _uploadIdFront.Click -= h)
                .Subscribe(_ => _presenter.UploadIdClicked())
                .DisposeWith(Disposables);

            Observable.FromEventPattern(h => _uploadIdBack.Click += h, h => _uploadIdBack.Click -= h)
                .Subscribe(_ => _presenter.UploadIdBackClicked())
                .DisposeWith(Disposables);

            Observable.FromEventPattern(h => _uploadLicenceFront.Click += h, h => _uploadLicenceFront.Click -= h)
                .Subscribe(_ => _presenter.UploadLicenseClicked())
                .DisposeWith(Disposables);

            Observable.FromEventPattern(h => _uploadLicenceBack.Click += h, h => _uploadLicenceBack.Click -= h)
                .Subscribe(_ => _presenter.UploadLicenseBackClicked())
                .DisposeWith(Disposables);

            Observable.FromEventPattern(h => _takeSelfie.Click += h, h => _takeSelfie.Click -= h)
                .Subscribe(_ => ShowSelfieCamera())
                .DisposeWith(Disposables);
        }

        private void ShowCustomerTypes()
        {
            // With no choices there is nothing to pick, so no popup is built.
            if (_customerTypes == null || _customerTypes?.Count == 0) return;

            // A new popup is built on every click. This fragment is its listener, so the choice
            // comes back through PickerItemSelected.
            _customerTypesPopup = new PopupFactory(Context, _customerTypes, this);
            _customerTypesPopup?.Create(SingleChoiceType.CustomerType);
        }

        public void PickerItemSelected(SingleChoiceItem item, SingleChoiceType singleChoiceType)
        {
            // Only customer type picks are handled; any other picker type is ignored. The display
            // text goes to the label and the id (for example "company") is kept for RegisterUser.
            // The popup is then destroyed and cleared.
            if(singleChoiceType == SingleChoiceType.CustomerType)
            {
                _customerType.Text = item.Value;
                _customerTypeValue = item.Id;
                _customerTypesPopup?.Destroy();
                _customerTypesPopup = null;
            }
        }

        /// <summary>
        /// The camera is added over this fragment without a back stack entry. It gets its callback
        /// here before it is added.
        /// </summary>
        public void ShowSelfieCamera()
        {
            var camera = new CameraFragment();
            camera.SetCameraSelfie(this);
            // CommitAllowingStateLoss commits even after the activity has saved its state, without
            // throwing, at the risk that the change is not restored.
            MainActivity.SupportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_in_bottom, Resource.Animation.slide_out_bottom)
                .Add(Resource.Id.mainFrame, camera)
                .CommitAllowingStateLoss();
        }

        private void RegisterUser()
        {
            // Values are read at the moment of the click. _customerTypeValue is null if no type
            // was chosen, and the presenter receives it as is.
            _presenter.RegisterUser(_username.Text, _password.Text, _confirmPassword.Text, _customerTypeValue, _termsCheck.Checked, false);
        }

        private void BackPressed()
        {
            // While the tab bar is shown, back goes to the tab whose id is click_user. Otherwise
            // this fragment is swapped for a new LoginFragment in one transaction.
            if (MainActivity?.IsTabPresented() == true)
            {
                MainActivity?.HandleNavigationEvent(new NavigateToTabs(Resource.Id.click_user));
                return;
            }

            // Removing this fragment and adding the login screen in the same transaction, with no
            // back stack entry, means back cannot return to registration.
            MainActivity.SupportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.slide_in_top, Resource.Animation.slide_out_top)
                .Remove(this)
                .Add(Resource.Id.mainFrame, new LoginFragment(), nameof(LoginFragment))
                .CommitAllowingStateLoss();
        }

        private void ConsumeBackPressed(Unit unit) => BackPressed();
        
        public void UserRegistered()
        {
            // Navigation happens first, then the dialog asking the user to verify the account by
            // email is shown over whichever screen follows.
            BackPressed();
            MainActivity.ShowGenericDialog(GetString(Resource.String.verify_account_email));
        }

        public void Loading(bool loading)
        {
            // The button becomes Invisible, not Gone, so it keeps its space in the layout while
            // the spinner shows. It is also made unclickable, so no further taps reach it during
            // the request.
            _registerButton.Visibility = loading ? ViewStates.Invisible : ViewStates.Visible;
            _registerButton.Clickable = !loading;
            _loading.Visibility =  loading ? ViewStates.Visible : ViewStates.Gone;
        }

        public void ShowError(Error error)
        {
            MainActivity.ShowErrorDialog(error);
        }

        public void ShowTerms(string url)
        {
            // A null or empty url does nothing. Otherwise it is opened with ACTION_VIEW by
            // whatever app handles it.
            if (string.IsNullOrEmpty(url))
                return;

            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            MainActivity.StartActivity(intent);
        }

        /// <summary>
        /// Shows the hint and all five upload rows together; HideDocumentsElements collapses the
        /// same six views with Gone.
        /// </summary>
        public void ShowDocumentsElements()
        {
            _uploadHint.Visibility = ViewStates.Visible;
            _uploadIdFront.Visibility = ViewStates.Visible;

            _uploadIdBack.Visibility = ViewStates.Visible;
            _uploadLicenceFront.Visibility = ViewStates.Visible;
            _uploadLicenceBack.Visibility = ViewStates.Visible;
            _takeSelfie.Visibility = ViewStates.Visible;
        }

        public void HideDocumentsElements()
        {
            _uploadHint.Visibility = ViewStates.Gone;
            _uploadIdFront.Visibility = ViewStates.Gone;

            _uploadIdBack.Visibility = ViewStates.Gone;
            _uploadLicenceFront.Visibility = ViewStates.Gone;
            _uploadLicenceBack.Visibility = ViewStates.Gone;
            _takeSelfie.Visibility = ViewStates.Gone;
        }

        public void ShowPickOrTakePhotoDialog()
        {
            // The first call builds and shows the dialog. Later calls reuse the cached one and
            // only show it again if it is not already showing.
            if (_photoDialog == null)
            {
                var items = new[] { Context.GetString(Resource.String.take_photo), Context.GetString(Resource.String.from_gallery), Context.GetString(Resource.String.cancel) };
                _photoDialog = new AlertDialog.Builder(Context)
                    .SetTitle(Context.GetString(Resource.String.select_option))
                    .SetItems(items, (EventHandler<DialogClickEventArgs>)((sender, args) => ImageOptionSelected(args.Which)))
                    .Show();
                return;
            }

            if (!_photoDialog.IsShowing)
                _photoDialog.Show();
        }


        private void ImageOptionSelected(int option)
        {
            // Index 2 (cancel) matches no case, so no presenter call is made and the dialog is
            // only dismissed. For example, tapping "Cancel" leads straight to Dismiss.
            switch (option)
            {
                case 0:
                    _presenter.TakePhotoClicked();
                    break;
                case 1:
                    _presenter.PickPhotoClicked();
                    break;
            }

            _photoDialog.Dismiss();
            // Clearing the field makes the next ShowPickOrTakePhotoDialog call build a fresh
            // dialog.
            _photoDialog = null;
        }

        public void SetImageURLOfIdFile(string v)
        {
            // The label changes to the saved_photo text. The other SetImageURLOf methods do the
            // same for their own row.
            _uploadIdFront.Text = Context.GetString(Resource.String.saved_photo);
        }

        public void SetImageURLOfLicense(string v)
        {
            _uploadLicenceFront.Text = Context.GetString(Resource.String.saved_photo);
        }

        public void SetImageURLOfIdBackFile(string v)
        {
            _uploadIdBack.Text = Context.GetString(Resource.String.saved_photo);
        }

        public void SetImageURLOfLicenseBack(string v)
        {
            _uploadLicenceBack.Text = Context.GetString(Resource.String.saved_photo);
        }

        public void SetImageURLOfSelfie(string v)
        {
            _takeSelfie.Text = Context.GetString(Resource.String.saved_photo);
        }

        public override void OnAttachFragment(Fragment fragment)
        {
            base.OnAttachFragment(fragment);

            // Any CameraFragment attached through this fragment gets this screen as its selfie
            // callback, as ShowSelfieCamera does for the one it adds.
            if (fragment is CameraFragment camera)
                camera.SetCameraSelfie(this);
        }

        public void SavePicture(byte[] array)
        {
            // ICamera callback: the captured selfie bytes go straight to the presenter. The
            // presenter can then mark the row through SetImageURLOfSelfie.
            _presenter.SelfieTaken(array);
        }
    }
}
