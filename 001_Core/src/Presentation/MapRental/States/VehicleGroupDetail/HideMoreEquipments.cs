/*
 * A member-free UiState in the vehicle group detail namespace.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.VehicleGroupDetail
{
  public class HideMoreEquipments : UiState
  {
  }
}
