/*
 * Actions for the personal account: loading the DriverProfile, updating it and uploading a profile
 * picture, each as requested, failed and succeeded steps. The load's Requested and Failed actions
 * are internal, so only code in this assembly can create them; the rest are public.
 */
using Core.Data.DTO.Accounts;
using Core.Domain.Errors;
using Redux;

namespace Core.Domain.Profile.Accounts.Personal
{
    internal class PersonalAccountRequested : IAction
    {
        public PersonalAccountRequested()
        {

        }
    }

    internal class PersonalAccountRequestFailed : IAction
    {
        public PersonalAccountRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }

    public class PersonalAccountRequestSucceeded : IAction
    {
        public PersonalAccountRequestSucceeded(DriverProfile personalAccount)
        {
            PersonalAccount = personalAccount;
        }

        public DriverProfile PersonalAccount { get; set; }
    }

    public class UploadProfilePicRequested : IAction
    {
        public UploadProfilePicRequested()
        {

        }
    }

    public class UpdatePersonalAccountRequested : IAction
    {
        public UpdatePersonalAccountRequested()
        {

        }

    }

    public class UploadProfilePicRequestFailed : IAction
    {
        public UploadProfilePicRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }

    /// <summary>
    /// Only this success and the load success carry data, an image string and a DriverProfile; the
    /// update success has no payload.
    /// </summary>
    public class UploadProfilePicRequestSucceeded : IAction
    {
        public UploadProfilePicRequestSucceeded(string image)
        {
            Image = image;
        }

        public string Image { get; set; }
    }

    /// <summary>
    /// Update failure has its own type, separate from the load and upload failures, so each error
    /// stays distinct from the others.
    /// </summary>
    public class UpdatePersonalAccountFailed : IAction
    {
        public UpdatePersonalAccountFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }

    public class UpdatePersonalAccountSucceeded : IAction
    {
        public UpdatePersonalAccountSucceeded()
        {

        }
    }
}
