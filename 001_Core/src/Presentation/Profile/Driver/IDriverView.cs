/*
 * Defines what the driver profile screen shows: the profile, photo URLs for ID, licence and
 * selfie, country and dial-code lists, genders and the camera.
 */
using Core.Data.DTO;
using Core.Data.DTO.Accounts;
using Core.Domain.Errors;
using Core.Domain.Search;
using Core.Presentation.Base;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Core.Presentation.Profile.Driver
{
    /// <summary>
    /// Explicit values run from 1 to 6, so stored or sent numbers stay stable if members are
    /// reordered. Idle is 6.
    /// </summary>
    public enum PhotoType
    {
        Id = 1,
        IdBack = 2,
        License = 3,
        LicenseBack = 4,
        Selfie = 5,
        Idle = 6,
    }
    public interface IDriverView : IView
    {
        void ShowLoading(bool loading);

        void ShowError(Error error);

        void ShowDriverProfile(DriverProfile result);

        void ShowPickOrTakePhotoDialog();

        /// <summary>
        /// Each photo kind has its own setter taking a URL string, matching the PhotoType members
        /// other than Idle.
        /// </summary>
        void SetImageURLOfIdFile(string v);

        void SetImageURLOfLicense(string v);

        void SetImageURLOfIdBackFile(string v);

        void SetImageURLOfLicenseBack(string v);

        void SetImageURLOfSelfie(string v);
        void BindCountryCodes(ImmutableList<CountryCode> countryCodes);

        void BindCountryCode(CountryCode dialCode);

        void BindLicenseCountryCode(CountryCode countryCode);

        void BindIdCountryCode(CountryCode countryCode);

        void BindGenders(List<SingleChoiceItem> genders);

        /// <summary>
        /// fromLicense tells the view whether the list belongs to the licence country or the other
        /// country field.
        /// </summary>
        void BindCountries(ImmutableList<CountryCode> immutableList, bool fromLicense);
        void ShowSelfieCamera();
    }
}
