using System.Reactive.Concurrency;
using Core.Data.Schedulers;

namespace QuaroLix.Droid.Managers
{
    /// <summary>
    /// The scheduler for background work, registered under RxSchedulers.Background.
    /// </summary>
    public class BackgroundThreadPolicy : IPolicy
    {
        public BackgroundThreadPolicy(IScheduler scheduler)
        {
            Scheduler = scheduler;
        }

        public IScheduler Scheduler { get; set; }
    }
}
