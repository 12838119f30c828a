/*
 * Declares reservation view callbacks: a loading flag, a report with a currency tuple, errors and
 * a TimeSpan for stop time.
 */
using Core.Data.DTO;
using Core.Domain.Errors;
using Core.Presentation.Base;

namespace Core.Presentation.Reservation
{
    public interface IReservationView : IView
    {
        void ShowLoading(bool loading);
        void ShowReservationReport(ReservationReport report, (string, bool) currency);
        void ShowError(Error error);
        void ShowStopTime(System.TimeSpan timer);
    }
}
