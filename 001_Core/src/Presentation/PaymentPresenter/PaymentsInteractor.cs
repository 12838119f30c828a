/*
 * Derives three UI-state streams from the payment held in reservation state. Each stream passes on
 * only changes of that payment and ignores an Id of -1, which StartPayment uses by default. A
 * payment not yet Done yields PaymentStarted with its provider and URL. A Done payment yields
 * PaymentFinished when it has no error, or PaymentErrored with its Id and error when it has one.
 * Each property read builds a new pipeline.
 */
using Core.Domain.App;
using Core.Domain.Errors;
using Core.Presentation.Base;
using Core.Presentation.PaymentPresenter.UiStates;
using System;
using System.Reactive.Linq;

namespace Core.Presentation.PaymentPresenter
{
    public class PaymentsInteractor
    {
        public IObservable<UiState> PaymentStarted =>
            ZALNODORApp.Store
                .Select(state => state.ReservationState.Payment)
                .DistinctUntilChanged()
                .Where(async => async.Id != -1 && !async.Done)
                .Select(async =>
                    new Presentation.PaymentPresenter.UiStates.PaymentStarted(async.Provider, async.Url));

        public IObservable<UiState> PaymentFinished =>
            ZALNODORApp.Store
                .Select(state => state.ReservationState.Payment)
                .DistinctUntilChanged()
                .Where(async => async.Id != -1 && async.Error == null && async.Done)
                .Select(async =>
                    new Presentation.PaymentPresenter.UiStates.PaymentFinished());

        public IObservable<UiState> PaymentErrored =>
            ZALNODORApp.Store
                .Select(state => state.ReservationState.Payment)
                .DistinctUntilChanged()
                .Where(async => async.Id != -1 && async.Error != null && async.Done)
                .Select(async =>
                    new Presentation.PaymentPresenter.UiStates.PaymentErrored(async.Id, async.Error));
    }
}
