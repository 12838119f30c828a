/*
 * Lets a component expose a settable Rx IScheduler that decides where its work runs.
 */
using System.Reactive.Concurrency;

namespace Core.Data.Schedulers
{
    public interface IPolicy
    {
        IScheduler Scheduler { get; set; }
    }
}
