/*
 * Turns rating-screen input into store dispatches. Stars and feedback go to the store as the user
 * changes them. Sending or skipping then clears the matching need-rating flag and hands control
 * back to the view through RatingDoneOrSkipped. SetRental has to be called before SendRating or
 * SkipRating, because the stored flag picks the rental path over the share path. Left unset, it is
 * false, so the share path runs.
 */
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Rating;
using Core.Extensions;
using Core.Presentation.Base;

namespace Core.Presentation.Rating
{
    public class RatingPresenter : BasePresenter<IRatingView>, IRatingPresenter
    {
        private readonly IAccountManager _accountManager;
        private readonly RatingActionCreator _ratingActionCreator;
        /// <summary>
        /// Stays false until SetRental is called, and only SendRating and SkipRating read it.
        /// </summary>
        private bool _isRental;
        
        public RatingPresenter(IAccountManager accountManager, AppActionCreator appActionCreator, RatingActionCreator ratingActionCreator) : base(appActionCreator)
        {
            _accountManager = accountManager;
            _ratingActionCreator = ratingActionCreator;
        }
        
        public void SetRental(bool isRental)
        {
            _isRental = isRental;
        }

        public override void StartSubscriptions()
        {
            // Resets the store's error state as the screen starts.
            ZALNODORApp.Store.Dispatch(AppActionCreator.ResetError);
        }

        public void SetStars(int stars)
        {
            ZALNODORApp.Store.Dispatch(_ratingActionCreator.UpdateStars(stars));
        }

        public void SetFeedback(string feedback)
        {
            ZALNODORApp.Store.Dispatch(_ratingActionCreator.UpdateFeedback(feedback));
        }

        public void SendRating()
        {
            if (_isRental)
            {
                SendRentalRating();
            }
            else
            {
                SendShareRating();
            }
        }

        public void SendRentalRating()
        {
            // The need flag is dispatched as false first, then the rating is placed using the
            // account manager and this presenter's Disposables. The view is told at once, without
            // waiting for any result of the placing.
            ZALNODORApp.Store.Dispatch(_ratingActionCreator.NeedRentalRating(false));
            ZALNODORApp.Store.Dispatch(_ratingActionCreator.PlaceRentalRating(_accountManager, Disposables));
            View?.RatingDoneOrSkipped();
        }

        public void SendShareRating()
        {
            ZALNODORApp.Store.Dispatch(_ratingActionCreator.NeedShareRating(false));
            ZALNODORApp.Store.Dispatch(_ratingActionCreator.PlaceShareRating(_accountManager, Disposables));
            View?.RatingDoneOrSkipped();
        }
        
        public void SkipRating()
        {
            if (_isRental)
            {
                SkipRentalRating();
            }
            else
            {
                SkipShareRating();
            }
        }
        
        public void SkipRentalRating()
        {
            // Skipping only clears the need flag; no rating is placed.
            ZALNODORApp.Store.Dispatch(_ratingActionCreator.NeedRentalRating(false));
            View?.RatingDoneOrSkipped();
        }

        public void SkipShareRating()
        {
            ZALNODORApp.Store.Dispatch(_ratingActionCreator.NeedShareRating(false));
            View?.RatingDoneOrSkipped();
        }
    }
}
