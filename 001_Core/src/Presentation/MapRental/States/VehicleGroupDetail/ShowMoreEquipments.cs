/*
 * UiState holding a List of Equipment. The property is get-only, but the List itself stays mutable
 * for whoever holds it.
 */
using System.Collections.Generic;
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.VehicleGroupDetail
{
  public class ShowMoreEquipments: UiState
  {
    public List<Equipment> Equipments { get; }

    public ShowMoreEquipments(List<Equipment> equipments)
    {
      Equipments = equipments;
    }
  }
}
