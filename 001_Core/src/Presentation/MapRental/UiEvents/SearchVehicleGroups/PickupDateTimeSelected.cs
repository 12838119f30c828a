/*
 * UiEvent with a single read-only DateTime, distinct from PickupDateTimeClicked only by its type.
 */
using System;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents.SearchVehicleGroups
{
  public class PickupDateTimeSelected : UiEvent
  {
    public DateTime DateTime { get; }

    public PickupDateTimeSelected(DateTime dateTime)
    {
      DateTime = dateTime;
    }
  }
}
