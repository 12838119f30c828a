/*
 * UiEvent holding one DateTime from its constructor, with the same shape as
 * PickupDateTimeSelected.
 */
using System;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents.SearchVehicleGroups
{
  public class PickupDateTimeClicked : UiEvent
  {
    public DateTime DateTime { get; }

    public PickupDateTimeClicked(DateTime dateTime)
    {
      DateTime = dateTime;
    }
  }
}
