/*
 * Declares the request lifecycle actions and the RatingState that the reducer replaces rather than
 * edits. Every state change goes through With, which copies each field into a new instance through
 * the private constructor.
 */
using Core.Domain.Errors;
using Core.Presentation.Base;
using Redux;

namespace Core.Domain.Rating
{
    public class RatingRequested : IAction { }
    public class RatingRequestedSucceeded : IAction { }
    public class RatingRequestFailed : IAction
    {
        public RatingRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }

    public class RatingState
    {
        /// <summary>
        /// Starts with nothing loading, both prompts off, a zero-star rating with empty feedback
        /// and no error; RatingSucceeded keeps its default false.
        /// </summary>
        public RatingState()
        {
            Loading = false;
            NeedRatingSharing = false;
            NeedRatingRental = false;
            Rating = new Data.DTO.Rating()
            {
                Stars = 0,
                Feedback = string.Empty
            };
            Error = null;
        }

        private RatingState(
            bool loading,
            bool ratingSucceeded,
            bool showShareRating,
            bool showRentalRating,
            Data.DTO.Rating rating,
            Error error)
        {
            Loading = loading;
            RatingSucceeded = ratingSucceeded;
            NeedRatingSharing = showShareRating;
            NeedRatingRental = showRentalRating;
            Rating = rating;
            Error = error;
        }

        public bool Loading { get; set; }

        public bool RatingSucceeded { get; set; }

        public bool NeedRatingSharing { get; set; }

        public bool NeedRatingRental { get; set; }

        public Data.DTO.Rating Rating { get; set; }

        public Error Error { get; set; }

        /// <summary>
        /// Each nullable argument left null keeps the current value, so a flag can be set to false,
        /// but Rating can never be set to null through With. Error has no fallback: omitting it
        /// clears the error. For example, state.With(Loading: true) returns a copy whose Error is
        /// null.
        /// </summary>
        public RatingState With(
            bool? Loading = null,
            bool? RatingSucceeded = null,
            bool? NeedRatingSharing = null,
            bool? NeedRatingRental = null,
            Data.DTO.Rating Rating = null,
            Error Error = null)
        {
            return new RatingState(
                   loading: Loading ?? this.Loading,
                   ratingSucceeded: RatingSucceeded ?? this.RatingSucceeded,
                   showShareRating: NeedRatingSharing ?? this.NeedRatingSharing,
                   showRentalRating: NeedRatingRental ?? this.NeedRatingRental,
                   rating: Rating ?? this.Rating,
                   error: Error);
        }
    }
}
