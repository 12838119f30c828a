/*
 * Callback that receives the hour and minute chosen in a time dialog.
 */
namespace QuaroLix.Droid.MapRental.Components
{
	public interface ITimePicker
	{
        void FetchTimeFromDialog(int hour, int minute);
    }
}
