using System.Reactive.Concurrency;
using Core.Data.Schedulers;

namespace QuaroLix.Droid.Managers
{
    /// <summary>
    /// The scheduler of the UI thread, registered under RxSchedulers.Main.
    /// </summary>
    public class MainThreadPolicy : IPolicy
    {
        public MainThreadPolicy(IScheduler scheduler)
        {
            Scheduler = scheduler;
        }

        public IScheduler Scheduler { get; set; }
    }
}
