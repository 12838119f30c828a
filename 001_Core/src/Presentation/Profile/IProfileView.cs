/*
 * Defines what the profile screen shows: the user summary, avatar upload states, navigation to
 * map, FAQ or settings, terms, the powered-by icon and logout progress.
 */
using Core.Presentation.Base;
using System.Collections.Immutable;
using Core.Data.DTO;
using Core.Data.DTO.Accounts;
using Core.Domain.Errors;

namespace Core.Presentation.Profile
{
    public interface IProfileView : IView
    {
        /// <summary>
        /// The avatar and email are passed as strings, together with a verified flag.
        /// </summary>
        void ShowUser(string avatar, string email, bool isVerified);

        void ShowUserError(Error error);

        void ShowUserLoading(bool loading);

        void NavigateToMap();

        void NavigateToMapRental();

        void ShowPickOrTakePhotoDialog();

        void SetImageURLOfProfilePic(string file);

        void ShowProfileUploading(bool loading);

        void ShowError(Error error);

        void ProfilePicChanged(string result);

        void ShowPoweredBy(string poweredByIconUrl);

        void NavigateToFAQ();

        void ShowTerms(string url);

        /// <summary>
        /// SetRental and SetSharing toggle which service sections are offered.
        /// </summary>
        void SetRental(bool hasRental);

        void SetSharing(bool hasSharing);

        void ShowAndEndExpiredReservation();

        void NavigateToSettings();

        void ResetLanguage();

        void ToggleLogoutLoading(bool loading);
    }
}
