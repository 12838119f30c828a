/*
 * Callbacks for placing a phone call and for receiving a date chosen in a dialog.
 */
using Android.Widget;
namespace QuaroLix.Droid.MapRental.Components
{
    public interface ICallDelegate
    {
        void CallPhone(string telephone);
    }

    public interface IDatePicker
	{
        void FetchDateFromDialog(int year, int month, int dayOfMonth);
    }
}
