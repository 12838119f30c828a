/*
 * Runs the subscription on the app's background scheduler and delivers notifications on the
 * main-thread scheduler, for streams that feed the UI.
 */
using System;
using System.Reactive.Linq;
using Core.Domain.App;

namespace Core.Extensions
{
    public static class ObservableExtensions
    {
        public static IObservable<TSource> ManageThreading<TSource>(this IObservable<TSource> observable)
        {
            return observable.SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                .ObserveOn(ZALNODORApp.MainThreadPolicy.Scheduler);
        }
    }
}
