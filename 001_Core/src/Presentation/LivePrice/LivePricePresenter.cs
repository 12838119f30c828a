/*
 * Drives the live-price screen of an active trip by wiring store observables to view calls and
 * dispatching actions to the Redux store. StartSubscriptions attaches every handler and asks for
 * one price immediately; the first price that then arrives only starts the polling timer in
 * RequestPrice, and later prices are shown. Ending a trip stops polling and animates the returned
 * end conditions one per second, after which Pay dispatches a provider-specific payment action
 * whose outcome comes back through the payment handlers. Those handlers resume polling on error
 * and request telemetry on success, while the one polling timer lives outside Disposables and is
 * disposed by DetachView, EndTrip or a new RequestPrice.
 */
namespace Core.Presentation.LivePrice
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Reactive.Linq;
    using Base;
    using Core.Data.DTO;
    using Core.Data.DTO.Cards;
    using Core.Data.Network;
    using Core.Domain.App;
    using Core.Domain.Async;
    using Core.Domain.Auth;
    using Core.Domain.Errors;
    using Core.Domain.LivePrice;
    using Core.Domain.Lock.Damages;
    using Core.Domain.Profile.Cards;
    using Core.Domain.Reservation;
    using Core.Extensions;
    using Core.Presentation.Map.States;
    using Newtonsoft.Json;
    using Redux;
    using Dto = Data.DTO;
    using System.Collections.Generic;

    /// <summary>
    /// Keeps no copy of reservation or company data: every value is read from
    /// ZALNODORApp.Store.GetState() at the moment it is needed, and the only mutable fields are the
    /// polling timer and the first-price flag.
    /// </summary>
    public class LivePricePresenter : BasePresenter<ILivePriceView>, ILivePricePresenter
    {
        private readonly IAccountManager _accountManager;
        private readonly LivePriceActionCreator _livePriceActionCreator;
        private readonly ReservationActionCreator _reservationActionCreator;
        private readonly CardsActionCreator _cardsActionCreator;
        private readonly DamagesActionCreator _damagesActionCreator;
        /// <summary>
        /// Polling subscription built by RequestPrice; it is not added to Disposables, so it has to
        /// be disposed explicitly, and null means no polling is running.
        /// </summary>
        private IDisposable _timer;
        /// <summary>
        /// Precondition counts picked by FindNumberOfPreconditions: 6 for a non-floating electric
        /// vehicle, 5 for any other non-floating one, 4 otherwise.
        /// </summary>
        public const int AllPreconditions = 6;
        public const int StationPreconditions = 5;
        public const int FloatingPreconditions = 4;
        /// <summary>
        /// While true, the next LivePrice value only starts polling and is not displayed.
        /// </summary>
        private bool _firstTime = true;

        public LivePricePresenter(IAccountManager accountManager, AppActionCreator appActionCreator, LivePriceActionCreator livePriceActionCreator, ReservationActionCreator reservationActionCreator, DamagesActionCreator damagesActionCreator, CardsActionCreator cardsActionCreator) : base(appActionCreator)
        {
            this._accountManager = accountManager;
            this._livePriceActionCreator = livePriceActionCreator;
            this._reservationActionCreator = reservationActionCreator;
            this._cardsActionCreator = cardsActionCreator;
            this._damagesActionCreator = damagesActionCreator;
        }

        public override void DetachView()
        {
            base.DetachView();
            // The timer is outside Disposables, so the base detach does not stop it; clearing the
            // field lets a later RequestPrice start from nothing.
            this._timer?.Dispose();
            this._timer = null;
        }

        public override void StartSubscriptions()
        {
            // Clears damage state before any handler below is attached.
            ZALNODORApp.Store.Dispatch(this._damagesActionCreator.ResetDamages());

            AppInteractor.HasRentalState.Subscribe(OnRentalState).DisposeWith(this.Disposables);
            AppInteractor.HasSharingState.Subscribe(OnSharingState).DisposeWith(this.Disposables);

            LivePriceInteractor.Loading.Subscribe(this.OnLoading).DisposeWith(this.Disposables);
            LivePriceInteractor.Error.Subscribe(this.OnError).DisposeWith(this.Disposables);
            LivePriceInteractor.LivePrice.Subscribe(this.OnLivePrice).DisposeWith(this.Disposables);
            LivePriceInteractor.Geofence.Subscribe(this.OnGeofence).DisposeWith(this.Disposables);
            LivePriceInteractor.UnlockTime.Subscribe(this.OnUnlockTime).DisposeWith(this.Disposables);

            ReservationInteractor.ReservationEndedReport.Subscribe(this.OnTripEnded).DisposeWith(this.Disposables);
            ReservationInteractor.CardlinkPaid.Subscribe(this.OnCardlink).DisposeWith(this.Disposables);
            ReservationInteractor.VivaPaid.Subscribe(this.OnViva).DisposeWith(this.Disposables);
            ReservationInteractor.VivaPayNeedsRedirect.Subscribe(this.OnVivaNeedsRedirect).DisposeWith(this.Disposables);
            ReservationInteractor.PaymentExpressPaid.Subscribe(this.OnPaymentExpress).DisposeWith(this.Disposables);
            ReservationInteractor.PaypassPaid.Subscribe(this.OnPaypass).DisposeWith(this.Disposables);
            ReservationInteractor.PaypalPaid.Subscribe(this.OnPaypal).DisposeWith(this.Disposables);

            AppInteractor.ShareReservationState.Subscribe(this.OnReservation).DisposeWith(this.Disposables);
            // One immediate price request, sent before any polling timer exists.
            this.RequestFirstTime();
            ZALNODORApp.Store.Dispatch(this.AppActionCreator.ResetError);
            // Re-armed after subscribing, so the next LivePrice value handled starts the polling
            // timer instead of being shown.
            this._firstTime = true;
        }

        public void CancelPayment()
        {
            // Cancelling is reported through the failure action carrying a cancellation error, not
            // through a separate action.
            ZALNODORApp.Store.Dispatch(new CardlinkPayFailed(new CardlinkCancelled()));
        }

        public void RequestFirstTime()
        {
            // The same request every polling tick dispatches.
            ZALNODORApp.Store.Dispatch(this._livePriceActionCreator.RequestPrice(this._accountManager));
        }

        /// <summary>
        /// Replaces any running timer with a new schedule: one request after Constants.PriceDelay
        /// seconds, a second one ComputeTimespan() seconds later, then one every 60 seconds. For
        /// example, with a 45-second span the ticks fall at PriceDelay, PriceDelay + 45, PriceDelay
        /// + 105, PriceDelay + 165 and so on.
        /// </summary>
        public void RequestPrice()
        {
            if (this._timer != null)
            {
                this._timer.Dispose();
            }

            // Take(2) ends the periodic timer after its second tick so Concat moves on to the
            // fixed 60-second interval; ComputeTimespan is evaluated only once, here.
            this._timer = Observable.Concat(Observable.Take(Observable.Timer(TimeSpan.FromSeconds(Constants.PriceDelay), TimeSpan.FromSeconds(this.ComputeTimespan())), 2), Observable.Interval(TimeSpan.FromSeconds(60)))
                .Subscribe(a => ZALNODORApp.Store.Dispatch(this._livePriceActionCreator.RequestPrice(this._accountManager)));
        }

        private void OnRentalState(UiState state)
        {
            // Any other UiState kind is ignored.
            if (state is ShowRentalState showHasRentals)
            {
                this.View?.SetRental(showHasRentals.HasRental);
            }
        }

        private void OnSharingState(UiState state)
        {
            if (state is ShowSharingState showSharingState)
            {
                this.View?.SetSharing(showSharingState.HasSharing);
            }
        }

        private void OnLoading(bool loading)
        {
            this.View?.ShowLoading(loading);
        }

        public void InfoClicked()
        {
            // Null-propagation covers every missing link from company down to the information URL;
            // a missing or empty value falls back to a fixed default address.
            string url = ZALNODORApp.Store.GetState().CompanyState?.Company?.Info?.Url?.Information;
            this.View?.ShowInfo(string.IsNullOrEmpty(url) ? "https://www.quarolix.com/" : url);
        }

        private void OnLivePrice(LivePricing livePrice)
        {
            // First value after StartSubscriptions: start polling, clear the flag, and skip
            // display.
            if (this._firstTime)
            {
                this.RequestPrice();
                this._firstTime = false;
                return;
            }

            if (livePrice != null)
            {
                // The symbol comes from the company currency code when company, info and code are
                // all present; otherwise the euro sign with true is passed, the same fallback
                // AskForTripEnd uses.
                this.View?.ShowPrice(livePrice, ZALNODORApp.Store.GetState().CompanyState.Company != null && ZALNODORApp.Store.GetState().CompanyState.Company.Info != null && !string.IsNullOrEmpty(ZALNODORApp.Store.GetState().CompanyState.Company.Info.Currency) ? ZALNODORApp.Store.GetState().CompanyState.Company.Info.Currency.ToCurrencySymbol() : ("€", true));
            }
        }

        /// <summary>
        /// Loading is checked on its own, then error before result. While loading, the card frame
        /// opens for the current reservation id with the account token, so
        /// ReservationReport.Reservation must already be set. An error restarts price polling and
        /// shows the error; a non-null result requests telemetry instead.
        /// </summary>
        private void OnCardlink(Async<bool?> async)
        {
            if (async.Loading)
            {
                this.View?.ShowCardlinkFrame(ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Id.ToString(), this._accountManager.GetTokenOnly());
                this.View?.ShowPaymentInProcess(true);
            }

            if (async.Error != null)
            {
                this.RequestPrice();
                this.View?.ShowError(async.Error);
            }
            else if (async.Result != null)
            {
                ZALNODORApp.Store.Dispatch(this._reservationActionCreator.RequestTelemetry(this._accountManager, this.Disposables, true));
            }
        }

        /// <summary>
        /// Pre-trip and detail stages return to the map, NeedsLocking shows payment completion with
        /// CheckNavigationAfterPayment supplying the flag, and OnTrip or any unlisted stage changes
        /// nothing.
        /// </summary>
        private void OnReservation(ShareReservationStage stage)
        {
            switch (stage)
            {
                case ShareReservationStage.NormalState:
                case ShareReservationStage.VehicleDetailsState:
                case ShareReservationStage.StationDetailsState:
                case ShareReservationStage.StationDetailsStateOnTrip:
                case ShareReservationStage.NeedsVerification:
                case ShareReservationStage.NeedsUnlocking:
                    this.View.ShowMap();
                    break;
                case ShareReservationStage.NeedsLocking:
                    this.View?.ShowPaymentComplete(this.CheckNavigationAfterPayment());
                    break;
                case ShareReservationStage.OnTrip:
                    break;
            }
        }

        /// <summary>
        /// Same shape as OnCardlink, except that loading only marks the payment in process, with
        /// false, and opens no frame.
        /// </summary>
        private void OnViva(Async<bool?> async)
        {
            if (async.Loading)
            {
                this.View?.ShowPaymentInProcess(false);
            }

            if (async.Error != null)
            {
                this.RequestPrice();
                this.View?.ShowError(async.Error);
            }
            else if (async.Result != null)
            {
                ZALNODORApp.Store.Dispatch(this._reservationActionCreator.RequestTelemetry(this._accountManager, this.Disposables, true));
            }
        }

        /// <summary>
        /// Null results are ignored. With an empty HTMLRedirect no frame is shown and the follow-up
        /// payment is dispatched at once, the same request VivaPayWithRedirect sends; otherwise the
        /// view shows the redirect frame.
        /// </summary>
        private void OnVivaNeedsRedirect(Async<VivaChargeToken> async)
        {
            if (async.Result != null)
            {
                if (string.IsNullOrEmpty(async.Result.HTMLRedirect))
                {
                    ZALNODORApp.Store.Dispatch(this._cardsActionCreator.RequestVivaWalletPaymentAfterRedirect(ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Id, this._accountManager, this.Disposables, true));
                    return;
                }

                this.View?.ShowVivaFrame(async.Result);
            }
        }

        /// <summary>
        /// Also reached from ParseResult when the text result contains "true".
        /// </summary>
        public void VivaPayWithRedirect()
        {
            ZALNODORApp.Store.Dispatch(this._cardsActionCreator.RequestVivaWalletPaymentAfterRedirect(ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Id, this._accountManager, this.Disposables, true));
        }

        /// <summary>
        /// Same shape as OnViva for this provider's result stream.
        /// </summary>
        private void OnPaypass(Async<bool?> async)
        {
            if (async.Loading)
            {
                this.View?.ShowPaymentInProcess(false);
            }

            if (async.Error != null)
            {
                this.RequestPrice();
                this.View?.ShowError(async.Error);
            }
            else if (async.Result != null)
            {
                ZALNODORApp.Store.Dispatch(this._reservationActionCreator.RequestTelemetry(this._accountManager, this.Disposables, true));
            }
        }

        /// <summary>
        /// Same shape as OnViva for this provider's result stream.
        /// </summary>
        private void OnPaymentExpress(Async<bool?> async)
        {
            if (async.Loading)
            {
                this.View?.ShowPaymentInProcess(false);
            }

            if (async.Error != null)
            {
                this.RequestPrice();
                this.View?.ShowError(async.Error);
            }
            else if (async.Result != null)
            {
                ZALNODORApp.Store.Dispatch(this._reservationActionCreator.RequestTelemetry(this._accountManager, this.Disposables, true));
            }
        }

        /// <summary>
        /// Same shape as OnViva for this provider's result stream.
        /// </summary>
        private void OnPaypal(Async<bool?> async)
        {
            if (async.Loading)
            {
                this.View?.ShowPaymentInProcess(false);
            }

            if (async.Error != null)
            {
                this.RequestPrice();
                this.View?.ShowError(async.Error);
            }
            else if (async.Result != null)
            {
                ZALNODORApp.Store.Dispatch(this._reservationActionCreator.RequestTelemetry(this._accountManager, this.Disposables, true));
            }
        }

        private void OnGeofence(Dto.Geofence geofence)
        {
            // A null geofence leaves the indicator unchanged; otherwise out-of-zone is shown
            // exactly when InsideGeofence is false.
            if (geofence != null)
            {
                this.View?.ShowOutOfZone(!geofence.InsideGeofence);
            }
        }

        private void OnUnlockTime(string unlockTimeUTC)
        {
            // Parsed exactly with the member's own DateTimeFormat in the invariant culture; an
            // empty value or any mismatch with that format returns without touching the view.
            if (string.IsNullOrEmpty(unlockTimeUTC) || !DateTime.TryParseExact(unlockTimeUTC, ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Member.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime answer))
            {
                return;
            }

            this.View?.ShowTimeUnlocked(answer);
        }

        private void OnError(Error error)
        {
            // Three outcomes: an API call failing with NotFound triggers a telemetry refresh
            // instead of an error message, a timeout silently restarts polling, and every other
            // error is shown.
            if (error is ApiCallFailed err && err.HttpCode.Equals("NotFound"))
            {
                ZALNODORApp.Store.Dispatch(this._reservationActionCreator.RequestTelemetry(this._accountManager, this.Disposables, true));
            }
            else if (error is RequestTimedOut)
            {
                this.RequestPrice();
            }
            else
            {
                this.View?.ShowError(error);
            }
        }

        /// <summary>
        /// A missing vehicle, a null IsFloating or a floating vehicle keeps 4; a non-floating one
        /// gets 6 when FuelType is "electric" and 5 otherwise. The dialog is prepared with that
        /// count, but the caller gets one more, e.g. 5 prepared and 6 returned.
        /// </summary>
        private int FindNumberOfPreconditions()
        {
            int answer = FloatingPreconditions;
            Dto.Vehicle vehicle = ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation?.ReservedVehicleDetails;
            if (vehicle != null)
            {
                if (vehicle.IsFloating != null)
                {
                    if (vehicle.IsFloating == false)
                    {
                        answer = vehicle.FuelType.Equals("electric") ? AllPreconditions : StationPreconditions;
                    }
                }
            }

            this.View?.PrepareConditionsDialog(answer);
            return answer + 1;
        }

        /// <summary>
        /// Builds the selector OnTripEnded applies to interval ticks. Tick x below conditions.Count
        /// gives condition x, paired with error x when errors has that many entries and with null
        /// otherwise; the tick equal to the count gives Idle, and any later tick gives
        /// ConditionsMet. With three conditions and two errors: ticks 0 and 1 carry errors, tick 2
        /// carries none, 3 is Idle and 4 is ConditionsMet.
        /// </summary>
        private static Func<long, (Condition, Error)> MatchCondition(List<Condition> conditions, List<Error> errors)
        {
            return (x =>
            {
                if (x < conditions.Count)
                {
                    if (x < errors.Count)
                    {
                        return (conditions[(int)x], errors?[(int)x]);
                    }
                    else
                    {
                        return (conditions[(int)x], null);
                    }
                }
                else if (x == conditions.Count)
                {
                    return (Condition.Idle, null);
                }
                else
                {
                    return (Condition.ConditionsMet, null);
                }
            });
        }

        public void AskForTripEnd()
        {
            Core.Domain.Reservation.ReservationState state = ZALNODORApp.Store.GetState().ReservationState;
            // Every link down to LiveData has to exist and FuelCost has to be above zero for the
            // fuel variant; a missing link or a zero cost gives the plain confirmation.
            if (state.ReservationReport != null && state.ReservationReport.Reservation != null && state.ReservationReport.Reservation.ReservationInformation != null && state.ReservationReport.Reservation.ReservationInformation.Price != null && state.ReservationReport.Reservation.ReservationInformation.Price.LiveData != null && state.ReservationReport.Reservation.ReservationInformation.Price.LiveData.FuelCost > 0)
            {
                this.View?.ShowEndTripConfirmationWithDeltaFuel(state.ReservationReport.Reservation.ReservationInformation.Price.LiveData, ZALNODORApp.Store.GetState().CompanyState.Company != null && ZALNODORApp.Store.GetState().CompanyState.Company.Info != null && !string.IsNullOrEmpty(ZALNODORApp.Store.GetState().CompanyState.Company.Info.Currency) ? ZALNODORApp.Store.GetState().CompanyState.Company.Info.Currency.ToCurrencySymbol() : ("€", true));
            }
            else
            {
                this.View?.ShowEndTripConfirmation();
            }
        }

        /// <summary>
        /// Count + 2 one-second ticks cover each condition, then Idle, then ConditionsMet, while
        /// the dialog is prepared for Count + 1 steps. With 3 conditions, 5 ticks run and the last
        /// appears after 5 seconds. The animation subscription goes into Disposables rather than a
        /// field.
        /// </summary>
        public void OnTripEnded(ReservationEndedReport report)
        {
            int numberOfPreconditionsToMeet = report.Conditions.Count;
            this.View?.PrepareConditionsDialog(numberOfPreconditionsToMeet + 1);

            Observable.Take(Observable.Interval(TimeSpan.FromSeconds(1)), numberOfPreconditionsToMeet + 2)
                .Select(MatchCondition(report.Conditions, report.Errors))
                .ManageThreading()
                .Subscribe(e =>
                    {
                        this.View?.AnimateCondition(e.Item1, numberOfPreconditionsToMeet + 1, e.Item2);
                    })
                .DisposeWith(this.Disposables);

            // Polling resumes only when no error entry is null, which includes an empty Errors
            // list.
            if (!report.Errors.Any(x => x == null))
            {
                this.RequestPrice();
            }
        }

        public void EndTrip()
        {
            // Polling stops before the end request is dispatched, so no timer-driven price request
            // follows it; OnTripEnded, Pay and the error handlers can start polling again.
            this._timer?.Dispose();
            this._timer = null;
            ZALNODORApp.Store.Dispatch(this._reservationActionCreator.RequestReservationEnd(ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Id, false, ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.ReservedVehicleDetails, this._accountManager, this.Disposables, true));
        }

        public void GetTelephoneNumber()
        {
            // Null when any link of the company info chain is missing.
            this.View?.ShowPhoneForCall(ZALNODORApp.Store.GetState()?.CompanyState?.Company?.Info?.Phone?.Emergency);
        }

        /// <summary>
        /// Without an ended-trip report or provider, it shows a connection error, clears
        /// reservation loading and resumes polling. A price of exactly 0 skips charging and
        /// dispatches the provider's succeeded action, falling back to the card action for unknown
        /// providers. A null or non-zero price requests payment from the matching provider, and an
        /// unknown provider then dispatches nothing.
        /// </summary>
        public void Pay()
        {
            ReservationEndedReport state = ZALNODORApp.Store.GetState().ReservationState.ReservationEndedReport;
            if (state == null || state.PaymentProvider == null)
            {
                this.View?.ShowError(new InternetConnectionFailed());
                ZALNODORApp.Store.Dispatch(new ResetReservationLoading());
                this.RequestPrice();
            }
            else if (state.Price != null && state.Price == 0)
            {
                switch (state.PaymentProvider)
                {
                    case "cardlink":
                        ZALNODORApp.Store.Dispatch(new CardlinkPaySucceeded());
                        break;
                    case "viva":
                        ZALNODORApp.Store.Dispatch(new VivaPaySucceeded());
                        break;
                    case "paypal":
                        ZALNODORApp.Store.Dispatch(new PaypalPaySucceeded());
                        break;
                    case "paymentexpress":
                        ZALNODORApp.Store.Dispatch(new PaymentExpressPaySucceeded());
                        break;
                    case "paypass":
                        ZALNODORApp.Store.Dispatch(new PaypassPaySucceeded());
                        break;
                    default:
                        ZALNODORApp.Store.Dispatch(new CardlinkPaySucceeded());
                        break;
                }
            }
            else
            {
                switch (state.PaymentProvider)
                {
                    case "cardlink":
                        ZALNODORApp.Store.Dispatch(new CardlinkPayRequested());
                        break;
                    case "viva":
                        ZALNODORApp.Store.Dispatch(this._cardsActionCreator.RequestVivaNativePayment(this._accountManager, this.Disposables, true));
                        break;
                    case "paypal":
                        ZALNODORApp.Store.Dispatch(this._cardsActionCreator.RequestPaypalPayment(ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Id, this._accountManager, this.Disposables, true));
                        break;
                    case "paymentexpress":
                        ZALNODORApp.Store.Dispatch(this._cardsActionCreator.RequestPaymentExpressPayment(ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Id, this._accountManager, this.Disposables, true));
                        break;
                    case "paypass":
                        ZALNODORApp.Store.Dispatch(this._cardsActionCreator.RequestPaypassPayment(ZALNODORApp.Store.GetState().ReservationState.ReservationReport.Reservation.Id, this._accountManager, this.Disposables, true));
                        break;
                }
            }
        }

        public void PaySucceeded()
        {
            ZALNODORApp.Store.Dispatch(new CardlinkPaySucceeded());
        }

        public void PayFailed(string error)
        {
            ZALNODORApp.Store.Dispatch(new CardlinkPayFailed(new GenericErrorWithMessage(error)));
        }

        /// <summary>
        /// For the viva provider, text containing "true" triggers the follow-up payment and
        /// anything else dispatches a failure. For any other provider the text is read as an
        /// ApiResult&lt;string&gt;, and success or failure is reported through the card actions.
        /// </summary>
        public void ParseResult(string textResult)
        {
            ReservationEndedReport state = ZALNODORApp.Store.GetState().ReservationState.ReservationEndedReport;
            if (state != null && state.PaymentProvider == "viva")
            {
                if (textResult.Contains("true"))
                {
                    this.VivaPayWithRedirect();
                }
                else
                {
                    ZALNODORApp.Store.Dispatch(new VivaPayFailed(new VivaErrored()));
                }

                return;
            }

            ApiResult<string> res;
            try
            {
                // Turning backslashes into spaces means the deserializer never sees escape
                // sequences.
                res = JsonConvert.DeserializeObject<ApiResult<string>>(textResult.Replace('\\', ' '));
            }
            catch (JsonSerializationException)
            {
                res = null;
            }
            catch (Exception)
            {
                res = null;
            }

            // Null covers both a failed parse and a literal null payload, and both report a
            // generic card payment failure.
            if (res == null)
            {
                this.PayFailed(new CardlinkPaymentFailed().ToString());
            }
            else if (res.Success)
            {
                this.PaySucceeded();
            }
            else
            {
                // A parsed but unsuccessful result fails with the server's Description.
                this.PayFailed(res.Description);
            }
        }

        internal bool CheckNavigationAfterPayment()
        {
            // True only when company settings exist and ShowDamages is set.
            return ZALNODORApp.Store.GetState().CompanyState.Company != null && ZALNODORApp.Store.GetState().CompanyState.Company.Settings != null && ZALNODORApp.Store.GetState().CompanyState.Company.Settings.ShowDamages;
        }

        /// <summary>
        /// Gives 60 minus the seconds component of the elapsed trip time, used as the second
        /// polling delay. It falls back to 60 when the report, reservation or
        /// ReservationInformation is missing, or when both unlock time and Duration are null. A
        /// parsable unlock time wins: 125 seconds elapsed gives the component 5, so 60 - 5 = 55.
        /// Otherwise Duration is used: 1 h 2 min 15 s gives 60 - 15 = 45. A whole minute yields 60,
        /// never 0.
        /// </summary>
        internal double ComputeTimespan()
        {
            if (ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport == null ||
                ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation == null ||
                ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation?.ReservationInformation == null ||
                (ZALNODORApp.Store.GetState()?.ReservationState?.UnlockTimeUTC == null && ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation?.Duration == null))
            {
                return 60;
            }

            if (!string.IsNullOrEmpty(ZALNODORApp.Store.GetState()?.ReservationState?.UnlockTimeUTC))
            {
                if (DateTime.TryParse(ZALNODORApp.Store.GetState()?.ReservationState?.UnlockTimeUTC, out DateTime result))
                {
                    // The current time is converted to UTC before subtracting the unlock stamp.
                    double curr = DateTime.Now.ToUniversalTime().Subtract(result).TotalSeconds;
                    return 60 - TimeSpan.FromSeconds(curr).Seconds;
                }
            }

            if (ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation?.Duration != null)
            {
                // Missing time elements count as zero when the duration is rebuilt.
                TimeSpan duration = new TimeSpan(ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation?.Duration?.TimeElements?.Days ?? 0, ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation?.Duration?.TimeElements?.Hours ?? 0, ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation?.Duration?.TimeElements?.Minutes ?? 0, ZALNODORApp.Store.GetState()?.ReservationState?.ReservationReport?.Reservation?.Duration?.TimeElements?.Seconds ?? 0);
                return 60 - TimeSpan.FromSeconds(duration.TotalSeconds).Seconds;
            }

            return 60;
        }
    }
}
