/*
 * Defines the live-price screen's actions: ending the trip and getting the telephone number.
 */
using Core.Presentation.Base;
namespace Core.Presentation.LivePrice
{
    public interface ILivePricePresenter
    {
        void EndTrip();

        void GetTelephoneNumber();
    }
}
