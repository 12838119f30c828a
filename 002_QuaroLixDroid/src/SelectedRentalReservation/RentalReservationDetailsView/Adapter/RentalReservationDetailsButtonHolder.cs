/*
 * A view holder for the action button in the reservation details list. A click pushes the UiEvent
 * from the latest Bind into the shared subject, so the single subscription made in the constructor
 * serves every rebind. Bind picks colours by whether the title is the cancel string. It dims
 * confirm and unlock buttons when they are disabled, and shows a progress bar in place of the
 * button while loading.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Domain.App;
using Core.Presentation.Base;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using static QuaroLix.Droid.SelectedRentalReservation.RentalReservationDetailsView.Adapter.RentalReservationDetailsAdapter;

namespace QuaroLix.Droid.SelectedRentalReservation.RentalReservationDetailsView.Adapter
{
	public class RentalReservationDetailsButtonHolder : RecyclerView.ViewHolder
	{
		readonly Button _button;
		readonly ProgressBar _loading;
		/// <summary>
		/// Starts as IdleEvent so a click before the first Bind emits an idle event, not null.
		/// </summary>
		UiEvent _currentEvent = new IdleEvent();
		public RentalReservationDetailsButtonHolder(View itemView, Subject<UiEvent> emitter) : base(itemView)
		{
			_button = itemView.FindViewById<Button>(Resource.Id.rentalReservationDetailsBtn);
			_loading = itemView.FindViewById<ProgressBar>(Resource.Id.rentalReservationDetailsBtnLoading);
			Observable.FromEventPattern(
					handler => _button.Click += handler,
					handler => _button.Click -= handler)
				.Subscribe(_ =>
				{
					// _currentEvent is read at click time, so a recycled holder emits the event of
					// its latest Bind.
					emitter.OnNext(_currentEvent);
				});
		}

        public void Bind(string title, UiEvent uiEvent, bool disableButton, bool loading)
        {
            _currentEvent = uiEvent;
            // Enabled is reset on every bind; disabling works through Alpha and Clickable instead.
            _button.Enabled = true;
            // The title is matched against the localised string, so a null title throws here.
            if (title.Equals(_button.Context.GetString(Resource.String.CancelReservation)))
            {
                _button.SetBackgroundColor(new Color(_button.Context.GetColor(Resource.Color.rentalreservation_details_cancel_btn_bg)));
                _button.SetTextColor(new Color(_button.Context.GetColor(Resource.Color.rentalreservation_details_cancelbtntext)));
            }
            else
            {
                _button.SetBackgroundColor(new Color(_button.Context.GetColor(Resource.Color.main_color)));
                _button.SetTextColor(new Color(_button.Context.GetColor(Resource.Color.card_color)));
            }
            _button.Text = title;
            if (_button.Text == _button.Context.GetString(Resource.String.confirm_text) || _button.Text == _button.Context.GetString(Resource.String.unlock_button_rental))
            {
                // Alpha also serves as the disabled flag: 1 means active, 0.5 means dimmed and not
                // clickable. Only confirm and unlock titles change it, and other titles keep the
                // previous values.
                if (_button.Alpha == 1 & disableButton)
                {
                    // Example: a confirm button bound with disableButton true drops from 1 to 0.5.
                    // A later bind with false restores 1 and clickability, while binding true
                    // again leaves it at 0.5.
                    _button.Alpha = 0.5f;
                    _button.Clickable = false;
                }
                else if (_button.Alpha < 1 && !disableButton)
                {
                    _button.Alpha = 1;
                    _button.Clickable = true;
                }
            }
            // Invisible keeps the button's space, so the row keeps its size while the spinner
            // shows.
            _button.Visibility = loading ? ViewStates.Invisible : ViewStates.Visible;
            _loading.Visibility = loading ? ViewStates.Visible : ViewStates.Invisible;
        }
    }
}
