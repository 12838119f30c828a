/*
 * Payload-free action that ReservationHistoryActionCreator dispatches before it subscribes to the
 * reservation-history API call.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Extensions;
using Redux;
using static Core.Domain.App.ZALNODORApp;

namespace Core.Domain.Profile.ReservationHistory
{
    public class ReservationHistoryRequested : IAction {}
}
