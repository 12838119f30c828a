using System;
using System.Reactive.Linq;
using Core.Domain.Auth;
using Core.Presentation.Base;

namespace Core.Domain.App
{
    public static class InitInteractor
    {
        /// <summary>
        /// Compares the app version with the versions the company publishes, once the company is
        /// loaded, and emits again only when the answer changes.
        /// </summary>
        public static IObservable<UiState> NeedsUpdate(IAccountManager accountManager) =>
            ZALNODORApp.Store
                .Select(state => state.CompanyState?.Company?.Info?.Mobile)
                .Where(mobile => mobile != null)
                .Select(mobile => accountManager.NeedsUpdate(mobile.AndroidVersion, mobile.iOSVersion))
                .DistinctUntilChanged()
                .Select(needsUpdate => needsUpdate
                    ? (UiState)new InitUiState.NeedsUpdate()
                    : new InitUiState.DoesNotNeedUpdate());
    }
}
