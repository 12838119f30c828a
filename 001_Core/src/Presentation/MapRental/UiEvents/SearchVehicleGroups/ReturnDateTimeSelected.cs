/*
 * UiEvent carrying one DateTime set in the constructor; ReturnDateTimeClicked has an identical
 * shape.
 */
using System;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents.SearchVehicleGroups
{
  public class ReturnDateTimeSelected : UiEvent
  {
    public DateTime DateTime { get; }

    public ReturnDateTimeSelected(DateTime dateTime)
    {
      DateTime = dateTime;
    }
  }
}
