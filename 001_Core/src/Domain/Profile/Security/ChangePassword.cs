/*
 * Defines the password-change actions and the SecurityActionCreator part that dispatches them
 * around an account-update API call. The requested action goes out first. A succeeded action
 * follows for each response, or a failed action follows on error. The subscription lives in the
 * caller's composite.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using static Core.Domain.App.ZALNODORApp;
using Core.Domain.Auth;
using Core.Extensions;
using Core.Domain.Errors;
using Redux;
using Core.Domain.App;
using DTO = Core.Data.DTO;
using Core.Data.Network;
using Core.Data.DTO.Accounts;

namespace Core.Domain.Profile.Security
{
    /// <summary>
    /// Records both passwords exactly as passed in; it is dispatched before the API call starts.
    /// </summary>
    class ChangePasswordRequested : IAction
    {
        public ChangePasswordRequested(
            string currentPassword,
            string newPassword)
        {
            CurrentPassword = currentPassword;                    
            NewPassword = newPassword;                    
        }

        public string CurrentPassword { get; }
        public string NewPassword { get; }
    }

    class ChangePasswordRequestFailed : IAction
    {
        public ChangePasswordRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; }
    }

    /// <summary>
    /// Carries no payload, so nothing from the response is forwarded.
    /// </summary>
    class ChangePasswordRequestSucceeded : IAction
    {
    }

    public partial class SecurityActionCreator
    {
        IAction ChangePasswordRequest(string currentPassword, string newPassword) => new ChangePasswordRequested(currentPassword, newPassword);

        /// <summary>
        /// Public, unlike the other two factories, so code outside this class can build a failure
        /// action directly.
        /// </summary>
        public IAction ChangePasswordRequestFailed(Error error) => new ChangePasswordRequestFailed(error);

        IAction ChangePasswordRequestSucceeded() => new ChangePasswordRequestSucceeded();

        /// <summary>
        /// The token and API observable are created inside the SelectMany lambda, so they are built
        /// only after the dispatched requested action emits. The anonymous object's member names
        /// come from the parameter names, so renaming currentPassword or newPassword renames what
        /// UpdateAccount receives.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestChangePassword(string currentPassword, string newPassword, IAccountManager manager, CompositeDisposable disposables, bool fromPresenter = true) => 

                    (dispatch, state) =>
                    (dispatch.Invoke(ChangePasswordRequest(currentPassword, newPassword)).AsObservable()
                            .SelectMany(
                                _ =>
                                Api.UpdateAccount( new
                                {
                                    currentPassword,
                                    newPassword,
                                }, manager.GetToken()))
                            .SubscribeOn(BackgroundPolicy.Scheduler)
                                .Subscribe(
                                    response =>
                                    {
                                        dispatch.Invoke(ChangePasswordRequestSucceeded());
                                        // With fromPresenter false, clearing disposes every
                                        // subscription in the composite, this one included, once a
                                        // result arrives.
                                        if(!fromPresenter)
                                            disposables.Clear();
                                    },
                                    error  => 
                                    {
                                        // ErrorFactory turns the raw exception into the domain
                                        // Error that the failed action carries.
                                        dispatch.Invoke(ChangePasswordRequestFailed(ErrorFactory.CreateError(error)));
                                        if(!fromPresenter)
                                            disposables.Clear();
                                    })).DisposeWith(disposables);
    }
}
