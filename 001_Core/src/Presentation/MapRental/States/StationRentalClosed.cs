/*
 * Empty UiState that declares no members beyond those of UiState.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States
{
  public class StationRentalClosed: UiState
  {
  }
}
