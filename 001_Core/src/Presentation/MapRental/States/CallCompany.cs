/*
 * UiState carrying the telephone number passed to its constructor, stored unchanged and read-only.
 */
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States
{
  public class CallCompany : UiState
  {
    public string TelephoneNumber { get; }

    public CallCompany(string number)
    {
      TelephoneNumber = number;
    }
  }
}
