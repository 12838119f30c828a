/*
 * Loads vehicle models into the store the same way brands and equipment types are loaded.
 * RequestModels returns a thunk that dispatches a requested action straight away. GetModels serves
 * the models cached in SearchState or calls the API, and the thunk then dispatches a succeeded or
 * failed action with the outcome.
 */
using Core.Data.DTO;
using Core.Data.Network;
using Core.Domain.App;
using Core.Domain.Errors;
using Core.Extensions;
using Redux;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Core.Domain.Search.Models
{
    public class ModelsActionCreator
    {
        private IAction ModelsRequest()
        {
            return new ModelsRequested();
        }

        private IAction ModelsRequestFailed(Error error)
        {
            return new ModelsRequestFailed(error);
        }

        private IAction ModelsRequestSucceeded(IEnumerable<Model> results)
        {
            return new ModelsRequestSucceeded(results);
        }

        public StoreExtensions.ActionsCreator<AppState> RequestModels(CompositeDisposable disposables,
            bool fromPresenter)
        {
            return (dispatch, state) =>
            {
                // Only the steps after the requested dispatch run on the background scheduler; the
                // success or failure dispatch happens on whichever thread the result arrives.
                Observable.Return(dispatch(ModelsRequest()))
                    .StartWith()
                    .SelectMany(GetModels(state))
                    .SubscribeOn(App.ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                        {
                            dispatch(ModelsRequestSucceeded(response.Results));
                            if (!fromPresenter)
                                disposables.Clear();
                        },
                        error =>
                        {
                            dispatch(ModelsRequestFailed(ErrorFactory.CreateError(error)));
                            // Non-presenter callers get the whole composite cleared after the
                            // single result, which also ends any other subscriptions held in it.
                            if (!fromPresenter)
                                disposables.Clear();
                        }
                    ).DisposeWith(disposables);
            };
        }

        private Func<IAction, IObservable<ApiResult<IEnumerable<Model>>>> GetModels(Func<AppState> state) =>
            _ =>
            {
                return state()?.SearchState?.Models?.Result == null
                    ? App.ZALNODORApp.Api.GetModels()
                    : Observable.Return(new ApiResult<IEnumerable<Model>>
                    {
                        Results = state()?.SearchState?.Models?.Result,
                        Success = true,
                    });
            };
    }
}
