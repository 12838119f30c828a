/*
 * Builds the rating module's Redux actions and two thunks that send a rating to the server. Each
 * thunk, when run with dispatch, first dispatches RatingRequested. It then builds the
 * RateReservation call from the store's current rating, a reservation id and the account token,
 * and subscribes to it on the background scheduler. On success it dispatches
 * RatingRequestedSucceeded and on error RatingRequestFailed, and in both cases follows with
 * CreateRating, which resets the stored rating to a new empty one. The subscription goes into the
 * caller's CompositeDisposable, so disposing that cancels a pending request.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.Data.Network;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Extensions;
using Redux;
using static Core.Extensions.StoreExtensions;

namespace Core.Domain.Rating
{
    public class RatingActionCreator
    {
        IAction RatingRequest()
        {
            return new RatingRequested();
        }

        IAction RatingRequestFailed(Error error)
        {
            return new RatingRequestFailed(error);
        }

        IAction RatingRequestSucceeded()
        {
            return new RatingRequestedSucceeded();
        }

        public IAction NeedShareRating(bool needRate)
        {
            return new NeedShareRating(needRate);
        }

        public IAction NeedRentalRating(bool needRate)
        {
            return new NeedRentalRating(needRate);
        }

        public IAction UpdateStars(int stars)
        {
            return new UpdateStars(stars);
        }

        public IAction UpdateFeedback(string feedback)
        {
            return new UpdateFeedback(feedback);
        }

        public IAction CreateRating()
        {
            return new CreateRating();
        }

        public ActionsCreator<AppState> PlaceShareRating(IAccountManager manager, CompositeDisposable disposables)
        {
            return (dispatch, state) =>
            {
                // dispatch runs while the pipeline is being built, not on subscription. So the
                // loading state is already set when the RateReservation arguments below read the
                // store.
                Observable.Return(dispatch.Invoke(RatingRequest()))
                    .StartWith()
                    .Retry(2)
                    .SelectMany(
                        ZALNODORApp.Api.RateReservation(
                            ZALNODORApp.Store.GetState()?.RatingState?.Rating,
                            ZALNODORApp.Store.GetState()?.ReservationState?.ReservationId?.Id,
                            manager.GetToken()))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                    {
                        // Success shows in state only between these two dispatches, because
                        // CreateRating sets RatingSucceeded back to false along with the fresh
                        // rating.
                        dispatch.Invoke(RatingRequestSucceeded());
                        dispatch.Invoke(CreateRating());
                    },
                    error =>
                    {
                        // CreateRating also clears Error, so the failure is held in state only
                        // between these two dispatches. The user's stars and feedback are
                        // discarded on both paths.
                        dispatch.Invoke(RatingRequestFailed(ErrorFactory.CreateError(error)));
                        dispatch.Invoke(CreateRating());
                    })
                    .DisposeWith(disposables);
            };
        }

        public ActionsCreator<AppState> PlaceRentalRating(IAccountManager manager, CompositeDisposable disposables)
        {
            return (dispatch, state) =>
            {
                // Same flow as PlaceShareRating, but the id is the selected rental reservation's
                // numeric Id as a string, or null when no rental is selected.
                Observable.Return(dispatch.Invoke(RatingRequest()))
                    .StartWith()
                    .Retry(2)
                    .SelectMany(
                        ZALNODORApp.Api.RateReservation(
                            ZALNODORApp.Store.GetState()?.RatingState?.Rating,
                            ZALNODORApp.Store.GetState()?.ReservationState?.SelectedRentalReservation?.Id.ToString(),
                            manager.GetToken()))
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(response =>
                    {
                        dispatch.Invoke(RatingRequestSucceeded());
                        dispatch.Invoke(CreateRating());
                    },
                    error =>
                    {
                        dispatch.Invoke(RatingRequestFailed(ErrorFactory.CreateError(error)));
                        dispatch.Invoke(CreateRating());
                    })
                    .DisposeWith(disposables);
            };
        }
    }
}
