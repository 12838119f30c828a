/*
 * Computes the next RatingState for each rating action by calling With on the previous state. In
 * With, a null flag or rating means keep the previous value, while Error is always replaced, so
 * every case that omits Error clears it. Unrecognised actions return the previous instance
 * unchanged, the only path that keeps an existing error.
 */
using Core.Data.DTO;
using Core.Domain.Errors;
using Core.Extensions;
using Redux;

namespace Core.Domain.Rating
{
    public static class RatingReducer
    {
        public static RatingState Reduce(RatingState previous, IAction action)
        {
            switch (action)
            {
                // All the nulls mean keep, so this case only clears Error; the flags and the
                // entered rating survive.
                case ResetError _:
                    return previous.With(
                        Loading: null,
                        RatingSucceeded: null,
                        NeedRatingSharing: null,
                        NeedRatingRental: null,
                        Rating: null,
                        Error: null);
                // The share and rental flags stay as they were, so the prompt streams keep their
                // value while the request runs.
                case RatingRequested _:
                    return previous.With(
                        Loading: true,
                        RatingSucceeded: false,
                        NeedRatingSharing: null,
                        NeedRatingRental: null);
                case RatingRequestedSucceeded _:
                    return previous.With(
                        Loading: false,
                        RatingSucceeded: true,
                        NeedRatingSharing: null,
                        NeedRatingRental: null);
                // Rating: null keeps the entered rating here; the action creator replaces it
                // afterwards with CreateRating.
                case RatingRequestFailed e:
                    return previous.With(
                        Loading: false,
                        RatingSucceeded: false,
                        NeedRatingSharing: null,
                        NeedRatingRental: null,
                        Rating: null,
                        Error: e.Error);
                case NeedShareRating need:
                    return previous.With(
                        Loading: false,
                        RatingSucceeded: null,
                        NeedRatingSharing: need.NeedRate,
                        NeedRatingRental: null,
                        Rating: null,
                        Error: null);
                case NeedRentalRating need:
                    return previous.With(
                        Loading: false,
                        RatingSucceeded: null,
                        NeedRatingSharing: null,
                        NeedRatingRental: need.NeedRate,
                        Rating: null,
                        Error: null);
                // previous must be non-null because With is called on it. If its Rating is null,
                // the null result keeps Rating null and the stars are dropped.
                case UpdateStars update:
                    return previous.With(
                        Loading: false,
                        RatingSucceeded: null,
                        NeedRatingSharing: null,
                        NeedRatingRental: null,
                        Rating: previous?.Rating?.WithStars(update.Stars));
                case UpdateFeedback update:
                    return previous.With(
                        Loading: false,
                        RatingSucceeded: null,
                        NeedRatingSharing: null,
                        NeedRatingRental: null,
                        Rating: previous?.Rating?.WithFeedback(update.Feedback));
                // Starts a blank rating for the next entry and clears both success and error,
                // which ends the request cycle.
                case CreateRating _:
                    return previous.With(
                        Loading: false,
                        RatingSucceeded: false,
                        NeedRatingSharing: null,
                        NeedRatingRental: null,
                        Rating: new Data.DTO.Rating(),
                        Error: null);
            }
            return previous;
        }
    }
}
