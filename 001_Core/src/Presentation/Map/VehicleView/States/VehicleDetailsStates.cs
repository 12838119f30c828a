/*
 * Abstract pair of UI states, Open and Closed, that VehicleInteractor emits for the details
 * panel's open flag.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.VehicleView.States
{
    public abstract class VehicleDetailsStates : UiState
    {
        protected VehicleDetailsStates()
        {
        }

        public class Open : VehicleDetailsStates
        {
        }

        public class Closed : VehicleDetailsStates
        {
        }
    }
}
