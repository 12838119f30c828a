/*
 * UI state with no data; handlers react to its type itself.
 */
using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.Map.States
{
    public class StationRentalRequestStarted : UiState
    {
    }
}
