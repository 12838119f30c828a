/*
 * Presenter for PIN verification before the unlock-vehicle view. It listens to the reservation
 * loading and error streams as well as the verification and PIN-reset streams. Verify and
 * RequestPinReset dispatch actions whose outcomes come back through those streams. A successful
 * verification navigates on, passing the flag from CheckNavigationForDamages. The info button
 * opens the company's information URL, or a fixed default when none is set.
 */
using System;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Domain.Reservation;
using Core.Domain.Verification;
using Core.Extensions;
using Core.Presentation.Base;

namespace Core.Presentation.Verification
{
    public class VerificationPresenter : BasePresenter<IVerificationView>, IVerificationPresenter
    {
        private readonly IAccountManager _accountManager;
        private readonly VerificationActionCreator _verificationActionCreator;

        public VerificationPresenter(IAccountManager accountManager, AppActionCreator appActionCreator, VerificationActionCreator verificationActionCreator)
            : base(appActionCreator)
        {
            _accountManager = accountManager;
            _verificationActionCreator = verificationActionCreator;
        }

        public override void StartSubscriptions()
        {
            ReservationInteractor.Loading.Subscribe(OnLoading)
                .DisposeWith(Disposables);

            VerificationInteractor.Verified.Subscribe(OnVerification)
                .DisposeWith(Disposables);

            ReservationInteractor.Error.Subscribe(OnError)
                .DisposeWith(Disposables);

            VerificationInteractor.ResetPin.Subscribe(OnResetPin)
                .DisposeWith(Disposables);
            ZALNODORApp.Store.Dispatch(AppActionCreator.ResetError);
        }

        void OnResetPin(Async<bool?> async)
        {
            // The loading flag is forwarded first on each emission, before the error and result
            // are checked.
            View?.ShowResetPinLoading(async.Loading);

            // No return here, so a result in the same emission is still handled.
            if (async.Error != null)
                View?.ShowError(async.Error);

            // A null or false result does nothing; only true shows the reset and clears the error.
            if (async.Result != null)
            {
                if (async.Result.Value)
                {
                    View?.ShowPinReset();
                    ZALNODORApp.Store.Dispatch(AppActionCreator.ResetError);
                }
            }
        }

        public void Verify(string pin)
        {
            // The outcome arrives through VerificationInteractor.Verified in OnVerification.
            ZALNODORApp.Store.Dispatch(_verificationActionCreator.RequestVerification(pin, _accountManager, Disposables));
        }

        public void InfoClicked()
        {
            // Null when the company, info or URL block is missing; a null or empty value falls
            // back to the fixed default address.
            var infoUrl = ZALNODORApp.Store.GetState().CompanyState?.Company?.Info?.Url?.Information;
            View?.ShowInfo(!string.IsNullOrEmpty(infoUrl) ? infoUrl : "https://www.fleetinfo.example/");
        }

        void OnLoading(bool loading)
        {
            View?.ShowLoading(loading);
        }

        void OnVerification(bool isVerified)
        {
            // A false result is ignored, so the view stays on the PIN screen with no message.
            if (isVerified)
                View?.NavigateToUnlockVehicleView(DomainExtensions.CheckNavigationForDamages());
        }

        void OnError(Error error)
        {
            // Loading is switched off before the error is shown, so the spinner does not stay over
            // the error.
            View?.ShowLoading(false);
            View?.ShowError(error);
        }

        public void RequestPinReset()
        {
            ZALNODORApp.Store.Dispatch(_verificationActionCreator.RequestPinReset(_accountManager, Disposables));
        }
    }
}
