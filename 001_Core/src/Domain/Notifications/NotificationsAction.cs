/*
 * Defines the delete-token and enable/disable notification actions, plus a creator that turns a
 * token update or delete into thunks for the Redux store. Each thunk dispatches a Requested action
 * at once and calls the matching API method on the background scheduler. It then dispatches
 * Succeeded or Failed, which the notifications reducer folds into HasTokenUpdated. The caller
 * passes a shared CompositeDisposable that holds the subscription, and fromPresenter decides
 * whether the thunk clears that composite itself when the call ends.
 */
using System;
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Data.Network;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Extensions;
using static Core.Extensions.StoreExtensions;
using Redux;
using Error = Core.Domain.Errors.Error;

namespace Core.Domain.Notifications
{
    public class DeleteTokenRequested : IAction
    {
        public DeleteTokenRequested()
        {

        }
    }

    public class DeleteTokenRequestSucceeded : IAction
    {
        public DeleteTokenRequestSucceeded()
        {

        }

    }

    public class DeleteTokenRequestFailed : IAction
    {

        public DeleteTokenRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }

    }

    public class DisableNotifications : IAction
    {
        public DisableNotifications()
        {

        }

    }

    public class EnableNotifications : IAction
    {
        public EnableNotifications()
        {

        }

    }

    /// <summary>
    /// Private factories keep action construction in one place; only UpdateToken and DeleteToken
    /// are public.
    /// </summary>
    public class FCMTokenActionCreator
    {

        private IAction UpdateTokenRequested()
        {
            return new UpdateTokenRequested();
        }

        private IAction UpdateTokenRequestSucceeded()
        {
            return new UpdateTokenRequestSucceeded();
        }

        private IAction UpdateTokenRequestFailed(Errors.Error error)
        {
            return new UpdateTokenRequestFailed(error);
        }

        private IAction DeleteTokenRequested()
        {
            return new DeleteTokenRequested();
        }

        private IAction DeleteTokenRequestSucceeded()
        {
            return new DeleteTokenRequestSucceeded();
        }

        private IAction DeleteTokenRequestFailed(Errors.Error error)
        {
            return new DeleteTokenRequestFailed(error);
        }

        /// <summary>
        /// Returns a thunk instead of running the call, so nothing happens until the store invokes
        /// it with dispatch and state; the state argument is never read.
        /// </summary>
        public ActionsCreator<AppState> UpdateToken(string token, IAccountManager manager, System.Reactive.Disposables.CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) =>
            {
                // dispatch runs while the pipeline is being built, so UpdateTokenRequested reaches
                // the reducer synchronously, before the API call is subscribed; manager.GetToken()
                // is also read at this point.
                Observable.Return(dispatch(UpdateTokenRequested()))
                   .StartWith()
                   .SelectMany(ZALNODORApp.Api.UpdateFCM(new TokenRequest<string>(token), manager.GetToken()))
                   .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                   .Subscribe(response =>
                   {
                       dispatch(UpdateTokenRequestSucceeded());
                       if (!fromPresenter)
                       {
                           // Clear disposes every subscription in the composite, not only this
                           // one, so with fromPresenter false any other subscription held in the
                           // same composite ends too; with the default true, disposal is left to
                           // the composite's owner.
                           disposables.Clear();
                       }
                   },
                   error =>
                   {
                       // ErrorFactory turns the API error into the domain Error, and the pipeline
                       // ends here without a retry.
                       dispatch(UpdateTokenRequestFailed(ErrorFactory.CreateError(error)));
                       if (!fromPresenter)
                       {
                           disposables.Clear();
                       }
                   })
                   .DisposeWith(disposables);

            };
        }

        public ActionsCreator<AppState> DeleteToken(string token, IAccountManager manager, System.Reactive.Disposables.CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) =>
            {
                // Same flow as UpdateToken, but a successful delete makes the reducer store false
                // instead of true.
                Observable.Return(dispatch(DeleteTokenRequested()))
                   .StartWith()
                   .SelectMany(ZALNODORApp.Api.DeleteFCM(new TokenRequest<string>(token), manager.GetToken()))
                   .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                   .Subscribe(response =>
                   {
                       dispatch(DeleteTokenRequestSucceeded());
                       if (!fromPresenter)
                       {
                           disposables.Clear();
                       }
                   },
                   error =>
                   {
                       dispatch(DeleteTokenRequestFailed(ErrorFactory.CreateError(error)));
                       if (!fromPresenter)
                       {
                           disposables.Clear();
                       }
                   })
                   .DisposeWith(disposables);
            };
        }
    }
}
