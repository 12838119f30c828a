/*
 * Builds Redux thunks that drive vehicle and rental reservations against the backend API:
 * reserving, cancelling through several payment providers, ending trips, polling telemetry, and
 * pricing or applying extensions. A public creator returns an ActionsCreator that the store runs
 * with its dispatch and state functions. The thunk usually dispatches a requested action at once,
 * chains the API calls as an Rx pipeline on the background scheduler, and turns the outcome into a
 * succeeded or failed action. Follow-up work, such as refreshing telemetry or search, is started
 * by dispatching other thunks to ZALNODORApp.Store. The caller's CompositeDisposable holds each
 * subscription, and most handlers clear it after the outcome unless fromPresenter is set.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Data.DTO.Cards;
using Core.Data.Network;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Domain.Lock.Damages;
using Core.Domain.Search;
using Core.Domain.Search.VehicleGroups;
using Core.Domain.Stations;
using Core.Domain.Telemetry;
using Core.Domain.Rating;
using Core.Extensions;
using Redux;
using System.Collections.Generic;
using System.Linq;
using Core.Domain.Reservation.ExtendReservation;
using Core.Presentation.LivePrice;

namespace Core.Domain.Reservation
{
    /// <summary>
    /// Holds no fields. All state comes from the store's state function or ZALNODORApp.Store, and
    /// every subscription lives in a CompositeDisposable that the caller passes in.
    /// </summary>
    public class ReservationActionCreator
    {
        public IAction RentalReservationSelected(int id)
        {
            return new RentalReservationSelected(id);
        }

        /// <summary>
        /// The private factories below only wrap action constructors. The thunks use them so a
        /// request shows up in the store as a requested action followed by a succeeded or failed
        /// one.
        /// </summary>
        private IAction VehicleReservationRequest(ReservationRequest details)
        {
            return new VehicleReservationRequested(details);
        }

        private IAction ReservationEndedRequest()
        {
            return new ReservationEndedRequested();
        }
        
        private IAction VehicleReservationSucceeded(ReservationReport report)
        {
            return new VehicleReservationRequestSucceeded(report);
        }

        private IAction ReservationEndedRequestSucceeded(ReservationEndedReport report)
        {
            return new ReservationEndedRequestSucceeded(report);
        }

        private IAction VehicleReservationFailed(Error error)
        {
            return new VehicleReservationRequestFailed(error);
        }

        private IAction ReservationEndedRequestFailed(Error error)
        {
            return new ReservationEndedRequestFailed(error);
        }

        private IAction VehicleReservationCancellationSucceeded(bool success)
        {
            return new VehicleReservationCancellationRequestSucceeded();
        }

        private IAction RentalReservationCancellationRequestSucceeded(bool success)
        {
            return new RentalReservationCancellationRequestSucceeded();
        }

        private IAction VehicleReservationCancellationRequest(string reservationId)
        {
            return new VehicleReservationCancellationRequested(reservationId);
        }

        private IAction VehicleReservationCancellationFailed(Error error)
        {
            return new VehicleReservationCancellationRequestFailed(error);
        }

        public IAction RemoveReservation()
        {
            return new RemoveReservation();
        }

        private IAction TelemetryRequest()
        {
            return new TelemetryRequested();
        }

        private IAction TelemetryRequestFailed(Error error)
        {
            return new TelemetryRequestFailed(error);
        }

        private IAction NeedShareRating(bool needRate)
        {
            return new NeedShareRating(needRate);
        }

        private IAction NeedRentalRating(bool needRate)
        {
            return new NeedRentalRating(needRate);
        }
        
        private IAction TelemetryRequestSucceeded(ReservationReport reservationReport, 
                                                  List<Core.Data.DTO.Reservation> reservations
           )
        {
            return new TelemetryRequestSucceeded(reservationReport, reservations);
        }

        private IAction VehicleGroupRequest()
        {
            return new VehicleGroupReservationRequested();
        }

        private IAction VehicleGroupRequestFailed(Error error)
        {
            return new VehicleGroupReservationRequestFailed(error);
        }

        private IAction VehicleGroupRequestSucceeded(Core.Data.DTO.Reservation reservationReport)
        {
            return new VehicleGroupReservationRequestSucceeded(reservationReport);
        }

        private IAction ExtendReservationRequest()
        {
            return new ExtendReservationRequested();
        }

        private IAction ExtendReservationRequestSucceeded(ReservationExtendReport report)
        {
            return new ExtendReservationRequestSucceeded(report);
        }

        private IAction ExtendReservationRequestFailed(Error error)
        {
            return new ExtendReservationRequestFailed(error);
        }
        
        private IAction ExtendReservationCostRequest()
        {
            return new ExtendReservationCostRequested();
        }

        private IAction ExtendReservationRequestCostSucceeded(ReservationCost reservationCost)
        {
            return new ExtendReservationCostRequestSucceeded(reservationCost);
        }

        private IAction ExtendReservationRequestCostFailed(Error error)
        {
            return new ExtendReservationCostRequestFailed(error);
        }
        
        private IAction ExtendReservationBigCostRequest()
        {
            return new ExtendReservationBigCostRequested();
        }

        private IAction ExtendReservationRequestBigCostSucceeded(ReservationCost reservationCost)
        {
            return new ExtendReservationBigCostRequestSucceeded(reservationCost);
        }

        private IAction ExtendReservationRequestBigCostFailed(Error error)
        {
            return new ExtendReservationBigCostRequestFailed(error);
        }
        
        private IAction ExtendReservationSmallCostRequest()
        {
            return new ExtendReservationSmallCostRequested();
        }

        private IAction ExtendReservationRequestSmallCostSucceeded(ReservationCost reservationCost)
        {
            return new ExtendReservationSmallCostRequestSucceeded(reservationCost);
        }

        private IAction ExtendReservationRequestSmallCostFailed(Error error)
        {
            return new ExtendReservationSmallCostRequestFailed(error);
        }
        
        /// <summary>
        /// Reserves a single vehicle and then fetches the full report for the reservation it
        /// created. Observable.Return evaluates its argument at once, so the requested action is
        /// dispatched when the thunk runs, before any subscription. The ReserveVehicle observable
        /// and the token are also built at that moment, because they are passed as values rather
        /// than inside a lambda. A result whose Success is false is rethrown as an exception, so
        /// GetReservationReport is skipped and the error handler dispatches
        /// VehicleReservationRequestFailed.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestReservation(ReservationRequest details, IAccountManager manager, CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (
                dispatch,
                state) => Observable.Return(dispatch(VehicleReservationRequest(details)))
                    .StartWith()
                    .Do(_ =>
                    {
                        // Writes the vehicle id to standard output once the requested action has
                        // passed through, before the reservation call is made.
                        Console.WriteLine(details.VehicleId);
                    })
                    .SelectMany(ZALNODORApp.Api.ReserveVehicle(details, manager.GetToken()))
                    .Select(result => result.Success ? result : throw new Exception("Vehicle reservation was not successful"))
                    .Select(result => result.Results)
                    .Do(reservation => dispatch(new ReservationIdCreated(reservation)))
                    .SelectMany(
                        reservation => ZALNODORApp.Api.GetReservationReport(reservation.Id, manager.GetToken())
                    )
                .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                .Subscribe(response =>
                {
                    // Runs only after both calls succeed. By then ReservationIdCreated has already
                    // been dispatched with the reservation returned by ReserveVehicle.
                    dispatch(VehicleReservationSucceeded(response.Results));
                    // ResetDamages is sent only on the success path, so a failed reservation
                    // leaves the damage state as it was.
                    dispatch(new ResetDamages());

                    if (fromPresenter)
                    {
                        // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing

                    }
                    else
                    {
                        // Clear disposes every subscription held in the caller's composite,
                        // including this one and any others the caller added. The composite itself
                        // stays usable for new subscriptions.
                        disposables.Clear();
                    }
                }, error =>
                {
                    // ErrorFactory.CreateError converts whatever the pipeline threw, including the
                    // exception raised for an unsuccessful result, into the app's Error type.
                    dispatch(VehicleReservationFailed(ErrorFactory.CreateError(error)));
                    if (fromPresenter)
                    {
                        // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing

                    }
                    else
                    {
                        disposables.Clear();
                    }
                }).DisposeWith(disposables)
            ;
        }


        /// <summary>
        /// Cancels a reservation by id through the payment provider's endpoint. It then resets
        /// selections and refreshes either the rental data (telemetry) or the vehicle search list,
        /// depending on isRental. The requested action carries the id as a string. A response with
        /// Success false is thrown as an exception, so only a confirmed cancellation runs the
        /// follow-up dispatches.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestReservationCancellation(
            int id, bool isRental, IAccountManager manager, CompositeDisposable disposables,
            SearchActionCreator searchActionCreator,
            VehicleGroupsActionCreator vehicleGroupsActionCreator, bool fromPresenter, string paymentProvider)
        {
            return (
                dispatch,
                state) =>
            {
                // The paymentProvider match is exact and case-sensitive. "paypal" and "paypass"
                // have their own endpoints; any other value, null included, falls to
                // CancelReservationPaymentExpress.
                Observable.Return(dispatch(VehicleReservationCancellationRequest(id.ToString())))
                        .StartWith()
                        .SelectMany(_ => paymentProvider switch
                        {
                            "paypal" => ZALNODORApp.Api.CancelReservationPaypal(id.ToString(), manager.GetToken()),
                            "paypass" => ZALNODORApp.Api.CancelReservationPaypass(id.ToString(), manager.GetToken()),
                            _ => ZALNODORApp.Api.CancelReservationPaymentExpress(id.ToString(), manager.GetToken()) //payex
                        })
                        .Select(response => response.Success ? response : throw new Exception("Reservation cancellation was not successful"))
                        .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                        .Subscribe(response =>
                        {
                            // isRental is fixed by the caller, not read from the response. A wrong
                            // flag therefore refreshes the wrong part of the state.
                            if (isRental)
                            {
                                dispatch(RentalReservationCancellationRequestSucceeded(response.Success));
                                // Follow-up thunks go through ZALNODORApp.Store.Dispatch, not the
                                // local dispatch, so the nested creators run as full store
                                // actions. They receive the same disposables only for a presenter,
                                // so in the non-presenter case the Clear below does not end their
                                // subscriptions.
                                ZALNODORApp.Store.Dispatch(vehicleGroupsActionCreator.SelectVehicleGroupResult(-1));
                                dispatch(new RentalReservationSelected(-1));
                                ZALNODORApp.Store.Dispatch(new NewRentalReservationMarked());
                                //Request telemetry after cancellation when rental to update rental state
                                ZALNODORApp.Store.Dispatch(RequestTelemetry(manager, fromPresenter ? disposables : new CompositeDisposable(), fromPresenter));
                            }
                            else
                            {                                                                     
                                // Only a response with Success set reaches this point; a false
                                // Success goes to the error path instead.
                                dispatch(VehicleReservationCancellationSucceeded(response.Success));
                                // The selection is reset first. Search then re-runs with the
                                // SearchTerms read from the store at this moment, not at the time
                                // the thunk was created.
                                ZALNODORApp.Store.Dispatch(searchActionCreator.SelectSearchResult(-1));
                                //Request search again when vehicle reservation is cancelled to update search list
                                ZALNODORApp.Store.Dispatch(searchActionCreator.Search(ZALNODORApp.Store.GetState().SearchState.SearchTerms, manager, fromPresenter ? disposables : new CompositeDisposable(), fromPresenter));
                            }

                            if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else
                            {
                                // Runs after the follow-up thunks are dispatched. Those thunks
                                // were given a fresh composite in this case, so clearing does not
                                // stop them.
                                disposables.Clear();
                            }
                        }, error =>
                        {
                            // On any failure, whether network, unsuccessful response or an error
                            // from the provider switch, only the failed action is dispatched.
                            // Selections, telemetry and search are left untouched.
                            dispatch(VehicleReservationCancellationFailed(ErrorFactory.CreateError(error)));
                            if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else
                            {
                                disposables.Clear();
                            }
                        }).DisposeWith(disposables);
            };
        }

        /// <summary>
        /// Starts a Viva cancellation without calling a cancel endpoint. It reads the reservation
        /// id from the current state, where a null anywhere along the ?. chain makes the requested
        /// action carry a null id. It then fetches a Viva charge token; the id is not passed to
        /// that call, and the response's Success is not checked.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestVivaInitCancelation(IAccountManager manager, CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (dispatch, state) => Observable.Return(dispatch(VehicleReservationCancellationRequest(state()?.ReservationState?.ReservationId?.Id)))
                        .StartWith()
                        .SelectMany(id => ZALNODORApp.Api.GetVivaChargeToken(manager.GetToken()))
                        .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                        .Subscribe(response =>
                        {
                            // The token result is marked ForCancel before it goes out in
                            // VehicleReservationCancellationNeedRedirect. This lets whatever
                            // handles the redirect tell a cancellation token apart from other
                            // charge tokens.
                            response.Results.ForCancel = true;
                            dispatch(new VehicleReservationCancellationNeedRedirect(response.Results));
                            if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else 
                            { 
                                disposables.Clear(); 
                            }
                        }, error =>
                        {
                            // Dispatches the same failed action as the other cancellation
                            // creators, so the store does not distinguish a token failure from a
                            // failed cancellation.
                            dispatch(VehicleReservationCancellationFailed(ErrorFactory.CreateError(error)));
                            if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else
                            {
                                disposables.Clear();
                            }
                        }).DisposeWith(disposables);
        }

        /// <summary>
        /// Calls CancelReservationViva with the given id and then follows the same rental or
        /// vehicle follow-ups as RequestReservationCancellation. Its pipeline starts from a
        /// constant true rather than a dispatched action, so no
        /// VehicleReservationCancellationRequested is sent here. A response with Success false
        /// becomes an exception and reaches the error handler.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestVivaAfterRedirectCancelation(
            int id, bool isRental, IAccountManager manager, CompositeDisposable disposables,
            SearchActionCreator searchActionCreator, 
            VehicleGroupsActionCreator vehicleGroupsActionCreator, bool fromPresenter = true)
        {
            return (
                dispatch,
                state) => Observable.Return(true)
                        .StartWith()
                        .SelectMany( _ => ZALNODORApp.Api.CancelReservationViva(id.ToString(), manager.GetToken()))
                        .Select(response => response.Success ? response : throw new Exception("Reservation cancellation was not successful"))
                        .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                        .Subscribe(response =>
                        {
                            // The branching matches RequestReservationCancellation: a rental
                            // refreshes telemetry, and a vehicle clears the search selection and
                            // searches again with the terms in the store.
                            if (isRental)
                            {
                                dispatch(RentalReservationCancellationRequestSucceeded(response.Success));
                                ZALNODORApp.Store.Dispatch(vehicleGroupsActionCreator.SelectVehicleGroupResult(-1));
                                dispatch(new RentalReservationSelected(-1));
                                ZALNODORApp.Store.Dispatch(new NewRentalReservationMarked());
                                //Request telemetry after cancellation when rental to update rental state
                                ZALNODORApp.Store.Dispatch(RequestTelemetry(manager, fromPresenter ? disposables : new CompositeDisposable(), fromPresenter));
                            }
                            else
                            {
                                dispatch(VehicleReservationCancellationSucceeded(response.Success));
                                ZALNODORApp.Store.Dispatch(searchActionCreator.SelectSearchResult(-1));
                                //Request search again when vehicle reservation is cancelled to update search list
                                ZALNODORApp.Store.Dispatch(searchActionCreator.Search(ZALNODORApp.Store.GetState().SearchState.SearchTerms, manager, fromPresenter ? disposables : new CompositeDisposable(), fromPresenter));
                            }
                            if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else
                            {
                                disposables.Clear();
                            }
                        }, error =>
                        {
                            // A failure dispatches only the failed action; no selection is reset
                            // and nothing is refreshed.
                            dispatch(VehicleReservationCancellationFailed(ErrorFactory.CreateError(error)));
                            if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else
                            {
                                disposables.Clear();
                            }
                        }).DisposeWith(disposables);
        }

        /// <summary>
        /// Ends a trip. AreConditionsMet then annotates the returned report with the end-of-trip
        /// checks before the succeeded action is dispatched. Unmet checks do not fail the pipeline;
        /// they travel inside the report's Errors list. Only an exception, such as a failed EndTrip
        /// call or a null EndTripData or EndTelemetry read inside the checks, reaches the error
        /// handler.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestReservationEnd(int id, bool isRental, Vehicle resesrvedVehicle, IAccountManager manager, CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (
                dispatch,
                state) => Observable.Return(dispatch(ReservationEndedRequest()))
                        .StartWith()
                        .SelectMany(_ => ZALNODORApp.Api.EndTrip(id.ToString(), manager.GetToken()))
                        .SelectMany(AreConditionsMet(resesrvedVehicle))
                        .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                        .Subscribe(response =>
                        {
                            // The rating flag goes out before ReservationEndedRequestSucceeded, so
                            // reducers see the rating need set before the ended report arrives.
                            if(!isRental) 
                                dispatch(NeedShareRating(true));
                            else
                            {
                                dispatch(NeedRentalRating(true));
                                // Goes through the global store instead of the local dispatch, and
                                // only for rentals.
                                ZALNODORApp.Store.Dispatch(new ExpiredReservationEnded());
                            }
                            // response.Results now carries Conditions and Errors filled in by
                            // AreConditionsMet.
                            dispatch(ReservationEndedRequestSucceeded(response.Results));
                            if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else
                            {
                                disposables.Clear();
                            }
                        }, error =>
                        {
                            // A failed EndTrip or a throw inside the checks ends here. No rating
                            // flag is set and no ended report is stored.
                            dispatch(ReservationEndedRequestFailed(ErrorFactory.CreateError(error)));
                            if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else
                            {
                                disposables.Clear();
                            }
                        }).DisposeWith(disposables);
        }

        /// <summary>
        /// Same as RequestReservationEnd, except that UnlockVehicle runs first. Its result is
        /// discarded; only a thrown error matters. If the unlock call errors, EndTrip is never
        /// called and ReservationEndedRequestFailed is dispatched.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestReservationEndWithUnlock(int id, bool isRental, Vehicle resesrvedVehicle, IAccountManager manager, CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (
                dispatch,
                state) => Observable.Return(dispatch(ReservationEndedRequest()))
                        .StartWith()
                        .SelectMany(_ => ZALNODORApp.Api.UnlockVehicle(id.ToString(), manager.GetToken()))
                        .SelectMany(_ => ZALNODORApp.Api.EndTrip(id.ToString(), manager.GetToken()))
                        .SelectMany(AreConditionsMet(resesrvedVehicle))
                        .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                        .Subscribe(response =>
                        {
                            // Same rating and ended-report order as in RequestReservationEnd.
                            if(!isRental) 
                                dispatch(NeedShareRating(true));
                            else
                            {
                                dispatch(NeedRentalRating(true));
                                ZALNODORApp.Store.Dispatch(new ExpiredReservationEnded());
                            }
                            dispatch(ReservationEndedRequestSucceeded(response.Results));
                            if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else
                            {
                                disposables.Clear();
                            }
                        }, error =>
                        {
                            // Covers a failure of either the unlock or the end-trip call; the
                            // handler cannot tell which one failed.
                            dispatch(ReservationEndedRequestFailed(ErrorFactory.CreateError(error)));
                            if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else
                            {
                                disposables.Clear();
                            }
                        }).DisposeWith(disposables);
        }

        /// <summary>
        /// Returns a SelectMany selector that evaluates the end-of-trip checks and writes them into
        /// the report it receives. The result is then re-emitted as a single-value observable. The
        /// vehicle is captured when the thunk is built, so the checks use the caller's vehicle
        /// rather than anything in the response.
        /// </summary>
        private Func<ApiResult<ReservationEndedReport>, IObservable<ApiResult<ReservationEndedReport>>> AreConditionsMet(Vehicle reservedVehicle)
        {
            return result =>
            {
                // errors and conditions are parallel lists: errors[i] belongs to conditions[i],
                // and a null entry means that condition passed. For example, a non-floating
                // electric vehicle with Geofence true, CarKeyPlaced null, EngineOn false, Station
                // false and Charging null yields conditions [InsideGeofence, KeyPlaced, EngineOff,
                // InsideStation, IsCharging] and errors [null, KeyNotInPlace, null,
                // VehicleNotInStationError, null].
                var errors = new List<Error>();
                var conditions = new List<Condition>();

                conditions.Add(Condition.InsideGeofence);
                // Only an explicit false fails the geofence check; a missing Geofence value counts
                // as passed.
                if (result.Results.EndTripData.Geofence is not null && !result.Results.EndTripData.Geofence.Value)
                {
                    errors.Add(new VehicleNotInGeofenceError());
                }
                else 
                { 
                    errors.Add(null);
                }

                conditions.Add(Condition.KeyPlaced);
                // Unlike the geofence check, a missing CarKeyPlaced value counts as failed; only
                // an explicit true passes.
                if (result.Results.EndTripData.EndTelemetry.CarKeyPlaced is null 
                    || result.Results.EndTripData.EndTelemetry.CarKeyPlaced.Value == false)
                {
                    errors.Add(new KeyNotInPlace());
                }
                else
                {
                    errors.Add(null);
                }
                
                conditions.Add(Condition.EngineOff);
                // A missing EngineOn value counts as failed; only an explicit false passes.
                if (result.Results.EndTripData.EndTelemetry.EngineOn is null
                    || result.Results.EndTripData.EndTelemetry.EngineOn.Value == true)
                {
                    errors.Add(new EngineNotOff());
                } 
                else
                {
                    errors.Add(null);
                }

                // The station check is added only when IsFloating is explicitly false; a null
                // IsFloating skips it like a floating vehicle. Within the check, only an explicit
                // false Station value fails.
                if (reservedVehicle.IsFloating != null
                    && reservedVehicle.IsFloating.Value == false)
                {
                    conditions.Add(Condition.InsideStation);
                    if (result.Results.EndTripData.Station is not null && !result.Results.EndTripData.Station.Value)
                    {
                        errors.Add(new VehicleNotInStationError());
                    }
                    else 
                    {
                        errors.Add(null);
                    }
                }        

                // The fuel type must equal "electric" exactly, with ordinal, case-sensitive
                // comparison. For such vehicles a missing Charging value counts as passed.
                if (!string.IsNullOrEmpty(reservedVehicle.FuelType) && reservedVehicle.FuelType.Equals("electric"))
                {
                    conditions.Add(Condition.IsCharging);
                    if (result.Results.EndTripData.EndTelemetry.Charging is not null && !result.Results.EndTripData.EndTelemetry.Charging.Value)
                    {
                        errors.Add(new VehicleNotCharging());
                    }
                    else
                    {
                        errors.Add(null);
                    }
                } 

                // Both lists on the report are replaced, not appended to, so any Errors or
                // Conditions the server sent are lost. The list lengths always match: three to
                // five entries each.
                result.Results.Errors = new List<Error>();
                result.Results.Errors.AddRange(errors);
                result.Results.Conditions = new List<Condition>();
                result.Results.Conditions.AddRange(conditions);
                return Observable.Return(result);                       
            };       
        }

        /// <summary>
        /// A poll that gets no answer (a network error) is reported and skipped, so the next poll
        /// still runs. An error answer from the server, such as a 401, still ends the polling.
        /// </summary>
        private static IObservable<T> SkipFailedPoll<T>(IObservable<T> source, Action<Exception> onError)
        {
            // Only Refit.ApiRequestException is caught. Any other exception type still passes to
            // the subscriber's error handler. Returning an empty sequence completes just that
            // inner poll, so the outer interval keeps ticking.
            return source.Catch<T, Refit.ApiRequestException>(error =>
            {
                onError(error);
                return Observable.Empty<T>();
            });
        }

        /// <summary>
        /// Fetches the user's reserved-vehicle telemetry once and splits the results into the
        /// sharing reservation and the list of rental ones. It also updates the expiry notice from
        /// the active rental. Unlike the other creators, this pipeline has no SubscribeOn, so the
        /// subscription happens on the thread that runs the thunk. The token and the API observable
        /// are taken when the thunk runs.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestTelemetry(IAccountManager manager, CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (
                dispatch,
                state) =>
            {
                Observable.Return(dispatch(TelemetryRequest()))
                    .StartWith()
                    .SelectMany(ZALNODORApp.Api.GetReservedVehicleTelemetry(manager.GetToken()))
                        .Subscribe(response =>
                        {
                            // A null or empty result is stored as ReservationNotFound, yet the
                            // expiry update below still runs and sets NoNotice.
                            if (response.Results is null || response.Results.Count() == 0)
                            {
                                dispatch(TelemetryRequestFailed(new ReservationNotFound()));
                            }
                            else
                            {
                                // Reservation is the first entry whose scope is "sharing", or null
                                // if there is none. Every "rental" entry goes into the list. For
                                // example, [sharing A, rental B, rental C] gives Reservation A and
                                // the list [B, C]. Entries with any other scope are dropped.
                                dispatch(TelemetryRequestSucceeded(new ReservationReport() { 
                                    Reservation = response.Results.FirstOrDefault(x => x.ReservationInformation.Scope.Equals("sharing")) 
                                    }, response.Results.Where(x => x.ReservationInformation.Scope.Equals("rental")).ToList()));
                            }

                            // RentalActive == true treats a null flag as inactive. The ?. makes a
                            // null Results yield null here too, so the NoNotice branch is taken.
                            var rentalReservation = response.Results?.FirstOrDefault(x => x.RentalActive == true);
                            if (rentalReservation is not null)
                            {
                              ZALNODORApp.Store.Dispatch(new UpdateExpiringMinutes(rentalReservation.ReservationInformation.ExpiresIn));  
                            }
                            else {
                               ZALNODORApp.Store.Dispatch(new UpdateExpiringMinutes(ExpiringSteps.NoNotice));  
                            }

                            // When another creator dispatches this thunk with its own composite
                            // and fromPresenter false, this Clear also disposes every subscription
                            // the caller left in that composite.
                            if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else
                            {
                                disposables.Clear();
                            }
                        }, error =>
                        {
                            // A failed fetch dispatches only the failed action;
                            // UpdateExpiringMinutes is not sent, so the last expiry value stays in
                            // the state.
                            dispatch(TelemetryRequestFailed(ErrorFactory.CreateError(error)));
                            if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else
                            {
                                disposables.Clear();
                            }
                        }).DisposeWith(disposables);
            };
        }

        /// <summary>
        /// Polls telemetry on an interval. StartWith(0) makes the first poll immediate, so with
        /// seconds set to 30 the polls run at 0, 30, 60 seconds and so on. The token and the API
        /// observable are built once, when the thunk runs, and SelectMany resubscribes to that same
        /// observable on each tick. Each response is handled like in RequestTelemetry.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> StartTelemetryRequests(int seconds, IAccountManager manager, CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (
                dispatch,
                state) => Observable.Interval(TimeSpan.FromSeconds(seconds))
                    .StartWith(0)
                    .SelectMany(SkipFailedPoll(ZALNODORApp.Api.GetReservedVehicleTelemetry(manager.GetToken()), error => dispatch(TelemetryRequestFailed(ErrorFactory.CreateError(error)))))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                        {
                            // Empty or null results become ReservationNotFound on each tick, and
                            // the expiry below falls back to NoNotice.
                            if (response.Results is null || response.Results.Count() == 0)
                            {
                                dispatch(TelemetryRequestFailed(new ReservationNotFound()));
                            }
                            else
                            {
                                // Same split as in RequestTelemetry: the first "sharing" entry and
                                // all "rental" entries.
                                dispatch(TelemetryRequestSucceeded(new ReservationReport()
                                {
                                    Reservation = response.Results.FirstOrDefault(x => x.ReservationInformation.Scope.Equals("sharing"))
                                }, response.Results.Where(x => x.ReservationInformation.Scope.Equals("rental")).ToList()));
                            }

                            // Updated on every tick, so the expiry notice follows the active
                            // rental's ExpiresIn as it changes.
                            var rentalReservation = response.Results?.FirstOrDefault(x => x.RentalActive == true);
                            if (rentalReservation is not null)
                            {
                              ZALNODORApp.Store.Dispatch(new UpdateExpiringMinutes(rentalReservation.ReservationInformation.ExpiresIn));  
                            }
                            else
                            {
                                ZALNODORApp.Store.Dispatch(new UpdateExpiringMinutes(ExpiringSteps.NoNotice));  
                            }

                             // This subscription is itself held in disposables. Clearing it for a
                             // non-presenter caller therefore stops the polling after the first
                             // handled response; only presenter callers keep polling.
                             if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else
                            {
                                disposables.Clear();
                            }

                        }, error =>
                        {
                            // Reached by errors that SkipFailedPoll lets through. An error here
                            // ends the interval for good, whatever fromPresenter says.
                            dispatch(TelemetryRequestFailed(ErrorFactory.CreateError(error)));
                            if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else
                            {
                                disposables.Clear();
                            }
                        }).DisposeWith(disposables);
        }

        /// <summary>
        /// Reserves a vehicle group and fetches the report of the new reservation. It then
        /// refreshes telemetry and resets the group and station selections. MapToReservationCost
        /// builds the request body from vehicleGroupToReserve and the account. SubscribeOn sits
        /// before the report call but still moves the whole subscription to the background
        /// scheduler. Neither response's Success is checked; only a thrown error reaches the
        /// failure handler.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestVehicleGroupReservation(VehicleGroupToReserve vehicleGroupToReserve, IAccountManager manager, CompositeDisposable disposables, bool fromPresenter)
        {
            return (
                dispatch,
                state) => Observable.Return(dispatch(VehicleGroupRequest()))
                    .StartWith()
                    .Select(_ => vehicleGroupToReserve.MapToReservationCost(manager))
                    .SelectMany(reservationRequest => ZALNODORApp.Api.ReserveVehicleGroup(reservationRequest, manager.GetToken()))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .SelectMany(reservation => ZALNODORApp.Api.GetReservationReport(reservation.Results.Id.ToString(), manager.GetToken()))
                    .Subscribe(response =>
                    {
                        // Stores the reservation from the report, not the one returned by
                        // ReserveVehicleGroup.
                        dispatch(VehicleGroupRequestSucceeded(response.Results.Reservation));
                        // The telemetry refresh is dispatched before the selection changes below,
                        // but its result arrives asynchronously, after them.
                        ZALNODORApp.Store.Dispatch(RequestTelemetry(manager, fromPresenter ? disposables : new CompositeDisposable(), fromPresenter));
                        // PayNow decides the follow-up: without it the group selection is reset to
                        // -1; with it NewRentalReservationMade carries the new reservation, and
                        // the group selection is left as it was.
                        if(!vehicleGroupToReserve.PayNow)
                            dispatch(new VehicleGroupSelected(-1));
                        else 
                            dispatch(new NewRentalReservationMade(response.Results.Reservation));

                        // Runs in both PayNow cases after the group or rental action.
                        dispatch(new StationSelected(-1, true));
                        if (fromPresenter)
                        {
                            // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                        }
                        else
                        {
                            disposables.Clear();
                        }
                    }, error =>
                    {
                        dispatch(VehicleGroupRequestFailed(ErrorFactory.CreateError(error)));
                        if (fromPresenter)
                        {
                            // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                        }
                        else
                        {
                            disposables.Clear();
                        }
                    }).DisposeWith(disposables);
        }


        /// <summary>
        /// Extends the reservation currently selected in PrepareExtendReservation. If any link to
        /// its Id is null, an empty string is sent as the id. The ExtendReservation observable, and
        /// so the id and token, are taken when the thunk runs, because the call is passed as a
        /// value rather than inside a lambda.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> RequestExtendReservation(ReservationExtendRequest request, IAccountManager manager, CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (
                dispatch,
                state) => Observable.Return(dispatch(ExtendReservationRequest()))
                    .StartWith()
                    .SelectMany(ZALNODORApp.Api.ExtendReservation(request, state()?.ReservationState?.PrepareExtendReservation?.SelectedReservation?.Id.ToString() ?? string.Empty, manager.GetToken()))
                        .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                        .Subscribe(response =>
                        {
                            // On success the disposables are not cleared, unlike in the other
                            // creators. The reservations are fetched again so the selected one
                            // carries its new stop time, from which the next quotes are priced.
                            dispatch(ExtendReservationRequestSucceeded(response.Results));
                            // Passes the same disposables whatever fromPresenter is. With
                            // fromPresenter false, RequestTelemetry's own Clear therefore disposes
                            // everything in this composite, including this subscription.
                            ZALNODORApp.Store.Dispatch(RequestTelemetry(manager, disposables, fromPresenter));
                        }, error =>
                        {
                            // A failed extension dispatches only the failed action; telemetry is
                            // not refreshed.
                            dispatch(ExtendReservationRequestFailed(ErrorFactory.CreateError(error)));
                            if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else
                            {
                                disposables.Clear();
                            }
                        }).DisposeWith(disposables)
            ;
        }

        /// <summary>
        /// Prices an extension of the reservation selected in PrepareExtendReservation, with an
        /// empty id if the selection is missing. Here the API call sits inside a lambda, so the
        /// state is read when the requested action passes through on the background scheduler, not
        /// when the thunk is built.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> GetReservationCost(ReservationExtendRequest request, IAccountManager manager, CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (
                dispatch,
                state) => Observable.Return(dispatch(ExtendReservationCostRequest()))
                    .StartWith()
                    .SelectMany(_ => ZALNODORApp.Api.CalculateExtendedReservationCost(request, state()?.ReservationState?.PrepareExtendReservation?.SelectedReservation?.Id.ToString() ?? string.Empty, manager.GetToken()))
                        .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                        .Subscribe(response =>
                        {

                            // A null response produces a succeeded action carrying a null cost
                            // instead of an error.
                            dispatch(ExtendReservationRequestCostSucceeded(response?.Results));

                            if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else
                            {
                                disposables.Clear();
                            }
                        }, error =>
                        {
                            dispatch(ExtendReservationRequestCostFailed(ErrorFactory.CreateError(error)));
                            if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else
                            {
                                disposables.Clear();
                            }
                        }).DisposeWith(disposables)
            ;
        }
        
        /// <summary>
        /// Prices an extension for an explicit reservation id instead of the selected one. It
        /// differs from GetReservationSmallCost only in the actions it dispatches, so the two
        /// quotes arrive under separate action types and can be held side by side.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> GetReservationBigCost(int id, ReservationExtendRequest request, IAccountManager manager, CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (
                dispatch,
                state) => Observable.Return(dispatch(ExtendReservationBigCostRequest()))
                    .StartWith()
                    .SelectMany(_ => ZALNODORApp.Api.CalculateExtendedReservationCost(request, id.ToString() ?? string.Empty, manager.GetToken()))
                        .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                        .Subscribe(response =>
                        {

                            // As in GetReservationCost, a null response still dispatches a
                            // succeeded action with a null cost.
                            dispatch(ExtendReservationRequestBigCostSucceeded(response?.Results));

                            if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else
                            {
                                disposables.Clear();
                            }
                        }, error =>
                        {
                            dispatch(ExtendReservationRequestBigCostFailed(ErrorFactory.CreateError(error)));
                            if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else
                            {
                                disposables.Clear();
                            }
                        }).DisposeWith(disposables)
            ;
        }
        
        /// <summary>
        /// Same call as GetReservationBigCost for an explicit id, but its result is reported
        /// through the small-cost actions.
        /// </summary>
        public StoreExtensions.ActionsCreator<AppState> GetReservationSmallCost(int id, ReservationExtendRequest request, IAccountManager manager, CompositeDisposable disposables, bool fromPresenter = true)
        {
            return (
                dispatch,
                state) => Observable.Return(dispatch(ExtendReservationSmallCostRequest()))
                    .StartWith()
                    .SelectMany(_ => ZALNODORApp.Api.CalculateExtendedReservationCost(request, id.ToString() ?? string.Empty, manager.GetToken()))
                        .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                        .Subscribe(response =>
                        {

                            // A null response gives a succeeded action with a null cost; failures
                            // go to the small-cost failed action.
                            dispatch(ExtendReservationRequestSmallCostSucceeded(response?.Results));

                            if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else
                            {
                                disposables.Clear();
                            }
                        }, error =>
                        {
                            dispatch(ExtendReservationRequestSmallCostFailed(ErrorFactory.CreateError(error)));
                            if (fromPresenter)
                            {
                                // We DONT dispose when caller is a presenter. Presenter should have existing strategies to deal with disposing
                            }
                            else
                            {
                                disposables.Clear();
                            }
                        }).DisposeWith(disposables)
            ;
        }
    }
}
