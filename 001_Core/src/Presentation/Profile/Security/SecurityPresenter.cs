/*
 * Handles PIN and password changes on the security screen. Each change is first checked by a
 * validator whose Match sends invalid input to a dispatched failed action and valid input to a
 * dispatched request action. Request progress comes back through the ProfileInteractor ChangePin
 * and ChangePassword streams, which StartSubscriptions subscribes. The view then shows that
 * progress as loading, an error or success.
 */
using System;
using Core.Domain.Profile;
using Core.Presentation.Base;
using Core.Extensions;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Profile.Security;
using Core.Domain.Async;
using System.Reactive.Disposables;
using Core.Domain.ValidationRules;
using Core.Domain.Errors;
using System.Reactive;

namespace Core.Presentation.Profile.Security
{
    public class SecurityPresenter : BasePresenter<ISecurityView>
    {
        private readonly IAccountManager _accountManager;
        private readonly SecurityActionCreator _securityActionCreator;
        
        public SecurityPresenter(IAccountManager accountManager, AppActionCreator appActionCreator, 
            SecurityActionCreator securityActionCreator) : base(appActionCreator)
        {
            _accountManager = accountManager;
            _securityActionCreator = securityActionCreator;
        }

        public override void StartSubscriptions()
        {
            ProfileInteractor.ChangePin.Subscribe(OnPinChanged).DisposeWith(Disposables);
            ProfileInteractor.ChangePassword.Subscribe(OnPasswordChanged).DisposeWith(Disposables);

            ZALNODORApp.Store.Dispatch(AppActionCreator.ResetError);
        }

        public void ChangePin(string currentPin, string newPin, string confirmPin)
        {
            // Match needs both branches to return a value, so the handlers return Unit.Default and
            // the result is discarded.
            PinValidator.Validate(currentPin, newPin, confirmPin)
                .Match(PinValidationFailed, PinValidated);
        }

        private Unit PinValidationFailed(NotValidPin error)
        {
            ZALNODORApp.Store.Dispatch(_securityActionCreator.ChangePinRequestFailed(error));

            return Unit.Default;
        }
            

        /// <summary>
        /// The validator hands over the current and new PIN as ints. Only these two reach the
        /// request, not the confirmation.
        /// </summary>
        private Unit PinValidated((int current, int @new) s)
        {
            ZALNODORApp.Store.Dispatch(_securityActionCreator.RequestChangePin(s.current, s.@new, _accountManager, Disposables));

            return Unit.Default;
        }

        public void ChangePassword(string currentPassword, string newPassword, string confirmPassword)
        {
            PasswordValidator.Validate(currentPassword, newPassword, confirmPassword)
                .Match(PasswordValidationFailed, PasswordValidated);
        }

        /// <summary>
        /// Only the current and new password reach the request; the confirmation is given to the
        /// validator alone.
        /// </summary>
        private Unit PasswordValidated((string current, string @new) validated)
        {
            ZALNODORApp.Store.Dispatch(_securityActionCreator.RequestChangePassword(validated.current, validated.@new, _accountManager, Disposables));

            return Unit.Default;
        }

        private Unit PasswordValidationFailed(NotValidPassword error)
        {
            ZALNODORApp.Store.Dispatch(_securityActionCreator.ChangePasswordRequestFailed(error));

            return Unit.Default;
        }

        /// <summary>
        /// Loading follows every emission. An error returns before the result is checked, and a
        /// null result changes nothing further.
        /// </summary>
        private void OnPinChanged(Async<bool?> async)
        {
            View?.ShowPinLoading(async.Loading);
            if (async.Error != null)
            {
                View?.ShowError(async.Error);
                
                return;
            }
            
            if(async.Result != null) View?.PinChanged(async.Result);
        }

        /// <summary>
        /// Same handling as OnPinChanged, applied to the password indicators and result.
        /// </summary>
        private void OnPasswordChanged(Async<bool?> async)
        {
            View?.ShowPasswordLoading(async.Loading);
            if (async.Error != null)
            {
                View?.ShowError(async.Error);
                
                return;
            }
            
            if (async.Result != null) View?.PasswordChanged(async.Result); 
        }


    }
}
