/*
 * An empty UiState whose type is the only information it carries.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States
{
  public class IdleRentalState : UiState
  {

  }
}
