/*
 * Lets the user change their PIN and their password through two independent three-field forms.
 * Each start resolves a SecurityPresenter, attaches it and wires the back, save-PIN and
 * save-password clicks; each save reads the current, new and confirm texts and hands them to the
 * presenter. The presenter answers through the ISecurityView methods with loading toggles, success
 * dialogs or errors. Leaving goes either to the tab screen or back to a new ProfileFragment in the
 * same container.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Autofac;
using Core.Data.Di;
using Core.Domain.Errors;
using Core.Extensions;
using Core.Presentation.Profile.Security;
using Core.Presentation.Splash.States;
using Google.Android.Material.TextField;
using QuaroLix.Droid.Base;
using QuaroLix.Droid.Faq;
using QuaroLix.Droid.Main;

namespace QuaroLix.Droid.Profile.Security
{
    public class SecurityFragment : ZALNODORFragment, ISecurityView
    {
        /// <summary>
        /// Holds a value only between OnStart and OnStop; it is resolved fresh on each start and
        /// set to null on stop.
        /// </summary>
        private SecurityPresenter _presenter;
        
        private ImageButton _back;
        private TextInputLayout _currentPin;
        private TextInputLayout _newPin;
        private TextInputLayout _confirmPin;
        private Button _savePin;
        private ProgressBar _loadingPin;
        private TextInputLayout _currentPassword;
        private TextInputLayout _newPassword;
        private TextInputLayout _confirmPassword;
        private Button _savePassword;
        private ProgressBar _loadingPassword;

        public override void OnStart()
        {
            base.OnStart();
            
            _presenter = Ioc.Container.Resolve<SecurityPresenter>();
            _presenter.AttachView(this);
            SetupSubscriptions();
        }

        public override void OnStop()
        {
            base.OnStop();
            _presenter.DetachView();
            _presenter = null;
        }

        private void SetupSubscriptions()
        {
            // Ignored while hidden; otherwise the system back press does the same as the on-screen
            // back button.
            BackPressedDispatcher.OnBackPressedIntent()
                .Where(_ => !IsHidden)
                .Subscribe(ConsumeBackPressed)
                .DisposeWith(Disposables);
            
            Observable.FromEventPattern(h => _back.Click += h, h => _back.Click -= h)
                .Subscribe(_ => { BackPressed(); })
                .DisposeWith(Disposables);
            
            Observable.FromEventPattern(h => _savePin.Click += h, h => _savePin.Click -= h)
                .Subscribe(_ =>
                {
                    SavePinClicked();
                })
                .DisposeWith(Disposables);
            
            Observable.FromEventPattern(h => _savePassword.Click += h, h => _savePassword.Click -= h)
                .Subscribe(_ =>
                {
                    SavePasswordClicked();
                })
                .DisposeWith(Disposables);
        }

        private void ConsumeBackPressed(Unit unit)
        {
            BackPressed();
        }

        /// <summary>
        /// With tabs presented, the activity is asked to show the tabs on the user entry. Otherwise
        /// this fragment is swapped for a new ProfileFragment using right-slide animations, the
        /// mirror of the left slide that opened it, and that new fragment resolves its own
        /// presenter when it starts.
        /// </summary>
        public void BackPressed()
        {
            if (MainActivity?.IsTabPresented() == true)
            {
                MainActivity?.HandleNavigationEvent(new NavigateToTabs(Resource.Id.click_user, true));
            }
            else
            {
                MainActivity.SupportFragmentManager.BeginTransaction()
                    .SetCustomAnimations(Resource.Animation.slide_right_in, Resource.Animation.slide_out_right)
                    .Remove(this)
                    .Add(Resource.Id.profile_container, new ProfileFragment(), "ProfileFragment")
                    .CommitAllowingStateLoss();
            }
        }

        protected override int LayoutResource => Resource.Layout.fragment_security;

        internal override View InitView(View view)
        {
            // A clickable root consumes touches, so they stop here instead of reaching views
            // beneath it in the container.
            view.Clickable = true;
            
            _back = view.FindViewById<ImageButton>(Resource.Id.back);
            _currentPin = view.FindViewById<TextInputLayout>(Resource.Id.current_pin);
            _newPin = view.FindViewById<TextInputLayout>(Resource.Id.new_pin);
            _confirmPin = view.FindViewById<TextInputLayout>(Resource.Id.confirm_pin);
            _savePin = view.FindViewById<Button>(Resource.Id.save_pin);
            _loadingPin = view.FindViewById<ProgressBar>(Resource.Id.loading_pin);
            _currentPassword = view.FindViewById<TextInputLayout>(Resource.Id.current_password);
            _newPassword = view.FindViewById<TextInputLayout>(Resource.Id.new_password);
            _confirmPassword = view.FindViewById<TextInputLayout>(Resource.Id.confirm_password);
            _savePassword = view.FindViewById<Button>(Resource.Id.save_password);
            _loadingPassword = view.FindViewById<ProgressBar>(Resource.Id.loading_password);

            return view;
        }

        /// <summary>
        /// Each text is read from the edit view inside its input layout by id, and the three
        /// strings go to the presenter in current, new and confirm order; nothing is checked here.
        /// </summary>
        private void SavePinClicked()
        {
            var currentPin = _currentPin.FindViewById<CustomViews.ZALNODORTextInputEditText>(Resource.Id.current_pin_input).Text;
            var newPin = _newPin.FindViewById<CustomViews.ZALNODORTextInputEditText>(Resource.Id.new_pin_input).Text;
            var confirmPin = _confirmPin.FindViewById<CustomViews.ZALNODORTextInputEditText>(Resource.Id.confirm_pin_input).Text;
                
            _presenter.ChangePin(currentPin, newPin, confirmPin);
        }
        
        /// <summary>
        /// Reads the three password fields the same way as the PIN fields and passes them to the
        /// presenter in the same order.
        /// </summary>
        private void SavePasswordClicked()
        {
            var currentPassword = _currentPassword.FindViewById<CustomViews.ZALNODORTextInputEditText>(Resource.Id.current_password_input).Text;
            var newPassword = _newPassword.FindViewById<CustomViews.ZALNODORTextInputEditText>(Resource.Id.new_password_input).Text;
            var confirmPassword = _confirmPassword.FindViewById<CustomViews.ZALNODORTextInputEditText>(Resource.Id.confirm_password_input).Text;
                
            _presenter.ChangePassword(currentPassword, newPassword, confirmPassword);
        }

        /// <summary>
        /// The argument is not read; only a confirmation dialog is shown.
        /// </summary>
        public void PinChanged(bool? ignore)
        {
            MainActivity.ShowGenericDialog(GetString(Resource.String.pin_changed));
        }
        
        public void PasswordChanged(bool? ignore)
        {
            // The three password fields are cleared before the confirmation dialog, so the typed
            // values no longer stay on screen.
            _currentPassword.EditText.Text = string.Empty;
            _newPassword.EditText.Text = string.Empty;
            _confirmPassword.EditText.Text = string.Empty;
            MainActivity.ShowGenericDialog(GetString(Resource.String.password_changed));
        }

        /// <summary>
        /// The button goes Invisible rather than Gone, so it keeps its space and the layout does
        /// not shift while the spinner shows; an invisible button also receives no taps during the
        /// request.
        /// </summary>
        public void ShowPinLoading(bool loading)
        {
            _loadingPin.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
            _savePin.Visibility = loading ? ViewStates.Invisible : ViewStates.Visible;
        }

        public void ShowPasswordLoading(bool loading)
        {
            _loadingPassword.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
            _savePassword.Visibility = loading ? ViewStates.Invisible : ViewStates.Visible;
        }

        /// <summary>
        /// Every error goes to the activity's shared error dialog.
        /// </summary>
        public void ShowError(Error error)
        {
            MainActivity.ShowErrorDialog(error, nameof(ShowError));
        }
    }
}
