/*
 * UiState carrying one DateTime, set from the constructor argument and exposed read-only.
 */
using System;
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.SearchVehicleGroups
{
  public class ShowPickupDateTime: UiState
  {
    public DateTime DateTime { get; }

    public ShowPickupDateTime(DateTime dateTime)
    {
      DateTime = dateTime;
    }
  }
}
