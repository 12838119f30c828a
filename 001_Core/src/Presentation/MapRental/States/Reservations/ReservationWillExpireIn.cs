/*
 * UiState with an ExpiringSteps value, a minute count and a CanExtend flag, all filled by the
 * constructor.
 */
using Core.Data.DTO;
using Core.Presentation.Base;

namespace Core.Presentation.MapRental.States.Reservations
{
  public class ReservationWillExpireIn : UiState
  {
    /// <summary>
    /// These are public writable fields, so any holder can change them after construction.
    /// </summary>
    public ExpiringSteps ExpiresIn;
    public int ExpiresInMinutes;
    public bool CanExtend;

    public ReservationWillExpireIn(ExpiringSteps expiresIn, int expiresInMinutes, bool canExtend)
    {
      ExpiresIn = expiresIn;
      ExpiresInMinutes = expiresInMinutes;
      CanExtend = canExtend;
    }
  }
}
