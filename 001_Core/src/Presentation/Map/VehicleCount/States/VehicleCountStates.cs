/*
 * Abstract family of UI states emitted by VehicleCountInteractor: Open and Closed for the panel
 * flag, and CountUpdated carrying the filtered count with its total. The protected constructor
 * leaves construction to subclasses.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Map.VehicleCount.States
{
    public abstract class VehicleCountStates : UiState
    {
        protected VehicleCountStates()
        {
        }

        public class Open : VehicleCountStates
        {
        }

        public class Closed : VehicleCountStates
        {
        }

        public class CountUpdated : VehicleCountStates
        {
            public int Count { get; }
            public int Total { get; }

            public CountUpdated(int count, int total)
            {
                this.Count = count;
                Total = total;
            }
        }
    }
}
