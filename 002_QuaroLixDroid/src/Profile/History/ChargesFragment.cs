/*
 * Shows the signed-in user's charge history as a list. A TransactionHistoryPresenter is resolved
 * from the container and attached on each start, then detached and dropped on stop, so it only
 * exists while the fragment is started. InitView builds the list and its adapter once. The
 * presenter then drives the screen through ShowLoading and ShowTransactionHistory.
 */
using System.Collections.Immutable;
using Android.Content;
using Android.Views;
using Android.Widget;
using Autofac;
using Core.Data.DTO;
using Core.Data.Di;
using Core.Domain.Errors;
using Core.Presentation.Profile.History;
using QuaroLix.Droid.Base;
using AndroidX.RecyclerView.Widget;

namespace QuaroLix.Droid.Profile.History
{
	public class ChargesFragment : ZALNODORFragment, ITransactionHistoryView
	{

		TransactionHistoryPresenter _chargesPresenter;

		ProgressBar _chargesLoading;
		RecyclerView _chargesRecycler;
		ChargesAdapter _chargesAdapter;

		public override void OnStart()
		{
			base.OnStart();
			_chargesPresenter =
				Ioc.Container.Resolve<TransactionHistoryPresenter>();
			_chargesPresenter.AttachView(this);

			SetupSubscriptions();
		}

		public override void OnStop()
		{
			base.OnStop();
			// After detaching, the reference is cleared so that the next OnStart resolves and
			// attaches a new presenter.
			_chargesPresenter.DetachView();
			_chargesPresenter = null;
		}

		protected override int LayoutResource { get => Resource.Layout.charges_fragment; }

		internal override View InitView(View view)
		{
			// A clickable root consumes touches, so they do not reach views underneath this
			// fragment.
			view.Clickable = true;

			_chargesLoading = view.FindViewById<ProgressBar>(Resource.Id.charges_loading);
			_chargesRecycler = view.FindViewById<RecyclerView>(Resource.Id.charges_recycler);

			// Rows are laid out top to bottom, not reversed.
			_chargesRecycler.SetLayoutManager(new LinearLayoutManager(Context.ApplicationContext, RecyclerView.Vertical, false));
			_chargesAdapter = new ChargesAdapter();
			_chargesRecycler.SetAdapter(_chargesAdapter);

			return view;
		}

		private void SetupSubscriptions()
		{
		}

		#region View methods

		public void ShowLoading(bool loading)
		{
			// The spinner and the list swap visibility, so only one of them shows at a time.
			_chargesLoading.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
			_chargesRecycler.Visibility = loading ? ViewStates.Gone : ViewStates.Visible;
		}

		public void ShowError(Error error)
		{
		}

		public void ShowTransactionHistory(ImmutableList<Transaction> result, (string Symbol, bool SymbolAfterAmount) currency)
		{
			// The tuple converts by position: Symbol becomes currency and SymbolAfterAmount
			// becomes showRight. It is set before UpdateItems so that the rows bound by the update
			// already use it.
			_chargesAdapter.Currency = currency;
			_chargesAdapter.UpdateItems(result);
		}
		#endregion
	}
}
