/*
 * Presents the payment web view. A close event from the view becomes a CloseWebView state emitted
 * locally. A response event is parsed, and a Cardlink outcome is dispatched to the store as
 * SuccessInPayment or ErrorInPayment. The view's states come from merging the interactor's
 * started, finished and errored streams with the local emitter.
 */
using Core.Domain.App;
using static Core.Domain.App.Constants;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Domain.Search;
using Core.Domain.Search.VehicleGroups;
using Core.Extensions;
using Core.Presentation.Base;
using Core.Presentation.PaymentPresenter.UiEvents;
using Core.Presentation.PaymentPresenter.UiStates;
using Newtonsoft.Json;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Core.Presentation.PaymentPresenter
{
    public class PaymentsPresenter : ComponentPresenter
    {
        private readonly PaymentsInteractor _paymentsInteractor;

        public PaymentsPresenter(PaymentsInteractor paymentsInteractor)
        {
            _paymentsInteractor = paymentsInteractor;
        }

        protected override void HandleUiEvents(UiEvent uiEvent)
        {
            string result = "";
            switch (uiEvent)
            {
                case WebViewCloseClicked _:
                    _emitter.OnNext(new CloseWebView());
                    return;
                case ParseWebViewResult parseWebViewResult:
                    result = parseWebViewResult.Response;
                    break;
                default:
                    return;
            }
            // Only a ParseWebViewResult reaches this point, because close events return after
            // emitting and unknown events are ignored.
            ParseResult(result);
        }

        private void ParseResult(string textResult)
        {

            var provider = ZALNODORApp.Store.GetState()?.ReservationState?.Payment?.Provider ?? null;
            Data.Network.ApiResult<string> apiResult;
            try
            {
                // Backslashes are turned into spaces so that escaped JSON parses. Malformed text
                // is caught and becomes null.
                apiResult = JsonConvert.DeserializeObject<Data.Network.ApiResult<string>>(textResult.Replace('\\', ' '));
            }
            catch (Exception e)
            {
                apiResult = null;
            }
            // Unparseable text is an error whatever the provider. A parsed result is acted on only
            // when the stored provider is CardLink; otherwise nothing is dispatched.
            if (apiResult == null)
            {
                ZALNODORApp.Store.Dispatch(new Presentation.PaymentPresenter.UiStates.ErrorInPayment(new CardlinkFailed()));
            }
            else if(provider != null && provider == Provider.CardLink)
            {
                if (apiResult.Success)
                    ZALNODORApp.Store.Dispatch(new SuccessInPayment());
                else
                    ZALNODORApp.Store.Dispatch(new Presentation.PaymentPresenter.UiStates.ErrorInPayment(new GenericErrorWithMessage(apiResult.Description)));
            }
        }


        protected override IObservable<UiState> MergeUiStates()
        {
            // ResetError is dispatched each time the merged stream is built, before any source is
            // subscribed.
            ZALNODORApp.Store.Dispatch(new ResetError());
            return Observable.Merge(
                _paymentsInteractor.PaymentStarted,
                _paymentsInteractor.PaymentFinished,
                _emitter,
                _paymentsInteractor.PaymentErrored
            ).Catch<UiState, Exception>(
                exception => Observable.Return(new Map.States.ErrorState(ErrorFactory.CreateError(exception)))
            ).ManageThreading();
        }
    }
}
