/*
 * Store actions for extending a rental reservation: selecting or deselecting the extension, and
 * changing its stop date, which carries the requested new stop time.
 */
using System;
using Redux;

namespace Core.Presentation.RentalReservationDetails
{
    namespace Actions
    {
        public class ExtendReservationSelected : IAction
        {
        }
        
        public class ExtendReservationDeselected : IAction
        {
        }
        
        public class ExtendReservationChangeStopDate : IAction
        {
            public DateTime NewStopDateTime { get; }
            
            public ExtendReservationChangeStopDate(DateTime newStopDateTime)
            {
                NewStopDateTime = newStopDateTime;
            }
        }
    }
}
