/*
 * Turns card and payment requests into Redux thunks that drive the app's own API and a separately
 * configured Viva API. Each public method returns a delegate that, when invoked with dispatch and
 * a state getter, dispatches a "requested" action at once. It then runs one API call on the
 * background scheduler and dispatches a success or failure action built by the private helpers at
 * the top. Every subscription is added to the caller's CompositeDisposable. When fromPresenter is
 * false, the whole composite is cleared after the single result arrives. Native Viva registration,
 * its final registration, and the redirect payment are separate steps that callers chain through
 * state.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Autofac;
using Core.Data.Di;
using Core.Data.DTO.Accounts;
using Core.Data.DTO.Cards;
using Core.Data.Mappers;
using Core.Data.Network;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Domain.Reservation;
using Core.Extensions;
using Redux;
using Refit;

namespace Core.Domain.Profile.Cards
{
    /// <summary>
    /// Holds no fields, so one instance can serve any number of thunks; all per-call data travels
    /// through parameters and the captured dispatch and state delegates.
    /// </summary>
    public class CardsActionCreator
    {
        #region Actions

        /// <summary>
        /// Each private builder below only wraps one action type's constructor, so reducers match
        /// on the concrete type rather than on these method names.
        /// </summary>
        private IAction CardsRequest()
        {
            return new CardsRequested();
        }

        private IAction CardsRequestFailed(Error error)
        {
            return new CardsRequestFailed(error);
        }

        private IAction CardsRequestSucceeded(CardProfileDTO results)
        {
            return new CardsRequestSucceeded(results);
        }

        private IAction UpdatePrimaryCardRequest(int id)
        {
            return new UpdatePrimaryCardRequested(id);
        }

        private IAction UpdatePrimaryCardRequestFailed(Error error)
        {
            return new UpdatePrimaryCardRequestFailed(error);
        }

        /// <summary>
        /// Static only because it touches no instance members; it is called from the same
        /// subscription callbacks as the instance builders.
        /// </summary>
        private static IAction UpdatePrimaryCardRequestSucceeded(int cid)
        {
            return new UpdatePrimaryCardRequestSucceeded(cid);
        }

        private IAction DeleteCardRequestSucceeded(int cid, string provider)
        {
            return new DeleteCardRequestSucceeded(cid, provider);
        }

        private IAction DeleteCardRequest(int id, string provider)
        {
            return new DeleteCardRequested(id, provider);
        }

        private IAction DeleteCardRequestFailed(Error error)
        {
            return new DeleteCardRequestFailed(error);
        }

        private IAction VivaWalletRegistration()
        {
            return new VivaWalletRegistrationRequested();
        }

        private IAction VivaWalletRegistrationSucceeded(VivaRegistration vivaRegistration)
        {
            return new VivaWalletRegistrationSucceeded(vivaRegistration);
        }

        private IAction VivaWalletRegistrationFailed(Error error)
        {
            return new VivaWalletRegistrationFailed(error);
        }

        private IAction VivaNativeRegistration()
        {
            return new VivaNativeRegistrationRequested();
        }

        private IAction VivaNativeRegistrationSucceeded(VivaChargeToken vivaChargeToken)
        {
            return new VivaNativeRegistrationSucceeded(vivaChargeToken);
        }

        private IAction VivaNativeRegistrationFailed(Error error)
        {
            return new VivaNativeRegistrationFailed(error);
        }

        private IAction VivaNativeZALNODORRegistration()
        {
            return new VivaNativeZALNODORRegistrationRequested();
        }

        private IAction VivaNativeZALNODORRegistrationSucceeded()
        {
            return new VivaNativeZALNODORRegistrationSucceeded();
        }

        private IAction VivaNativeZALNODORRegistrationFailed(Error error)
        {
            return new VivaNativeZALNODORRegistrationFailed(error);
        }

        private IAction PaymentExpressRegistration()
        {
            return new PaymentExpressRegistrationRequested();
        }

        private IAction PaymentExpressRegistrationSucceeded(
            PaymentExpressRegistration paymentExpressRegistration)
        {
            return new PaymentExpressRegistrationSucceded(paymentExpressRegistration);
        }

        private IAction PaymentExpressRegistrationFailed(Error error)
        {
            return new PaymentExpressRegistrationFailed(error);
        }

        /// <summary>
        /// PayPal registration is reported through the PaypalNonce* action types, so reducers must
        /// match those types, not a "registration" type.
        /// </summary>
        private IAction PaypalRegistration()
        {
            return new PaypalNonceRequested();
        }

        private IAction PaypalRequestFailed(Error error)
        {
            return new PaypalNonceFailed(error);
        }

        private IAction PaypalRequestSucceeded()
        {
            return new PaypalNonceSucceeded();
        }

        private IAction PaypalPayRequested()
        {
            return new PaypalPayRequest();
        }

        private IAction PaypalPayFailed(Error error)
        {
            return new PaypalPayFailed(error);
        }

        private IAction PaypalPaySucceeded()
        {
            return new PaypalPaySucceeded();
        }

        private IAction PaypassPayRequested()
        {
            return new PaypassPayRequested();
        }

        private IAction PaypassPayFailed(Error error)
        {
            return new PaypassPayFailed(error);
        }

        private IAction PaypassPaySucceeded()
        {
            return new PaypassPaySucceeded();
        }

        /// <summary>
        /// Carries the charge token, including its HTML redirect, for the first of the two steps of
        /// a native Viva payment.
        /// </summary>
        private IAction VivaPayNeedsRedirect(VivaChargeToken vivaChargeToken)
        {
            return new VivaPayNeedsRedirect(vivaChargeToken);
        }

        private IAction VivaPayRequested()
        {
            return new VivaPayRequested();
        }

        private IAction VivaPaySucceeded()
        {
            return new VivaPaySucceeded();
        }

        private IAction VivaPayFailed(Error error)
        {
            return new VivaPayFailed(error);
        }

        /// <summary>
        /// Dispatched at the start of the after-redirect payment; that flow reports its outcome
        /// with VivaPaySucceeded or VivaPayFailed instead of an after-redirect result action.
        /// </summary>
        private IAction VivaPayAfterRedirectRequested()
        {
            return new VivaPayAfterRedirectRequested();
        }

        private IAction VivaPayAfterRedirectSucceeded()
        {
            return new VivaPayAfterRedirectSucceeded();
        }

        private IAction VivaPayAfterRedirectFailed(Error error)
        {
            return new VivaPayAfterRedirectFailed(error);
        }

        private IAction PaymenExpressPayRequested()
        {
            return new PaymentExpressPayRequested();
        }

        private IAction PaymentExpressPaySucceeded()
        {
            return new PaymentExpressPaySucceeded();
        }

        private IAction PaymentExpressPayFailed(Error error)
        {
            return new PaymentExpressPayFailed(error);
        }

        #endregion

        /// <summary>
        /// Registers a Viva wallet for the signed-in user and dispatches the registration payload
        /// from response.Results on success. The default fromPresenter of true leaves the
        /// subscription alive in disposables for the owner to dispose.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestVivaWalletRegistration(IAccountManager manager,
            CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) =>
            {
                // dispatch runs synchronously while the chain is built, so reducers see the
                // pending state before any background work starts. StartWith with no arguments
                // adds no items, so exactly one value reaches SelectMany and exactly one API call
                // is made. SubscribeOn moves the subscription, and so the lambda that calls the
                // API, onto the background scheduler.
                Observable.Return(dispatch(VivaWalletRegistration()))
                    .StartWith()
                    .SelectMany(_ => ZALNODORApp.Api
                        .RegisterVivaWallet(manager.GetToken()))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                        {
                            // Runs on whatever thread the API observable emits on, not necessarily
                            // the UI thread.
                            dispatch(VivaWalletRegistrationSucceeded(response.Results));
                            // When the thunk was not started from a presenter, nothing else owns
                            // the subscription. Clear disposes every item in the shared composite,
                            // including this subscription and any other pending requests added to
                            // it, and leaves the composite reusable.
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        },
                        error =>
                        {
                            // ErrorFactory converts the raw exception, whether from the network or
                            // thrown inside the chain, into the domain Error that the failure
                            // action carries.
                            dispatch(VivaWalletRegistrationFailed(ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        })
                    .DisposeWith(disposables);
            };
        }

        /// <summary>
        /// Registers a card natively in three moves. It fetches an access token from the app's own
        /// API, posts the card directly to the Viva endpoint at vivaUrl, and builds a
        /// VivaChargeToken from the response and the local card data. amount and redirectUrl are
        /// forwarded unchanged in the card post. The resulting token is what
        /// RequestVivaFinalNativeRegistration later sends back to the app's API.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestVivaNativeRegistration(
            string vivaUrl,
            VivaNativeCard card,
            long amount,
            string redirectUrl,
            IAccountManager manager,
            CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) =>
            {
                Observable.Return(dispatch(VivaNativeRegistration()))
                    .StartWith()
                    .SelectMany(_ => ZALNODORApp.Api.GetVivaNativeAccessToken(manager.GetToken()))
                    .SelectMany(token =>
                    {
                        // A child Autofac scope registers IVivaApi as a Refit client for this
                        // call's vivaUrl, using the Newtonsoft serializer. The client therefore
                        // does not depend on a globally registered base address, and different
                        // URLs can be used per call.
                        var container = Ioc.Container.BeginLifetimeScope(builder => builder
                            .Register(api => RestService.For<IVivaApi>(vivaUrl, new RefitSettings(new NewtonsoftJsonContentSerializer())))
                            .As<IVivaApi>());

                        // The finally block disposes the scope both after the request observable
                        // is returned and when Resolve or PostCardToViva throws; a throw inside
                        // the selector reaches the error handler below.
                        try
                        {
                            // The card is sent as an anonymous object whose property names become
                            // the JSON field names, so they must stay exactly as written. preauth
                            // is always true. The second argument is the authorization value
                            // formed as token type, a space, then the access token from the first
                            // call.
                            return container
                                .Resolve<IVivaApi>()
                                .PostCardToViva(
                                    new
                                    {
                                        cardCvv = card.CVV,
                                        amount,
                                        cardtExpirationMonth = card.ExpirationDate.Month,
                                        cardtExpirationYear = card.ExpirationDate.Year,
                                        cardCardHolderName = card.Name,
                                        cardCardNumber = card.Number,
                                        preauth = true,
                                        redirectUrl
                                    },
                                    $"{token.Results.TokenType} {token.Results.AccessToken}");
                        }
                        finally
                        {
                            container?.Dispose();
                        }
                    })
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                        {
                            // Only the last four characters of the card number are kept. For
                            // example, a number ending in 1111 yields CardNumber "1111". Substring
                            // throws if the number has fewer than four characters. The expiration
                            // date is formatted as a four-digit year, two-digit month and
                            // two-digit day joined by hyphens.
                            var results = new VivaChargeToken
                            {
                                CardNumber =
                                    card.Number.Substring(card.Number.Length - 4),
                                CardType =
                                    card.Number.GetCardType(),
                                ChargeToken =
                                    response.ChargeToken,
                                ExpirationDate =
                                    card.ExpirationDate.ToString("yyyy-MM-dd"),
                                HTMLRedirect =
                                    response.HTMLRedirect
                            };
                            dispatch(VivaNativeRegistrationSucceeded(results));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        },
                        error =>
                        {
                            // Every failure on this path, whether from the token call, the Viva
                            // post or the mapping, is reported as a fresh VivaErrored. The
                            // original exception is not passed to ErrorFactory and its details are
                            // not kept in the action.
                            dispatch(VivaNativeRegistrationFailed(new VivaErrored()));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        })
                    .DisposeWith(disposables);
            };
        }

        /// <summary>
        /// Completes native registration by sending the charge token produced by
        /// RequestVivaNativeRegistration to the app's own API with the user's token. On success
        /// only a payload-less action is dispatched, so any refreshed card list must come from a
        /// later RequestCards call.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestVivaFinalNativeRegistration(
            VivaChargeToken vivaChargeToken,
            IAccountManager manager,
            CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) =>
            {
                // Only four fields of the charge token are sent. HTMLRedirect is left out, and the
                // anonymous object takes its JSON names from the property names CardNumber,
                // CardType, ExpirationDate and ChargeToken.
                Observable.Return(dispatch(VivaNativeZALNODORRegistration()))
                    .StartWith()
                    .SelectMany(_ => ZALNODORApp.Api
                        .SendVivaChargeToken(
                            new
                            {
                                vivaChargeToken.CardNumber, vivaChargeToken.CardType,
                                vivaChargeToken.ExpirationDate, vivaChargeToken.ChargeToken
                            },
                            manager.GetToken()))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                        {
                            dispatch(VivaNativeZALNODORRegistrationSucceeded());
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        },
                        error =>
                        {
                            dispatch(VivaNativeZALNODORRegistrationFailed(ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        })
                    .DisposeWith(disposables);
            };
        }

        /// <summary>
        /// Registers Payment Express for the user and dispatches the registration payload from
        /// response.Results on success.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestPaymentExpressRegistration(
            IAccountManager manager,
            CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) =>
            {
                // Here SelectMany receives an observable rather than a lambda. The API call
                // expression is evaluated while the chain is being built, on the calling thread
                // after the requested action was dispatched, not inside the SubscribeOn scheduler.
                Observable.Return(dispatch(PaymentExpressRegistration()))
                    .StartWith()
                    .SelectMany(ZALNODORApp.Api
                        .RegisterPaymentExpress(manager.GetToken()))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                        {
                            dispatch(PaymentExpressRegistrationSucceeded(response.Results));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        },
                        error =>
                        {
                            dispatch(PaymentExpressRegistrationFailed(ErrorFactory
                                .CreateError(error)));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        })
                    .DisposeWith(disposables);
            };
        }

        /// <summary>
        /// Sends a PayPal nonce to the app's API wrapped as an object with a single nonce field. On
        /// success only a payload-less action is dispatched.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequesPaypalRegistration(string nonce,
            IAccountManager manager,
            CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) =>
            {
                // As with Payment Express, the RegisterPaypal observable is created while the
                // chain is assembled, with the nonce and token captured at that moment.
                Observable.Return(dispatch(PaypalRegistration()))
                    .StartWith()
                    .SelectMany(ZALNODORApp.Api
                        .RegisterPaypal(new { nonce }, manager.GetToken()))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                        {
                            dispatch(PaypalRequestSucceeded());
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        },
                        error =>
                        {
                            dispatch(PaypalRequestFailed(ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        })
                    .DisposeWith(disposables);
            };
        }

        /// <summary>
        /// Pays the reservation currently held in state with the Viva wallet. Unlike the other
        /// methods, fromPresenter has no default and must be passed.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestVivaWalletPayment(
            IAccountManager manager,
            CompositeDisposable disposables, bool fromPresenter)
        {
            return (dispatch, state) =>
            {
                // state() is read inside the SelectMany lambda, so the reservation id is taken at
                // subscription time on the background scheduler. If ReservationState,
                // ReservationReport or Reservation is null, the NullReferenceException is routed
                // to the error handler and reported as VivaPayFailed.
                Observable.Return(dispatch(VivaPayRequested()))
                    .StartWith()
                    .SelectMany(_ => ZALNODORApp.Api
                        .PayVivaWallet(state().ReservationState.ReservationReport.Reservation.Id
                                .ToString(),
                            manager.GetToken()))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                        {
                            dispatch(VivaPaySucceeded());
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        },
                        error =>
                        {
                            dispatch(VivaPayFailed(ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        })
                    .DisposeWith(disposables);
            };
        }

        /// <summary>
        /// First step of a native Viva payment. It fetches a stored charge token and, on success,
        /// dispatches VivaPayNeedsRedirect with it instead of a success action. The payment itself
        /// finishes later through RequestVivaWalletPaymentAfterRedirect.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestVivaNativePayment(
            IAccountManager manager,
            CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) =>
            {
                Observable.Return(dispatch(VivaPayRequested()))
                    .StartWith()
                    .SelectMany(_ => ZALNODORApp.Api
                        .GetVivaChargeToken(manager.GetToken()))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                        {
                            dispatch(VivaPayNeedsRedirect(response.Results));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        },
                        error =>
                        {
                            dispatch(VivaPayFailed(ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        })
                    .DisposeWith(disposables);
            };
        }

        /// <summary>
        /// Second step after the Viva redirect. It pays the reservation given by id instead of
        /// reading it from state. It then reports success with the same VivaPaySucceeded action as
        /// the wallet payment and marks a new rental reservation.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestVivaWalletPaymentAfterRedirect(
            int id,
            IAccountManager manager,
            CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) =>
            {
                Observable.Return(dispatch(VivaPayAfterRedirectRequested()))
                    .StartWith()
                    .SelectMany(_ => ZALNODORApp.Api
                        .PayVivaWallet(id.ToString(), manager.GetToken()))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                        {
                            // Success is dispatched before NewRentalReservationMarked, so reducers
                            // handling the mark already see the payment as succeeded; the same
                            // order is used by the other payment methods.
                            dispatch(VivaPaySucceeded());
                            dispatch(new NewRentalReservationMarked());
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        },
                        error =>
                        {
                            dispatch(VivaPayFailed(ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        })
                    .DisposeWith(disposables);
            };
        }

        /// <summary>
        /// Pays reservation id through Payment Express. The id is sent as its decimal string, for
        /// example 42 becomes "42". On success it dispatches the success action followed by
        /// NewRentalReservationMarked.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestPaymentExpressPayment(
            int id,
            IAccountManager manager,
            CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) =>
            {
                // The PayPaymentExpress observable is created during chain construction with the
                // id and token captured then, because SelectMany is given the observable directly.
                Observable.Return(dispatch(PaymenExpressPayRequested()))
                    .StartWith()
                    .SelectMany(
                        ZALNODORApp.Api.PayPaymentExpress(id.ToString(), manager.GetToken()))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                        {
                            dispatch(PaymentExpressPaySucceeded());
                            dispatch(new NewRentalReservationMarked());
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        },
                        error =>
                        {
                            dispatch(PaymentExpressPayFailed(ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        })
                    .DisposeWith(disposables);
            };
        }

        /// <summary>
        /// Pays reservation id through PayPal using the same observable-argument form of
        /// SelectMany, then dispatches success and NewRentalReservationMarked in that order. Any
        /// failure goes through ErrorFactory into PaypalPayFailed.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestPaypalPayment(int id,
            IAccountManager manager,
            CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) =>
            {
                Observable.Return(dispatch(PaypalPayRequested()))
                    .StartWith()
                    .SelectMany(
                        ZALNODORApp.Api.PayPaypal(id.ToString(), manager.GetToken()))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                        {
                            dispatch(PaypalPaySucceeded());
                            dispatch(new NewRentalReservationMarked());
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        },
                        error =>
                        {
                            dispatch(PaypalPayFailed(ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        })
                    .DisposeWith(disposables);
            };
        }

        /// <summary>
        /// Pays reservation id through Paypass with the same structure as the PayPal payment.
        /// Success dispatches PaypassPaySucceeded and then NewRentalReservationMarked. A failure
        /// dispatches only PaypassPayFailed, so no reservation is marked.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestPaypassPayment(int id,
            IAccountManager manager,
            CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) =>
            {
                Observable.Return(dispatch(PaypassPayRequested()))
                    .StartWith()
                    .SelectMany(
                        ZALNODORApp.Api.PayPaypass(id.ToString(), manager.GetToken()))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                        {
                            dispatch(PaypassPaySucceeded());
                            dispatch(new NewRentalReservationMarked());
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        },
                        error =>
                        {
                            dispatch(PaypassPayFailed(ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        })
                    .DisposeWith(disposables);
            };
        }

        /// <summary>
        /// Loads the user's card profile, preferring the copy already in state. When state already
        /// holds a profile, no network request is made and the success action carries the mapped
        /// cached data.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestCards(IAccountManager manager,
            CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) =>
            {
                Observable.Return(dispatch(CardsRequest()))
                    .StartWith()
                    .Select(_ => state()?.ProfileState?.CardProfile?.Result)
                    .SelectMany(GetCardProfileFromCacheOrApi(manager))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                        {
                            // The cached and network paths both produce an ApiResult, so this
                            // handler cannot tell them apart and dispatches the same success
                            // action.
                            dispatch(CardsRequestSucceeded(response.Results));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        },
                        error =>
                        {
                            dispatch(CardsRequestFailed(ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        })
                    .DisposeWith(disposables);
            };
        }

        /// <summary>
        /// Builds the selector used by RequestCards. A non-null profile is mapped to a DTO and
        /// wrapped in a successful ApiResult emitted immediately. A null profile triggers GetCards
        /// with the current user token. The token is read from manager only on the API path.
        /// </summary>
        private Func<UserCardProfile, IObservable<ApiResult<CardProfileDTO>>>
            GetCardProfileFromCacheOrApi(IAccountManager manager)
        {
            return cardProfile =>
            {
                if (cardProfile != null)
                {
                    return Observable.Return(new ApiResult<CardProfileDTO>
                    {
                        Success = true,
                        Results = cardProfile.Map()
                    });
                }

                return ZALNODORApp.Api
                    .GetCards(manager.GetToken());
            };
        }

        /// <summary>
        /// Marks card id with the given provider as primary. The provider is sent in the body as an
        /// object with a single provider field. The success action carries only the id, so reducers
        /// must locate the card by id.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestUpdatePrimaryCard(int id,
            string provider, IAccountManager manager,
            CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) =>
            {
                // Another observable-argument SelectMany: the UpdatePrimaryCard request object is
                // created while the chain is built, after the requested action has been
                // dispatched.
                Observable.Return(dispatch(UpdatePrimaryCardRequest(id)))
                    .StartWith()
                    .SelectMany(ZALNODORApp.Api
                        .UpdatePrimaryCard(id, new { provider },
                            manager.GetToken()))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                        {
                            dispatch(UpdatePrimaryCardRequestSucceeded(id));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        },
                        error =>
                        {
                            dispatch(UpdatePrimaryCardRequestFailed(ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        })
                    .DisposeWith(disposables);
            };
        }

        /// <summary>
        /// Deletes card id for provider through the app's API. Both values are echoed in the
        /// requested and succeeded actions, so reducers can remove the matching entry, presumably
        /// by id and provider together. A failure dispatches DeleteCardRequestFailed with the
        /// converted error.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestDeleteCard(int id, string provider,
            IAccountManager manager,
            CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) =>
            {
                // This method uses the lambda form, so DeleteCard is called inside the background
                // subscription, and the token is read from manager at that point.
                Observable.Return(dispatch(DeleteCardRequest(id, provider)))
                    .StartWith()
                    .SelectMany(_ => ZALNODORApp.Api
                        .DeleteCard(id, provider, manager.GetToken()))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                        {
                            dispatch(DeleteCardRequestSucceeded(id, provider));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        },
                        error =>
                        {
                            dispatch(DeleteCardRequestFailed(ErrorFactory.CreateError(error)));
                            if (!fromPresenter)
                            {
                                disposables.Clear();
                            }
                        })
                    .DisposeWith(disposables);
            };
        }
    }
}
