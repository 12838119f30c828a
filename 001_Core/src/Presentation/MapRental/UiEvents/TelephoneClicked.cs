/*
 * UiEvent with no members; it holds no telephone number itself.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents
{
  public class TelephoneClicked : UiEvent
  {
  }
}
