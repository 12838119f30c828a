/*
 * Lists the date fields, numbered from 1, and a hook for subscribing to UI events.
 */
namespace QuaroLix.Droid.Profile.Info
{
    public enum DateField
    {
        DateBirth = 1,
        DateLicenseStart,
        DateLicenseEnd,
        PickupDate,
        ReturnDate
    }

    public interface IUiEventsListener
    {
        void SubscribeUiEvent();
    }
}
