/*
 * Passes the reservation streams to the reservation view: loading, the reservation report, errors
 * and the end time of the active reservation. StartSubscriptions ties each subscription to
 * Disposables and then clears the app error. When a report arrives, it looks up a currency symbol
 * in the company info held in the store, falling back to a euro pair. After showing the report, it
 * dispatches a search-result selection of -1 and clears the error again. The end time is turned
 * into the span left between now (in UTC) and that end.
 */
using System;
using Core.Domain.App;
using Core.Domain.Reservation;
using Core.Domain.Search;
using Core.Extensions;
using Core.Presentation.Base;

namespace Core.Presentation.Reservation
{
    public class ReservationPresenter : BasePresenter<IReservationView>
    {
        /// <summary>
        /// Only used after a report arrives, to dispatch the search-result selection.
        /// </summary>
        private readonly SearchActionCreator _searchActionCreator;

        public ReservationPresenter(AppActionCreator appActionCreator, SearchActionCreator searchActionCreator)
            : base(appActionCreator)
        {
            _searchActionCreator = searchActionCreator;
        }

        public override void StartSubscriptions()
        {
            ReservationInteractor.Loading.Subscribe(OnLoading)
                .DisposeWith(Disposables);

            ReservationInteractor.ReservationReport.Subscribe(OnReportReceived)
                .DisposeWith(Disposables);

            ReservationInteractor.Error.Subscribe(OnError)
                .DisposeWith(Disposables);

            ReservationInteractor.ActiveReservationTime.Subscribe(OnActiveTime)
                .DisposeWith(Disposables);

            // Runs after the subscriptions are in place, so the error held in the store is cleared
            // once per start.
            ZALNODORApp.Store.Dispatch(AppActionCreator.ResetError);
        }

        void OnLoading(bool loading)
        {
            View?.ShowLoading(loading);
        }

        void OnReportReceived(Data.DTO.ReservationReport report)
        {
            // A null emission is ignored, so the view keeps what it showed and neither dispatch
            // below runs.
            if (report == null)
                return;

            // Empty whenever the state, company state, company, info or currency is missing.
            var currency = ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.Currency ?? string.Empty;

            // Falls back to the tuple ("€", true) when the company or its info is missing or the
            // currency is empty; otherwise it uses ToCurrencySymbol on the currency code.
            View?.ShowReservationReport(report,
                ZALNODORApp.Store.GetState().CompanyState.Company == null || ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info == null || string.IsNullOrEmpty(currency)
                    ? ("€",true)
                    : currency.ToCurrencySymbol());

            ZALNODORApp.Store.Dispatch(_searchActionCreator.SelectSearchResult(-1));
            ZALNODORApp.Store.Dispatch(AppActionCreator.ResetError);
        }

        void OnActiveTime(DateTime endTime)
        {
            // endTime is treated as UTC; for example, an end of 12:30:00 UTC at 12:00:00 UTC gives
            // 30 minutes, and an end already passed gives a negative span.
            var localEndTime = TimeSpan.FromSeconds((endTime - DateTime.Now.ToUniversalTime()).TotalSeconds);
            View?.ShowStopTime(localEndTime);
        }

        void OnError(Domain.Errors.Error error)
        {
            View?.ShowError(error);
        }
    }
}
