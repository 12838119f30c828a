/*
 * A view holder that finds the footer text view once when it is created and sets its text on each
 * Bind.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Presentation.Base;
using System.Reactive.Subjects;
using static QuaroLix.Droid.SelectedRentalReservation.RentalReservationDetailsView.Adapter.RentalReservationDetailsAdapter;

namespace QuaroLix.Droid.SelectedRentalReservation.RentalReservationDetailsView.Adapter
{
	public class RentalReservationDetailsFooterHolder : RecyclerView.ViewHolder
	{
		TextView _footerText;
		public RentalReservationDetailsFooterHolder(View itemView) : base(itemView)
		{
			_footerText = itemView.FindViewById<TextView>(Resource.Id.footertextview);
		}

		/// <summary>
		/// The text is overwritten each time, so a recycled holder shows only the latest footer.
		/// </summary>
		public void Bind(string text)
		{
			_footerText.Text = text;
		}
	}
}
