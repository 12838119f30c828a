/*
 * UiEvent holding a List of Equipment from its constructor. The property is get-only, yet the list
 * contents can still change.
 */
using System.Collections.Generic;
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents.VehicleGroupDetail
{
  public class ShowMoreEquipmentsClicked : UiEvent
  {
    public List<Equipment> Equipments { get; }

    public ShowMoreEquipmentsClicked(List<Equipment> equipments)
    {
      Equipments = equipments;
    }
  }
}
