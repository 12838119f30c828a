/*
 * Defines the UI signal that opens the rental rating screen, plus the actions that carry edited
 * feedback text and a star count into the reducer.
 */
using Core.Presentation.Base;

namespace Core.Domain.Rating
{
    public class ShowRentalRating : UiState { }
    public class UpdateFeedback : Redux.IAction 
    {
        public UpdateFeedback(string comment)
        {
            Feedback = comment;
        }

        public string Feedback { get; set; }
    }

    public class UpdateStars : Redux.IAction 
    {
        public UpdateStars(int stars)
        {
            Stars = stars;
        }

        public int Stars { get; set; }
    }
}
