/*
 * Declares the callbacks a registration presenter drives on its view: loading state, errors,
 * terms, showing or hiding document elements, a photo dialog and document image URLs.
 */
using Core.Domain.Errors;
using Core.Presentation.Base;

namespace Core.Presentation.Register
{
    public interface IRegisterView : IView
    {
        void UserRegistered();
        void Loading(bool loading);
        void ShowError(Error error);
        void ShowTerms(string url);
        void ShowDocumentsElements();
        void HideDocumentsElements();
        void ShowPickOrTakePhotoDialog();
        /// <summary>
        /// Each setter below takes one string for its own image slot.
        /// </summary>
        void SetImageURLOfIdFile(string v);
        void SetImageURLOfLicense(string v);
        void SetImageURLOfIdBackFile(string v);
        void SetImageURLOfLicenseBack(string v);
        void SetImageURLOfSelfie(string v);
    }
}
