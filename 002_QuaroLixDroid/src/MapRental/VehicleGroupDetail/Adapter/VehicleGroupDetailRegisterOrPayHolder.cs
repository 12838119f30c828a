/*
 * Bottom button of the vehicle group detail. Whatever its label, a click emits
 * ReserveVehicleGroupClicked.
 */
using System;
using System.Text;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Core.Data.DTO;
using Core.Presentation.Base;
using Core.Presentation.MapRental.UiEvents.VehicleGroupDetail;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace QuaroLix.Droid.MapRental.VehicleGroupDetail.Adapter
{
    public class VehicleGroupDetailRegisterOrPayHolder : RecyclerView.ViewHolder
    {
        #region Fields

        Button _buttonPay;

        #endregion

        #region Constructor

        public VehicleGroupDetailRegisterOrPayHolder(View itemView, Subject<UiEvent> emitter) : base(itemView)
        {
            _buttonPay = itemView.FindViewById<Button>(Resource.Id.ButtonPay);

            _buttonPay.Click += (sender, args) => emitter?.OnNext(new ReserveVehicleGroupClicked());
        }

        #endregion

        internal void Bind(VehicleGroupToReserve vehicleGroupToReserve, VehicleGroup vehicleGroup, bool isUserLogged)
        {
            // With no reservation, the label is left as it was.
            if (vehicleGroupToReserve == null) return;
            // A logged-out user always sees register. A logged-in user sees pay now only when the
            // group has any pay-now discount value (zero included) and the reservation has PayNow
            // set; otherwise the label is continuar.
            _buttonPay.Text = isUserLogged ? vehicleGroup.Information.PayNowDiscount != null
                  && vehicleGroupToReserve.PayNow
                      ? _buttonPay.Context.GetString(Resource.String.pay_now)
                      : _buttonPay.Context.GetString(Resource.String.continuar)
                  : _buttonPay.Context.GetString(Resource.String.register);
        }
    }
}
