using Android.App;
using Android.Widget;
using QuaroLix.Droid.MapRental.Components;

namespace QuaroLix.Droid.Interactors
{
    /// <summary>
    /// Hands the hour and minute picked in a TimePickerDialog to the picker's owner.
    /// </summary>
    public class TimePickerListener : Java.Lang.Object, TimePickerDialog.IOnTimeSetListener
    {
        private readonly ITimePicker _timePicker;

        public TimePickerListener(ITimePicker timePicker)
        {
            _timePicker = timePicker;
        }

        public void OnTimeSet(TimePicker view, int hourOfDay, int minute)
        {
            _timePicker.FetchTimeFromDialog(hourOfDay, minute);
        }
    }
}
