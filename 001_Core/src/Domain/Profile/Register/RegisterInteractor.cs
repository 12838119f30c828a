/*
 * Exposes RegisterState.IsRegistered from ZALNODORApp.Store as an observable, drops consecutive
 * equal values, and then applies ManageThreading.
 */
using Core.Domain.Async;
using Core.Domain.App;
using Core.Extensions;
using System;
using System.Linq;
using System.Reactive.Linq;

namespace Core.Domain.Profile.Register
{
    public static class RegisterInteractor
    {
        public static IObservable<Async<bool?>> IsRegistered =>
                ZALNODORApp.Store.Select(state => state.RegisterState.IsRegistered)
                .DistinctUntilChanged()
                .ManageThreading();
    }
}
