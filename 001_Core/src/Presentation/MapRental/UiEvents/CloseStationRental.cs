/*
 * Data-free UiEvent whose type is the only information it carries.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents
{
  public class CloseStationRental : UiEvent
  {

  }
}
