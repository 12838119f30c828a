using System;
using Android.App;
using Android.Widget;
using QuaroLix.Droid.MapRental.Components;
using QuaroLix.Droid.Profile.Info;

namespace QuaroLix.Droid.Interactors
{
    /// <summary>
    /// Hands the date picked in a DatePickerDialog on with a 1-based month, as DateTime counts
    /// them (Android's dialog counts from 0).
    /// </summary>
    public class DatePickerListener : Java.Lang.Object, DatePickerDialog.IOnDateSetListener
    {
        private readonly Action<int, int, int> _dateSet;

        public DatePickerListener(IDatePicker datePicker)
        {
            _dateSet = datePicker.FetchDateFromDialog;
        }

        public DatePickerListener(DriverFragment driverFragment)
        {
            _dateSet = driverFragment.FetchDobFromDialog;
        }

        public void OnDateSet(DatePicker view, int year, int month, int dayOfMonth)
        {
            _dateSet(year, month + 1, dayOfMonth);
        }
    }
}
