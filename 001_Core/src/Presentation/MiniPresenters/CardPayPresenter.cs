/*
 * Drives a card payment view for two providers. It loads the Cardlink page or the Viva redirect
 * HTML into the view, reads the text the page returns in ParseResult, and dispatches success or
 * failure actions to the app store. It also subscribes to store streams for Cardlink and Viva
 * completion and for the vehicle list. A completed payment starts a fresh vehicle search, and the
 * arrival of that search's results shows the payment-complete screen. These reactions need
 * StartSubscriptions to have run, and every subscription is released through Disposables.
 */
using System;
using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Data.DTO.Cards;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Domain.Reservation;
using Core.Domain.Search;
using Core.Domain.Search.VehicleGroups;
using Core.Extensions;
using Core.Presentation.Base;
using Newtonsoft.Json;

namespace Core.Presentation.MiniPresenters
{
    public class CardPayPresenter: BasePresenter<ICardPayView>
    {
        private readonly IAccountManager _accountManager;
        private readonly SearchActionCreator _searchActionCreator;
        private readonly ReservationActionCreator _reservationActionCreator;
        private readonly VehicleGroupsActionCreator _vehicleGroupsActionCreator;

        public CardPayPresenter(SearchActionCreator searchActionCreator, ReservationActionCreator reservationActionCreator, VehicleGroupsActionCreator vehicleGroupsActionCreator, IAccountManager accountManager, AppActionCreator appActionCreator) : base(appActionCreator)
        {
            _accountManager = accountManager;
            _searchActionCreator = searchActionCreator;
            _reservationActionCreator = reservationActionCreator;
            _vehicleGroupsActionCreator = vehicleGroupsActionCreator;
        }

        public override void StartSubscriptions()
        {
            // Each subscription is added to Disposables, so disposing that collection stops all
            // three handlers together.
            ReservationInteractor.CardlinkPaid.Subscribe(OnCardlink).DisposeWith(Disposables);
            ReservationInteractor.VivaPaid.Subscribe(OnViva).DisposeWith(Disposables);
            SearchInteractor.Vehicles.Subscribe(OnVehicles).DisposeWith(Disposables);
        }

        private void OnCardlink(Async<bool?> async)
        {
            // While the request is loading, the frame is cleared and a spinner is shown. The Viva
            // handler below has no loading branch and reacts only to errors and results.
            if (async.Loading)
            {
                View?.ShowFrame(null);
                View?.ShowLoading(true);
            }

            // An error takes precedence over a result. With neither an error nor a result, nothing
            // is dispatched.
            if (async.Error != null)
            {
                View?.ShowLoading(false);
                ZALNODORApp.Store.Dispatch(new VehicleReservationCancellationRequestFailed(async.Error));
            }
            else if (async.Result != null)
            {
                View?.ShowLoading(false);
                // On success the current search terms are run again so the vehicle list refreshes.
                // That search's result later reaches OnVehicles, which shows the payment-complete
                // screen.
                ZALNODORApp.Store.Dispatch(_searchActionCreator.Search(ZALNODORApp.Store.GetState().SearchState.SearchTerms, _accountManager, Disposables, true, false));
                ZALNODORApp.Store.Dispatch(new VehicleReservationCancellationRequestSucceeded());
            }
        }
        private void OnViva(Async<bool?> async)
        {
            if (async.Error != null)
            {
                View?.ShowLoading(false);
                ZALNODORApp.Store.Dispatch(new VehicleReservationCancellationRequestFailed(async.Error));
            }
            else if (async.Result != null)
            {
                View?.ShowLoading(false);
                ZALNODORApp.Store.Dispatch(_searchActionCreator.Search(ZALNODORApp.Store.GetState().SearchState.SearchTerms, _accountManager, Disposables, true, false));
                ZALNODORApp.Store.Dispatch(new VehicleReservationCancellationRequestSucceeded());
            }
        }

        /// <summary>
        /// Reads the reservation id from the current report, so ReservationReport and its
        /// Reservation must be present when this is called.
        /// </summary>
        public void VivaPayWithRedirect()
        {
            ZALNODORApp.Store.Dispatch(_reservationActionCreator
                .RequestVivaAfterRedirectCancelation(ZALNODORApp.Store.GetState().ReservationState.ReservationReport
                    .Reservation.Id, false, _accountManager, Disposables, _searchActionCreator, _vehicleGroupsActionCreator, true));
        }

        public void ParseResult(string textResult)
        {
            // If any link from the state down to PrimaryMethod is missing, the fallback cannot
            // match, so the text goes down the Cardlink path. Only the exact lowercase "viva"
            // takes the Viva branch.
            if ((ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation?.Member?.Payment?.PrimaryMethod ?? string.Empty) == "viva")
            {
                // Any occurrence of "true" counts as success, so both {"ok":true} and a word such
                // as "untrue" pass this check.
                if (textResult.Contains("true"))
                {
                    VivaPayWithRedirect();
                }
                else
                {
                    ZALNODORApp.Store.Dispatch(new VivaPayFailed(new VivaErrored()));
                }
            }
            else
            {
                Data.Network.ApiResult<string> apiResult;
                try
                {
                    // Backslashes become spaces so that escaped JSON parses, for example
                    // {\"Success\":true} becomes { "Success":true}. Malformed text is caught here
                    // and treated as null.
                    apiResult = JsonConvert.DeserializeObject<Data.Network.ApiResult<string>>(textResult.Replace('\\', ' '));
                }
                catch (Exception e)
                {
                    apiResult = null;
                }

                // Text that cannot be parsed reports the default Cardlink failure text. Success
                // true reports success. Any other result passes the server's Description on as the
                // error message.
                if (apiResult == null)
                {
                    CardLinkPayFailed(new CardlinkPaymentFailed().ToString());
                }
                else if (apiResult.Success)
                {
                    CardLinkPaySucceeded();
                }
                else
                {
                    CardLinkPayFailed(apiResult.Description);
                }
            }
        }

        public void CardLinkPaySucceeded()
        {
            ZALNODORApp.Store.Dispatch(new CardlinkPaySucceeded());
        }

        public void CardLinkPayFailed(string error)
        {
            ZALNODORApp.Store.Dispatch(new CardlinkPayFailed(new GenericErrorWithMessage(error)));
        }

        public void StartCardLinkPayment()
        {
            ZALNODORApp.Store.Dispatch(new CardlinkPayRequested());
        }

        /// <summary>
        /// The view gets the reservation id as text plus the account token, but only when the
        /// reservation state and its ReservationId both exist.
        /// </summary>
        public void PrepareCardlinkUrl()
        {
            if (ZALNODORApp.Store.GetState().ReservationState != null && ZALNODORApp.Store.GetState().ReservationState
                    .ReservationId != null)
            {
                View?.LoadUrl(ZALNODORApp.Store.GetState().ReservationState
                    .ReservationId.Id.ToString(), _accountManager.GetTokenOnly());
            }
        }

        public void PrepareViva(VivaChargeToken vivaChargeToken)
        {
            View?.LoadHtml(vivaChargeToken.HTMLRedirect);
        }

        /// <summary>
        /// An error hides the spinner and shows the error. A non-null vehicle list, such as the one
        /// from the post-payment search, shows the payment-complete screen.
        /// </summary>
        private void OnVehicles(Async<ImmutableList<Vehicle>> async)
        {
            if (async.Error != null)
            {
                View?.ShowLoading(false);
                View?.ShowError(async.Error);
            }
            else if (async.Result != null)
            {
                View?.ShowPaymentComplete();
            }
        }
    }
}
