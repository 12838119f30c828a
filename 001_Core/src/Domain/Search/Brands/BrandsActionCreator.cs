/*
 * Loads the list of vehicle brands into the store through a thunk-style action creator, reusing
 * brands already held in SearchState when there are any. RequestBrands dispatches a requested
 * action, GetBrands supplies either the cached list or an API call, and the outcome is dispatched
 * as a succeeded or failed action. The subscription is kept in the caller's CompositeDisposable.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Data.Network;
using Core.Domain.App;
using Core.Domain.Errors;
using Core.Extensions;
using Redux;

namespace Core.Domain.Search.Brands
{
    public class BrandsActionCreator
    {
        private IAction BrandsRequest()
        {
            return new BrandsRequested();
        }

        private IAction BrandsRequestFailed(Error error)
        {
            return new BrandsRequestFailed(error);
        }

        private IAction BrandsRequestSucceeded(IEnumerable<Brand> results)
        {
            return new BrandsRequestSucceeded(results);
        }

        public StoreExtensions.ActionsCreator<AppState> RequestBrands(CompositeDisposable disposables,
            bool fromPresenter)
        {
            return (dispatch, state) =>
            {
                // The requested action is dispatched synchronously on the calling thread when the
                // thunk runs, because Observable.Return evaluates its argument immediately;
                // StartWith with no values prepends nothing, and only the later steps run on the
                // background scheduler.
                Observable.Return(dispatch(BrandsRequest()))
                    .StartWith()
                    .SelectMany(GetBrands(state))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                    {
                        dispatch(BrandsRequestSucceeded(response.Results));
                        if (!fromPresenter)
                            disposables.Clear();
                    },
                        error =>
                        {
                            dispatch(BrandsRequestFailed(ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                                disposables.Clear();
                        }
                    ).DisposeWith(disposables);
            };
        }

        /// <summary>
        /// A non-null cached Result, even an empty list, skips the API; the cached branch wraps it
        /// as a successful ApiResult, and the dispatched action passed in is ignored.
        /// </summary>
        private Func<IAction, IObservable<ApiResult<IEnumerable<Brand>>>> GetBrands(Func<AppState> state) =>
            _ =>
                state()?.SearchState?.Brands?.Result == null
                    ? ZALNODORApp.Api.GetBrands()
                    : Observable.Return(new ApiResult<IEnumerable<Brand>>
                    {
                        Results = state()?.SearchState?.Brands?.Result,
                        Success = true,
                    });
    }
}
