/*
 * Defines the actions of the damage-report flow. There is a reset, a request that carries the
 * report, a failure that carries an Error, and a success with no payload.
 */
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Data.Network;
using Core.Domain.App;
using Core.Domain.Errors;
using Core.Extensions;
using Core.Presentation;
using Redux;

namespace Core.Domain.Lock.Damages
{
    using Location;
    using Reservation;

    /// <summary>
    /// Carries no data. Its type alone signals the reset.
    /// </summary>
    public class ResetDamages  : IAction
    {
        
    }

    internal class SendDamageReportRequested : IAction
    {
        public DamageReport DamageReport { get; }
        
        public SendDamageReportRequested(DamageReport damageReport)
        {
            DamageReport = damageReport;
        }
    }
    
    internal class SendDamageReportRequestFailed : IAction
    {
        public Error Error { get; }
        
        public SendDamageReportRequestFailed(Error error)
        {
            Error = error;
        }
    }

    internal class SendDamageReportRequestSucceeded : IAction
    {
    }
}
