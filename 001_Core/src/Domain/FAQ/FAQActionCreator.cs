/*
 * Loads FAQ entries into the app store through a thunk-style action creator, dispatching a
 * requested action first and then either a succeeded or a failed action. GetFaqs reuses the FAQs
 * already held in FAQState and calls the API only when no result is stored. The work is subscribed
 * on the background scheduler, and the subscription is added to the caller's CompositeDisposable.
 * For callers that are not presenters, that container is cleared as soon as a result or an error
 * arrives.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Data.Network;
using Core.Domain.Errors;
using Core.Domain.App;
using Core.Extensions;
using Redux;

namespace Core.Domain.FAQ
{
    public class FAQActionCreator
    {
        private IAction FAQRequest()
        {
            return new FAQRequested();
        }

        private IAction FAQRequestFailed(Error error)
        {
            return new FAQRequestFailed(error);
        }

        private IAction FAQRequestSucceeded(IEnumerable<FAQItem> faqs)
        {
            return new FAQRequestSucceeded(faqs);
        }

        public StoreExtensions.ActionsCreator<AppState> RequestFAQs(string lang, string scope, CompositeDisposable disposables, bool fromPresenter)
        {
            return (dispatch, state) => {
                // The requested action is dispatched before any fetch starts, so reducers see the
                // load begin; its return value only seeds the observable chain.
                IAction init = dispatch(this.FAQRequest());
                Observable
                .Return(init).SelectMany(this.GetFaqs(state, lang, scope))
                .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                .Subscribe(
                    response =>
                    {
                        dispatch(FAQRequestSucceeded(response.Results));

                        // Clear disposes every subscription in the shared container, not only this
                        // one, so a non-presenter caller should pass a container it owns.
                        if(!fromPresenter)
                        disposables.Clear();
                    },
                    error =>
                    {
                        dispatch(FAQRequestFailed(ErrorFactory.CreateError(error)));

                        if(!fromPresenter)
                        disposables.Clear();
                    }
                ).DisposeWith(disposables);               
            };
        }

        private Func<IAction, IObservable<ApiResult<IEnumerable<FAQItem>>>> GetFaqs(Func<AppState> state, string locale_iso, string scope)
        {
            // A stored non-null Result is wrapped in a successful ApiResult, so lang and scope
            // only take effect while nothing is cached.
            return _ =>
                state.Invoke()?.FAQState?.FAQs?.Result == null
                    ? ZALNODORApp.Api.GetFaq(locale_iso, scope)
                    : Observable.Return(new ApiResult<IEnumerable<FAQItem>>
                    {
                        Results = state.Invoke()?.FAQState?.FAQs?.Result,
                        Success = true
                    });
        }
    }
}
