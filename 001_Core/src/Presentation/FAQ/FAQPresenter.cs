/*
 * Loads the FAQ list for the account's locale and shows it. It subscribes to the FAQ stream, then
 * dispatches the request and an error reset, and maps each Async state to loading, error or list
 * on the view.
 */
using System;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Async;
using Core.Domain.Auth;
using Core.Domain.FAQ;
using Core.Extensions;
using Core.Presentation.Base;

namespace Core.Presentation.FAQ
{
    public class FAQPresenter : BasePresenter<IFAQView>, IFAQPresenter
    {
        private readonly IAccountManager _accountManager;
        private readonly FAQActionCreator _fAQActionCreator;

        public FAQPresenter(IAccountManager accountManager, AppActionCreator appActionCreator, FAQActionCreator fAQActionCreator) : base(appActionCreator)
        {
            _accountManager = accountManager;
            _fAQActionCreator = fAQActionCreator;
        }

        public override void StartSubscriptions()
        {
            Domain.FAQ.FAQInteractor.FAQs
                .ManageThreading()
                .Subscribe(OnFAQReceived)
                .DisposeWith(Disposables);

            // The subscription is made first, so state changes caused by this request reach
            // OnFAQReceived.
            Domain.App.ZALNODORApp.Store.Dispatch(_fAQActionCreator.RequestFAQs(_accountManager.GetLocale(), "mobile", Disposables, true));
            Domain.App.ZALNODORApp.Store.Dispatch(AppActionCreator.ResetError);
        }

        private void OnFAQReceived(Async<System.Collections.Immutable.ImmutableList<FAQItem>> async)
        {
            View?.Loading(async.Loading);

            // An error wins: the list is not bound even if a result is also present.
            if (async.Error != null)
            {
                View?.ShowError(async.Error);
                return;
            }

            if (async.Result != null)
            {
                View?.BindFAQs(async.Result);
            }
        }
    }
}
