/*
 * UiState carrying a List of Protection values, set once by the constructor, though the list
 * itself remains mutable.
 */
using System.Collections.Generic;
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.VehicleGroupDetail
{
  public class ShowProtectionChoices : UiState
  {
    public List<Protection> Protections { get; }

    public ShowProtectionChoices(List<Protection> protections)
    {
      Protections = protections;
    }
  }
}
