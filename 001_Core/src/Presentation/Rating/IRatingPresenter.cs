/*
 * Defines the rating screen's actions: setting stars and feedback, then sending or skipping for
 * rental or share.
 */
using Core.Presentation.Base;
namespace Core.Presentation.Rating
{
    public interface IRatingPresenter
    {
        void SetStars(int stars);

        void SetFeedback(string feedback);

        void SendRentalRating();

        void SendShareRating();

        void SkipRentalRating();

        void SkipShareRating();
    }
}
