/*
 * Row with a pay-now checkbox whose label depends on the group's pay-now discount. Clicking it
 * emits PayNowClicked, and Bind sets the checked state from the reservation.
 */
using System;
using System.Text;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Core.Presentation.Base;
using Core.Presentation.MapRental.UiEvents.VehicleGroupDetail;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Core.Data.DTO;

namespace QuaroLix.Droid.MapRental.VehicleGroupDetail.Adapter
{
    public class VehicleGroupDetailPayNowHolder : RecyclerView.ViewHolder
    {
        #region Fields

        CheckBox _checkPayNow;

        #endregion

        #region Constructor

        public VehicleGroupDetailPayNowHolder(View itemView, Subject<UiEvent> emitter) : base(itemView)
        {
            _checkPayNow = itemView.FindViewById<CheckBox>(Resource.Id.CheckPayNow);

            _checkPayNow.Click += (sender, args) => emitter?.OnNext(new PayNowClicked());
        }

        #endregion

        #region Internal methods

        internal void Bind(VehicleGroupToReserve vehicleGroupToReserve, VehicleGroup vehicleGroup)
        {
            _checkPayNow.Text = string.Empty;
            // Three cases: a positive discount shows the label with the percentage, and zero or
            // negative shows the plain label. No discount at all hides the checkbox by setting
            // Alpha to 0, so it keeps its layout space.
            if (vehicleGroup.Information.PayNowDiscount != null && vehicleGroup.Information.PayNowDiscount > 0)
            {
                // The discount is a fraction multiplied by 100, so 0.15 is shown as 15 percent.
                _checkPayNow.Text = string.Format("{0} ({1}% {2})", _checkPayNow
                    .Context.GetString(Resource.String.checkout_with).ToUpper(), vehicleGroup.Information.PayNowDiscount * 100, _checkPayNow.Context.GetString(Resource.String.discount));

                _checkPayNow.Alpha = 1;
            }
            else if (vehicleGroup.Information.PayNowDiscount != null && vehicleGroup.Information.PayNowDiscount <= 0)
            {
                _checkPayNow.Text = _checkPayNow.Context.GetString(Resource.String.checkout_with).ToUpper() ?? "";
                _checkPayNow.Alpha = 1;
            }
            else
            {
                _checkPayNow.Text = string.Empty;
                _checkPayNow.Alpha = 0;
            }

            // Applied on every bind, so the box reflects the reservation state rather than
            // whatever the last tap left it at.
            _checkPayNow.Checked = vehicleGroupToReserve.PayNow;
        }

        #endregion
    }
}
