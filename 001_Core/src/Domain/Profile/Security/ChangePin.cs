/*
 * The PIN-change counterpart of the password flow. It defines actions plus a SecurityActionCreator
 * part that sends the current and new PIN through the same account-update API call. It then
 * dispatches succeeded for each response or failed on error.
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

namespace Core.Domain.Profile.Security
{
    /// <summary>
    /// PINs are held as ints, so leading zeros are not kept: an entry of 0123 is carried as 123.
    /// </summary>
    public class ChangePinRequested : IAction
    {
        public ChangePinRequested(int currentPin, int newPin)
        {
           CurrentPin = currentPin;            
           NewPin = newPin;            
        }

        public int CurrentPin { get; }
        public int NewPin { get; }
    }

    public class ChangePinRequestFailed : IAction
    {
        public ChangePinRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; }
    }

    /// <summary>
    /// Carries nothing from the response.
    /// </summary>
    public class ChangePinRequestSucceeded : IAction
    {
    }

    public partial class SecurityActionCreator
    {
        IAction ChangePinRequest(int currentPin, int newPin) => new ChangePinRequested(currentPin, newPin);

        public IAction ChangePinRequestFailed(Error error) => new ChangePinRequestFailed(error);

        IAction ChangePinRequestSucceeded() => new ChangePinRequestSucceeded();

        /// <summary>
        /// Same shape as RequestChangePassword; only the anonymous payload differs, with members
        /// currentPin and newPin named after the parameters. The token is read inside the lambda,
        /// after the requested action has been dispatched.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestChangePin(int currentPin, int newPin, IAccountManager manager, CompositeDisposable disposables, bool fromPresenter = true) => 

                    (dispatch, state) =>
                    (dispatch.Invoke(ChangePinRequest(currentPin, newPin)).AsObservable()
                            .SelectMany(
                                _ =>
                                Api.UpdateAccount(new
                                {
                                    currentPin,
                                    newPin,
                                }, manager.GetToken()))
                            .SubscribeOn(BackgroundPolicy.Scheduler)
                                .Subscribe(
                                    response =>
                                    {
                                        dispatch.Invoke(ChangePinRequestSucceeded());
                                        // With fromPresenter false, the composite is cleared,
                                        // disposing this subscription and any others it holds.
                                        if(!fromPresenter)
                                            disposables.Clear();
                                    },
                                    error  => 
                                    {
                                        // Any error from the call or its observable chain ends
                                        // here as a failed action with a domain Error.
                                        dispatch.Invoke(ChangePinRequestFailed(ErrorFactory.CreateError(error)));
                                        if(!fromPresenter)
                                            disposables.Clear();
                                    })).DisposeWith(disposables);
    }
}
