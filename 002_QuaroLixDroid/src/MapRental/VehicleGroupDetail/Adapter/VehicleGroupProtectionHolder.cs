/*
 * Shows the chosen protection with its daily and total gross price and description, and reports a
 * tap on the whole row as ChooseProtectionClicked on the shared emitter.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Data.DTO;
using Core.Presentation.Base;
using Core.Presentation.MapRental.UiEvents.VehicleGroupDetail;

namespace QuaroLix.Droid.MapRental.VehicleGroupDetail.Adapter
{
    public class VehicleGroupProtectionHolder : RecyclerView.ViewHolder
    {
        private readonly TextView _textProtection;
        private readonly TextView _textPrice;

        public VehicleGroupProtectionHolder(View itemView, Subject<UiEvent> emmiter) : base(itemView)
        {
            _textProtection = itemView.FindViewById<TextView>(Resource.Id.textProtection);
            _textPrice = itemView.FindViewById<TextView>(Resource.Id.textPrice);

            // Subscribed once in the constructor, so rebinding a recycled holder does not add more
            // click handlers.
            Observable.FromEventPattern(
                handler => itemView.Click += handler,
                handler => itemView.Click -= handler)
                .Subscribe(_ => emmiter.OnNext(new ChooseProtectionClicked()));

        }

        internal void Bind(Protection protection, ReservationCost cost, (string, bool) currency)
        {
            _textProtection.Text = protection.Title;
            // When currency.Item2 is true the symbol follows the amount. Day 12.5, total 37.5 and
            // symbol S give "12.50S" plus the per-day text, then "37.50S " plus the total text,
            // then the description. When it is false the symbol goes first.
            _textPrice.Text = currency.Item2
                ? $"{cost.ProtectionWithPrice.Price.Day.Gross:0.00}{currency.Item1}{_textPrice.Context.GetString(Resource.String.fragment_detail_per_day)}\n{cost.ProtectionWithPrice.Price.Total.Gross:0.00}{currency.Item1} {_textPrice.Context.GetString(Resource.String.vehicle_detail_total_price)}\n{protection.Description}"
                : $"{currency.Item1}{cost.ProtectionWithPrice.Price.Day.Gross:0.00}{_textPrice.Context.GetString(Resource.String.fragment_detail_per_day)}\n{currency.Item1}{cost.ProtectionWithPrice.Price.Total.Gross:0.00}{_textPrice.Context.GetString(Resource.String.vehicle_detail_total_price)}\n{protection.Description}";
        }
    }
}
