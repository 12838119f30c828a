/*
 * Defines a single callback for when the rating is finished, whether sent or skipped.
 */
using Core.Presentation.Base;
namespace Core.Presentation.Rating
{
    public interface IRatingView : IView
    {
        void RatingDoneOrSkipped();
    }
}
