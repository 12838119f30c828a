/*
 * Has the same shape as ShowPickupDateTime: one read-only DateTime taken from the constructor.
 */
using System;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.SearchVehicleGroups
{
  public class ShowReturnDateTime: UiState
  {
    public DateTime DateTime { get; }

    public ShowReturnDateTime(DateTime dateTime)
    {
      DateTime = dateTime;
    }
  }
}
