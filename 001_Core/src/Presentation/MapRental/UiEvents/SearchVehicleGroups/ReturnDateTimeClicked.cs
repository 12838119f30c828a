/*
 * UiEvent storing the DateTime argument in a get-only property, with no checks on its value.
 */
using System;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents.SearchVehicleGroups
{
  public class ReturnDateTimeClicked : UiEvent
  {
    public DateTime DateTime { get; }

    public ReturnDateTimeClicked(DateTime dateTime)
    {
      DateTime = dateTime;
    }
  }
}
