/*
 * Declares company list view callbacks: three map navigations, showing entries, loading, retry
 * with an error, and notification registration.
 */
using System.Collections.Generic;
using static Core.Domain.App.Constants;
using Core.Domain.Errors;
using Core.Presentation.Base;

namespace Core.Presentation.Splash
{
    public interface ICompaniesView : IView
    {
        void NavigateToMapWithTabs();
        void NavigateToRentalMap();
        void NavigateToShareMap();
        /// <summary>
        /// Entries are tuples of two strings and a Variant.
        /// </summary>
        void ShowEnvironments(List<(string, string, Variant)> companies);
        void ShowLoading(bool loading);
        void ShowRetry(Error error);
        void RegisterToNotifications();
        void UnRegisterFromNotifications();
    }
}
