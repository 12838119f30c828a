/*
 * Defines what the security screen shows: PIN and password change loading states, results and
 * errors.
 */
using Core.Data.DTO.Accounts;
using Core.Domain.Errors;
using Core.Presentation.Base;

namespace Core.Presentation.Profile.Security
{
    public interface ISecurityView : IView
    {
        void ShowPinLoading(bool loading);

        void ShowError(Error error);

        /// <summary>
        /// A nullable bool allows a third result beside success and failure.
        /// </summary>
        void PinChanged(bool? result);

        void PasswordChanged(bool? result);

        void ShowPasswordLoading(bool loading);
    }
}
