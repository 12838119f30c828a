/*
 * UI state holding one public field, HasRental, which is set in the constructor and stays writable
 * afterwards.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class ShowRentalState : UiState
    {
        public bool HasRental;

        public ShowRentalState(bool hasRental)
        {
            HasRental = hasRental;
        }
    }
}
