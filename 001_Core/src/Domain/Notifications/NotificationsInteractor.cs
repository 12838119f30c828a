/*
 * Exposes the notification slices of the store as observables: the enable status and the progress
 * of the last token update or delete. Each property builds a new chain on every access, and
 * DistinctUntilChanged passes a value on only when it differs from the previous one, which filters
 * out unrelated store changes.
 */
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Extensions;
using System;
using System.Reactive.Linq;

namespace Core.Domain.Notifications
{
    public static class NotificationsInteractor
    {
        public static IObservable<NotificationsStatus> NotificationStatus => ZALNODORApp.Store.Select(state => state.NotificationsState.NotificationsStatus)
                                                                            .DistinctUntilChanged()
                                                                            .ManageThreading();

        public static IObservable<Async.Async<bool?>> SendingToken => ZALNODORApp.Store.Select(state => state.NotificationsState.HasTokenUpdated)
                                                                      .DistinctUntilChanged()
                                                                      .ManageThreading();
    }
}
