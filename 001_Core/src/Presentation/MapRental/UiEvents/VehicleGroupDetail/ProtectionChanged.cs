/*
 * UiEvent carrying a protection title string, stored unchanged from the constructor and read-only.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents.VehicleGroupDetail
{
  public class ProtectionChanged: UiEvent
  {
    public string ProtectionTitle { get; }

    public ProtectionChanged(string title)
    {
      ProtectionTitle = title;
    }
  }
}
