/*
 * Defines the profile screen's actions: logging out and starting a profile picture upload.
 */
using Core.Presentation.Base;

namespace Core.Presentation.Profile
{
    public interface IProfilePresenter
    {
        void Logout();

        void UploadProfilePicClicked();

    }
}
