/*
 * UiEvent that parses the text into Value with Convert.ToInt32 and keeps the given Id.
 */
using System;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.UiEvents.VehicleGroupDetail
{
  public class ExtraRangeChanged : UiEvent
  {
    public int Value { get; }
    public int Id { get; }

    public ExtraRangeChanged(string text, int id)
    {
      Id = id;
      // For id 4, "12" gives Value 12 and Id 4. For "abc" or an overflowing number the parse
      // throws, and Value and Id both become -1. Null text parses to 0.
      try
      {
        Value = Convert.ToInt32(text);
      }
      catch (Exception)
      {
        Value = -1;
        Id = -1;
      }
    }
  }
}
