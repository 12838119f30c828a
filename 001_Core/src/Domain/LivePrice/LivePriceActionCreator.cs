/*
 * Fetches live pricing for the reservation held in state and reports the outcome to the store as a
 * succeeded or failed action. Each call queries the API with the account manager's token,
 * subscribed on the background scheduler.
 */
using System;
using System.Reactive.Linq;
using Core.Domain.App;
using Core.Extensions;
using Core.Data.DTO;
using Core.Domain.Errors;
using Redux;

namespace Core.Domain.LivePrice
{
    public class LivePriceActionCreator
    {
        private IAction PriceRequested()
        {
            return new PriceRequested();
        }

        private IAction PriceRequestFailed(Error error)
        {
            return new PriceRequestFailed(error);
        }

        private IAction PriceRequestSucceeded(ReservationReport report)
        {
            return new PriceRequestSucceeded(report);
        }

        public StoreExtensions.ActionsCreator<AppState> RequestPrice(Domain.Auth.IAccountManager manager)
        {
            return (dispatch, state) =>
            {
                // When state holds no reservation id, the string "-1" is sent instead. The success
                // action wraps the response in a new ReservationReport whose only set field is
                // Reservation.
                ZALNODORApp.Api.GetReservedVehicleLivePricing(state.Invoke()?.ReservationState?.ReservationReport?.Reservation?.Id.ToString() ?? "-1", manager.GetToken())
                    .SubscribeOn(ZALNODORApp.BackgroundPolicy.Scheduler)
                    .Subscribe(
                        response =>
                        {
                            dispatch(PriceRequestSucceeded(new ReservationReport
                                {
                                    Reservation = response.Results
                                })
                            );
                        },
                        error =>
                        {
                            dispatch(PriceRequestFailed(ErrorFactory.CreateError(error)));
                        }
                );
            };
        }
    }
}
