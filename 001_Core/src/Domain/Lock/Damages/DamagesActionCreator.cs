/*
 * Builds the thunk that uploads a damage report, along with a plain reset action. The thunk
 * dispatches SendDamageReportRequested and then calls Api.UploadDamages with the report, a
 * reservation id chosen by the current tab, and the account token. It dispatches success or a
 * mapped failure. When the thunk is not started from a presenter, it clears the whole disposables
 * set after either outcome.
 */
using Core.Domain.App;
using Core.Domain.Auth;
using Core.Domain.Errors;
using Core.Domain.Tabs;
using Core.Extensions;
using Core.Presentation;
using Redux;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Core.Domain.Lock.Damages
{
    using System.Collections.Concurrent;
    using System.Threading;
    using Company;
    using Core.Data.DTO;
    using Core.Data.Network;
    using Location;
    using Presentation.Base;
    using Reservation;
    using DeviceInfo = Xamarin.Essentials.DeviceInfo;
    using DevicePlatform = Xamarin.Essentials.DevicePlatform;
    using Geolocation = Xamarin.Essentials.Geolocation;
    using GeolocationAccuracy = Xamarin.Essentials.GeolocationAccuracy;
    using GeolocationRequest = Xamarin.Essentials.GeolocationRequest;
    using Location = Xamarin.Essentials.Location;
    using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

    public class DamagesActionCreator
    {
        private IAction DamageReportRequest(DamageReport damageReport)
        {
            return new SendDamageReportRequested(damageReport);
        }
        
        private IAction DamageReportSucceeded()
        {
            return new SendDamageReportRequestSucceeded();
        }
        
        private IAction DamageReportFailed(Error error)
        {
            return new SendDamageReportRequestFailed(error);
        }

        public IAction ResetDamages()
        {
            return new ResetDamages();
        }
        
        public StoreExtensions.ActionsCreator<AppState> SendDamageReport(IAccountManager manager, DamageReport damageReport, CompositeDisposable disposables, bool fromPresenter)
        {
            return (Dispatcher dispatch, Func<AppState> state) =>
            {
                    // UploadDamages, GetReservationId and GetToken are all evaluated when the
                    // thunk runs, before subscription. The reservation id therefore reflects the
                    // tab at dispatch time.
                    Observable.Return(dispatch(DamageReportRequest(damageReport)))
                        .SelectMany(
                            ZALNODORApp.Api.UploadDamages(
                                damageReport,
                                GetReservationId(state().TabState.CurrentTab),
                                manager.GetToken()))
                        .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                        .Subscribe(
                            response =>
                            {
                                dispatch(DamageReportSucceeded());
                                if (!fromPresenter)
                                {
                                    // Clear disposes every item in the set, including this
                                    // subscription and any others the caller added.
                                    disposables.Clear();
                                }
                            },
                            error =>
                            {
                                // ErrorFactory turns the raw exception into the domain Error that
                                // the failure action carries.
                                dispatch(DamageReportFailed(ErrorFactory.CreateError(error)));
                                if (!fromPresenter)
                                {
                                    disposables.Clear();
                                }
                            }
                        )
                        .DisposeWith(disposables);
            };
        }

        /// <summary>
        /// The Rental tab takes the selected rental reservation's id. Every other tab takes
        /// ReservationState.ReservationId, where the null-conditional chain yields null if any link
        /// is missing. Both branches read the global store, not the state getter.
        /// </summary>
        private string GetReservationId(Tabs.Tabs currectTab)
        {
            if (currectTab == Tabs.Tabs.Rental)
            {
                return ZALNODORApp.Store.GetState().ReservationState.SelectedRentalReservation.Id.ToString();
            }

            return ZALNODORApp.Store.GetState()?.ReservationState?.ReservationId?.Id.ToString();
        }
    }
}
