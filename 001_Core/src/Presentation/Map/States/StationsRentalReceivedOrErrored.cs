/*
 * UI state with no members; observers act on its type alone.
 */
using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class StationsRentalReceivedOrErrored : UiState
    {
    }
}
