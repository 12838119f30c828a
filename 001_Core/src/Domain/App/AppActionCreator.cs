/*
 * Runs app initialization as a thunk-style action creator. When the returned delegate executes, it
 * dispatches an init-requested action, calls the initialization API on the background scheduler,
 * then dispatches the fetched company followed by a success action carrying the whole result, or a
 * failure action on error. The subscription is registered in the caller's CompositeDisposable.
 * With fromPresenter false, that collection is cleared as the success handler is built and again
 * on failure.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Data.Network;
using Core.Domain.Errors;
using Core.Extensions;
using Core.Presentation.Base;
using Redux;
using IAction = Redux.IAction;
using Unit = System.Reactive.Unit;

namespace Core.Domain.App
{
    public class AppActionCreator
    {
        public IAction ResetError => new ResetError();
        public IAction NoInternet => new NoInternet();

        IAction InitializationRequest() => new Init.InitRequested();
        IAction InitializationFailed(Error error) => new Init.InitRequestedFailed(error);
        IAction InitializationSucceeded(InitData results) => new Init.InitRequestedSucceded(results);

        IAction CompanyFetched(Data.DTO.Company company) => new Company.CompanyFetched(company);

        public StoreExtensions.ActionsCreator<AppState> RequestInitialization(CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) =>
            {
                // The init-requested action is dispatched synchronously as soon as the thunk runs,
                // not on subscription; the action it returns only seeds SelectMany, which ignores
                // it and starts the API call.
                Observable.Return(dispatch.Invoke(this.InitializationRequest()))
                    .StartWith()
                    .SelectMany(GetInitData(state))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(
                        OnInit(dispatch, disposables, fromPresenter),
                        error =>
                        {
                            // Errors from the API or from the success handler's dispatches land
                            // here and become a single InitRequestedFailed action.
                            dispatch.Invoke(this.InitializationFailed(ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        }
                    )
                    .DisposeWith(disposables);
            };
        }

        Func<IAction, IObservable<ApiResult<InitData>>> GetInitData(Func<AppState> state)
        {
            // The incoming action is discarded, so each emission starts a fresh initialization
            // request.
            return _ => ZALNODORApp.Api.GetInitialization();
        }
        Action<ApiResult<InitData>> OnInit(Dispatcher dispatch, CompositeDisposable disposables, bool fromPresenter)
        {
            // This clear runs when OnInit is called while the Subscribe arguments are evaluated,
            // which is before DisposeWith adds the new subscription.
            if (!fromPresenter)
            {
                disposables.Clear();
            }
            
            return response =>
            {
                // The company is dispatched before the success action, so the company slice
                // already holds it when success is reduced.
                dispatch.Invoke(this.CompanyFetched(response.Results.Company));
                dispatch.Invoke(this.InitializationSucceeded(response.Results));
            };
        }
    }
}
