/*
 * Shows transaction records as rows of charge_row_layout in a RecyclerView. OnCreateViewHolder
 * inflates a row and wraps it in a ChargeViewHolder, which looks up its six text fields once.
 * OnBindViewHolder then fills those fields from Items[position]. The amount's currency symbol and
 * its position come from Currency, which the owner sets before handing over items.
 */
using System.Collections.Immutable;
using Android;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using QuaroLix.Droid.Base;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace QuaroLix.Droid.Profile.History
{

	public class ChargesAdapter : ZALNODORBaseAdapter<Core.Data.DTO.Transaction>
	{

		/// <summary>
		/// The currency symbol and whether it goes after the amount. If it is left unset, the
		/// amount shows with no symbol.
		/// </summary>
		public (string currency, bool showRight) Currency { get; internal set; }

		public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
		{
			// The holder always comes from OnCreateViewHolder below, which always creates a
			// ChargeViewHolder.
			var holder = viewHolder as ChargeViewHolder;
			var item = Items[position];

			holder.Status.Text = item.Status;
			// "failed" maps to red and "success" to green. Any other status, including null or a
			// different capitalisation, maps to yellow. The chosen colour tints the status badge's
			// background in Screen mode.
			holder.Status.Background.SetColorFilter(new Color(ContextCompat.GetColor(holder.Status.Context,
																					  item.Status == "failed"
		                                              ? Resource.Color.red
		                                              : item.Status == "success" ? Resource.Color.green : Resource.Color.yellow)),
	                                                PorterDuff.Mode.Screen);
			// The text colour uses the same status-to-colour mapping as the badge.
			holder.Status.SetTextColor(new Color(ContextCompat.GetColor(holder.Status.Context,
			                                                            item.Status == "failed"
				                                              ? Resource.Color.red
				                                              : item.Status == "success" ? Resource.Color.green : Resource.Color.yellow)));
			// With currency "€" and Gross 12.5, showRight true gives "12.5€" and false gives
			// "€12.5".
			holder.Charge.Text = Currency.showRight ? $"{item.Price.Gross}{Currency.currency}" : $"{Currency.currency}{item.Price.Gross}";
			holder.Provider.Text = item.PaymentProvider;
			holder.PaymentUsed.Text = item.CardNumber;
			holder.DateCharged.Text = item.Created;
			holder.Description.Text = item.Description;
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			// attachToRoot is false because the RecyclerView attaches the row itself.
			var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.charge_row_layout, parent, false);

			return new ChargeViewHolder(itemView);
		}


	}

	class ChargeViewHolder : RecyclerView.ViewHolder
	{

		public TextView Charge { get; }
		public TextView Status { get; }
		public TextView Provider { get; }
		public TextView DateCharged { get; }
		public TextView PaymentUsed { get; }
		public TextView Description { get; }

		/// <summary>
		/// The views are looked up once per holder, so rebinding a recycled row needs no lookups.
		/// </summary>
		public ChargeViewHolder(View itemView) : base(itemView)
		{
			Charge = itemView.FindViewById<TextView>(Resource.Id.single_transaction_charge);
			Status = itemView.FindViewById<TextView>(Resource.Id.single_transaction_status);
			Provider = itemView.FindViewById<TextView>(Resource.Id.single_transaction_provider);
			DateCharged = itemView.FindViewById<TextView>(Resource.Id.single_transaction_date_charged);
			PaymentUsed = itemView.FindViewById<TextView>(Resource.Id.single_transaction_card_used);
			Description = itemView.FindViewById<TextView>(Resource.Id.single_transaction_description);
		}
	}



}
