/*
 * Loads the signed-in account's reservation history and shows it on the view. StartSubscriptions
 * dispatches the history request through the store, then subscribes to
 * ProfileInteractor.ReservationHistory. Each Async update from that stream drives the loading
 * indicator, an error message or the list. The currency shown with the list is read from the
 * company state in the global store each time a result arrives.
 */
using Core.Domain.App;
using Core.Domain.Async;
using Core.Domain.Auth;
using Core.Domain.Profile;
using Core.Domain.Profile.ReservationHistory;
using Core.Presentation.Base;
using System;
using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Extensions;

namespace Core.Presentation.Profile.History
{
    public class ReservationHistoryPresenter : BasePresenter<IReservationHistoryView>
    {
        #region [Fields]

        private readonly IAccountManager _accountManager;
        private readonly ReservationHistoryActionCreator _reservationHistoryActionCreator;

        #endregion

        #region [Constructors]

        public ReservationHistoryPresenter(IAccountManager accountManager, AppActionCreator appActionCreator, ReservationHistoryActionCreator reservationHistoryActionCreator) : base(appActionCreator)
        {
            _accountManager = accountManager;
            _reservationHistoryActionCreator = reservationHistoryActionCreator;
        }

        #endregion

        public override void StartSubscriptions()
        {
            // The account manager and the presenter's Disposables are handed to the action
            // creator, so the request uses the same disposal collection as the subscription below.
            ZALNODORApp.Store.Dispatch(_reservationHistoryActionCreator.RequestReservationHistory(_accountManager, Disposables));
            ProfileInteractor.ReservationHistory.Subscribe(OnReservationHistory).DisposeWith(Disposables);
            ZALNODORApp.Store.Dispatch(AppActionCreator.ResetError);
        }

        private void OnReservationHistory(Async<ImmutableList<ReservationHistory>> async)
        {
            // The loading flag is forwarded on every update, before the error or the result is
            // checked.
            View?.ShowLoading(async.Loading);
            if (async.Error != null)
            {
                View?.ShowError(async.Error);
                return;
            }

            if (async.Result != null)
            {
                var currency = ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.Currency ?? string.Empty;
                // If the company, its info or its currency string is missing or empty, the
                // fallback pair ("€", true) is passed. For example, a stored currency of null
                // gives that pair; any other currency goes through ToCurrencySymbol.
                View?.ShowReservationHistory(async.Result.ToImmutableList(), ZALNODORApp.Store.GetState()?.CompanyState?.Company == null || ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info == null || string.IsNullOrEmpty(currency) ? ("€", true) : currency.ToCurrencySymbol());
            }
        }
    }
}
