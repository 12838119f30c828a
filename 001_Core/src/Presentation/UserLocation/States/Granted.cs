/*
 * Data-less UI state marking that location permission was granted.
 */
using Core.Presentation.Base;

namespace Core.Presentation.UserLocation.States
{
    public class Granted : UiState
    {
        public Granted()
        {
        }
    }
}
