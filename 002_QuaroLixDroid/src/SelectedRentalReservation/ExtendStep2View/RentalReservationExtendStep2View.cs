/*
 * Shows the second step of extending a rental reservation: two quick end-time choices, a custom
 * date and time picked through dialogs, a price breakdown list, and a pay button. Child views are
 * looked up in OnFinishInflate, which also builds UiEvents; all clicks, plus picker results pushed
 * through a private subject, become one stream of UI events. The caller must call BindInitData
 * first, because it stores the current end time and the upper limit. BindData, BindCostData and
 * ResetData read those values later when they rebuild the quick options and validate picked times.
 */
using Android.Content;
using AndroidX.RecyclerView.Widget;
using Android.Util;
using Android.Views;
using AndroidX.ConstraintLayout.Widget;
using QuaroLix.Droid.MapRental.Components;
using Core.Presentation.RentalReservationDetails.UiEvents;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using QuaroLix.Droid.Interactors;
using Core.Presentation.Base;
using System.Reactive.Subjects;
using System.Reactive;
using System.Reactive.Linq;
using Core.Data.DTO;
using QuaroLix.Droid.SelectedRentalReservation.ExtendStep2View.Adapter;
using Android.Widget;
using AndroidX.AppCompat.App;
using DatePickerDialog = Android.App.DatePickerDialog;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace QuaroLix.Droid.SelectedRentalReservation.ExtendStep2View
{
    public class RentalReservationExtendStep2View : ConstraintLayout, IDatePicker, ITimePicker
    {
        /// <summary>
        /// Set by Initialize; because the layout is inflated with this view as its root, lookups
        /// through it search this layout's own children.
        /// </summary>
        private View _view;
        private ImageButton _closeButton;
        private TextView _smallExtendText;
        private TextView _maxExtendText;
        private TextView _customDateText;
        private ProgressBar _loadingPay;
        private ProgressBar _loadingPrices;
        private RecyclerView _priceDetailsView;
        private Button _payButton;
        private TextView _footerText;
        private RentalReservationExtendStep2Adapter _priceDetailsAdapter;
        private AlertDialog _wrongTimeDialog;

        private DateTime _smallExtendDateTime;
        /// <summary>
        /// Upper limit for the new end time, stored by BindInitData; FixOptions and the time
        /// validation in FetchTimeFromDialog read it.
        /// </summary>
        private DateTime _maxExtendDateTime;
        /// <summary>
        /// Current end time of the reservation, stored by BindInitData; it is the lower limit for
        /// picking and the value ResetData goes back to.
        /// </summary>
        private DateTime _stopDateTime;
        /// <summary>
        /// Quick end-time choices rebuilt by FixOptions: display text, target time, and the
        /// selection flag copied from _tempSelectedOptions.
        /// </summary>
        private List<(string, DateTime, bool)> _options = new List<(string, DateTime, bool)>();
        /// <summary>
        /// Which quick choice was clicked last, by slot index; while any flag is true, BindData
        /// leaves the custom date text alone.
        /// </summary>
        private List<bool> _tempSelectedOptions = new List<bool>() { false, false };
        private DateTime _newStopDateTime = DateTime.Now;
        /// <summary>
        /// The end time the pay click sends; updated by binds and by the date and time dialogs.
        /// </summary>
        private DateTime _dateOfPicker;
        /// <summary>
        /// Upper limit handed to the date dialog, kept in universal time.
        /// </summary>
        private DateTime _maxDateOfPicker;
        public IObservable<UiEvent> UiEvents;
        /// <summary>
        /// Carries picker results into UiEvents, since they come from dialog callbacks rather than
        /// click events.
        /// </summary>
        private readonly Subject<UiEvent> _emitter = new Subject<UiEvent>();

        public RentalReservationExtendStep2View(Context context) : base(context)
        {
            Initialize(context);
        }

        public RentalReservationExtendStep2View(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public RentalReservationExtendStep2View(Context context, IAttributeSet attrs, int defStyle) : base(
            context, attrs, defStyle)
        {
            Initialize(context);
        }

        /// <summary>
        /// Runtime-handle constructor: it does not call Initialize, so no layout is inflated on
        /// this path.
        /// </summary>
        protected RentalReservationExtendStep2View(IntPtr javaReference,
            Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private void Initialize(Context context)
        {
            _view = LayoutInflater.From(context).Inflate(Resource.Layout.reservation_extend_step2, this);
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            _closeButton = _view.FindViewById<ImageButton>(Resource.Id.imageButtonCloseExtend);
            _smallExtendText = _view.FindViewById<TextView>(Resource.Id.extendDateSmallChoiceText);
            _maxExtendText = _view.FindViewById<TextView>(Resource.Id.extendDateMaxChoiceText);
            _customDateText = _view.FindViewById<TextView>(Resource.Id.extendDatePickText);
            _loadingPay = _view.FindViewById<ProgressBar>(Resource.Id.reservationExtendLoadingCircle);
            _loadingPrices = _view.FindViewById<ProgressBar>(Resource.Id.reservationExtendPriceLoader);
            _priceDetailsView = _view.FindViewById<RecyclerView>(Resource.Id.reservationExtendPriceDetails);
            _payButton = _view.FindViewById<Button>(Resource.Id.reservationExtendPayButton);
            _footerText = _view.FindViewById<TextView>(Resource.Id.reservationExtendFooter);

            _priceDetailsAdapter = new RentalReservationExtendStep2Adapter(_priceDetailsView.Context);
            _priceDetailsView.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));
            _priceDetailsView.SetAdapter(_priceDetailsAdapter);

            // UiEvents stays null until inflation finishes, so subscribers must attach after
            // OnFinishInflate. Click handlers are attached only when the merged stream is
            // subscribed, and each Select runs once per click, so the pay event takes the value
            // _dateOfPicker holds at that moment.
            UiEvents =
            Observable.Merge(
             Observable.FromEventPattern(
                 handler => _closeButton.Click += handler,
                 handler => _closeButton.Click -= handler)
             .Select(_ => new RentalReservationExtendCloseClicked()),
             Observable.FromEventPattern(
                 handler => _payButton.Click += handler,
                 handler => _payButton.Click -= handler)
             .Select(_ => new RentalReservationExtendAsked(_dateOfPicker)),
             Observable.FromEventPattern(
                 handler => _smallExtendText.Click += handler,
                 handler => _smallExtendText.Click -= handler)
             .Select(_ =>
             {
                 // A new list clears any earlier pick, so at most one slot is flagged.
                 _tempSelectedOptions = new List<bool>() { false, false };
                 _tempSelectedOptions[0] = true;
                 return new NewReturnDateSelected(_options[0].Item2.ToUniversalTime());
             }),
             Observable.FromEventPattern(
                 handler => _maxExtendText.Click += handler,
                 handler => _maxExtendText.Click -= handler)
             .Select(_ =>
             {
                 _tempSelectedOptions = new List<bool>() { false, false };
                 _tempSelectedOptions[1] = true;
                 return new NewReturnDateSelected(_options[1].Item2.ToUniversalTime());
             }),
             Observable.FromEventPattern(
                 handler => _customDateText.Click += handler,
                 handler => _customDateText.Click -= handler)
             .Select(_ => new NewReturnDateClicked()),
             _emitter.AsObservable());
        }

        /// <summary>
        /// Pushes the presenter's price data into the adapter, then rebuilds the quick options
        /// against the limit stored by BindInitData. The custom date text shows newStopDateTime
        /// only when no quick choice is flagged.
        /// </summary>
        public void BindData(VehicleGroup vehicleGroup, DateTime stopDateTime, DateTime newStopDateTime, Price vehicleGroupPrice, Duration duration, (string, bool) currency)
        {
            _priceDetailsAdapter.BindVehicleGroup(vehicleGroup);
            _priceDetailsAdapter.BindData(vehicleGroupPrice, duration, currency);
            // The picker date follows the presenter's new end time on each bind, so pay asks for
            // the end time that was chosen.
            _dateOfPicker = newStopDateTime.ToUniversalTime();
            _priceDetailsAdapter.NotifyDataSetChanged();
            FixOptions(stopDateTime, _maxExtendDateTime);
            if (!_tempSelectedOptions.Any(x => x))
            {
                _newStopDateTime = newStopDateTime;
                _customDateText.Text = _newStopDateTime.ToString(@"yyyy-MM-dd HH\:mm");
            }
        }

        /// <summary>
        /// Initial setup: stores the limits, builds the options and resets the custom date and the
        /// picker date to the current end time. For example, days = 1 gives a footer of the form
        /// "1. &lt;adding text&gt; 1 &lt;day text&gt;"; any other count uses the plural string.
        /// </summary>
        public void BindInitData(int days, DateTime maxDateTime, DateTime stopDateTime)
        {
            _maxExtendDateTime = maxDateTime;
            _stopDateTime = stopDateTime;
            FixOptions(stopDateTime, maxDateTime);
            _newStopDateTime = stopDateTime;
            _customDateText.Text = _newStopDateTime.ToString(@"yyyy-MM-dd HH\:mm");
            _dateOfPicker = _newStopDateTime;
            _footerText.Text = $"1. {_footerText.Context.GetString(Resource.String.addingDaysText)} {days} {(days == 1 ? _footerText.Context.GetString(Resource.String.dayText) : _footerText.Context.GetString(Resource.String.daysText))}";
            _maxDateOfPicker = maxDateTime.ToUniversalTime();
            _priceDetailsAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Clears the quick-choice selection and puts the options and the custom text back to the
        /// end time stored by BindInitData.
        /// </summary>
        public void ResetData()
        {
            _tempSelectedOptions = new List<bool>() { false, false };
            FixOptions(_stopDateTime, _maxExtendDateTime);
            _newStopDateTime = _stopDateTime;
            _customDateText.Text = _newStopDateTime.ToString(@"yyyy-MM-dd HH\:mm");
        }

        public void BindCostData(ReservationCost reservationCost)
        {
            _priceDetailsAdapter.BindCost(reservationCost);
            _priceDetailsAdapter.NotifyDataSetChanged();
        }

        public void ShowDateView()
        {
            // Android date pickers count months from zero, so the month of _dateOfPicker is
            // lowered by one.
            DatePickerDialog datePickerDialog = new DatePickerDialog(_footerText.Context, new DatePickerListener(this), _dateOfPicker.Year, _dateOfPicker.Month - 1, _dateOfPicker.Day);
            // The dialog only allows whole days between the current end time and the upper limit,
            // converted to epoch milliseconds.
            datePickerDialog.DatePicker.MaxDate = new DateTimeOffset(_maxDateOfPicker).ToUnixTimeMilliseconds();
            datePickerDialog.DatePicker.MinDate = new DateTimeOffset(_stopDateTime).ToUnixTimeMilliseconds();
            datePickerDialog.Show();
        }

        public void FetchDateFromDialog(int year, int month, int dayOfMonth)
        {
            // The time dialog opens with the hour and minute of the previous picker value, because
            // these are read before the next line replaces _dateOfPicker with the chosen day at
            // midnight.
            TimePickerDialog timePickerDialog = new TimePickerDialog(_footerText.Context, new TimePickerListener(this), _dateOfPicker.Hour, _dateOfPicker.Minute, true);
            timePickerDialog.Show();
            _dateOfPicker = new DateTime(year, month, dayOfMonth);
        }

        public void FetchTimeFromDialog(int hour, int minute)
        {
            // Combines the stored day with the picked time. For example, with an end time of 10:00
            // on that day, picking 09:30 fails the lower-limit check and only the dialog is shown.
            DateTime currentFetchDate = new DateTime(_dateOfPicker.Year, _dateOfPicker.Month, _dateOfPicker.Day, hour, minute, 0);
            // The date picker limits whole days only, so a time earlier on the end day, or later
            // than the limit on the last day, is rejected here and the picker date is left
            // unchanged.
            if (currentFetchDate < _stopDateTime || currentFetchDate > _maxExtendDateTime)
            {
                ShowEndTripConfirmation();
                return;
            }
            _dateOfPicker = new DateTime(_dateOfPicker.Year, _dateOfPicker.Month, _dateOfPicker.Day, hour, minute, 0);
            // Valid picks reach the presenter as a universal-time selection through the subject.
            _emitter.OnNext(new NewReturnDateSelected(_dateOfPicker.ToUniversalTime()));
        }

        public void CloseDateTimePicker()
        {
        }

        public void ShowLoading()
        {
            // Invisible rather than Gone keeps the button's space, so the spinner takes its place
            // without moving the layout.
            _payButton.Visibility = ViewStates.Invisible;
            _loadingPay.Visibility = ViewStates.Visible;
        }

        public void HideLoading()
        {
            _payButton.Visibility = ViewStates.Visible;
            _loadingPay.Visibility = ViewStates.Gone;
        }

        public void ShowCostLoading()
        {
            _loadingPrices.Visibility = ViewStates.Visible;
            // The list is made invisible, not removed, so its area stays reserved while prices
            // load.
            _priceDetailsView.Visibility = ViewStates.Invisible;
        }

        public void HideCostLoading()
        {
            _loadingPrices.Visibility = ViewStates.Gone;
            _priceDetailsView.Visibility = ViewStates.Visible;
        }

        public void DisablePay()
        {
            // Half alpha makes the disabled state visible; Enabled = false stops clicks.
            _payButton.Alpha = 0.5f;
            _payButton.Enabled = false;
        }

        public void EnablePay()
        {
            _payButton.Alpha = 1.0f;
            _payButton.Enabled = true;
        }

        /// <summary>
        /// Builds the quick choices from the two limits. Example: end 10:00 and limit 20:00 give a
        /// gap of 10 hours, more than 6, so the options are 16:00 and 20:00 in two visible slots. A
        /// limit of 14:00 gives 4 hours, so only the limit is offered, placed in the first slot,
        /// and the second text is hidden.
        /// </summary>
        private void FixOptions(DateTime stopDateTime, DateTime maxDateTime)
        {
            _options = new List<(string, DateTime, bool)>();
            if ((maxDateTime - stopDateTime) > TimeSpan.FromHours(6))
            {
                //shorter time options can be displayed
                _options.Add((_footerText.Context.GetString(Resource.String.extend6hText), stopDateTime.AddHours(6), _tempSelectedOptions[0]));
                _options.Add((_footerText.Context.GetString(Resource.String.extendMaxText), maxDateTime, _tempSelectedOptions[1]));
                _smallExtendText.Visibility = ViewStates.Visible;
                _maxExtendText.Visibility = ViewStates.Visible;
                _smallExtendText.Text = _options[0].Item1;
                _maxExtendText.Text = _options[1].Item1;
                return;
            }
            // With one option, the first slot and the first selection flag refer to the upper
            // limit.
            _options.Add((_footerText.Context.GetString(Resource.String.extendMaxText), maxDateTime, _tempSelectedOptions[0]));
            _smallExtendText.Visibility = ViewStates.Visible;
            _maxExtendText.Visibility = ViewStates.Gone;
            _smallExtendText.Text = _options[0].Item1;
        }

        public void ShowEndTripConfirmation()
        {
            // The dialog is built once and then reused; it is shown again only when it is not
            // already on screen, so repeated bad picks do not stack dialogs.
            if (_wrongTimeDialog == null)
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(_footerText.Context);
                builder.SetTitle(_footerText.Context.GetString(Resource.String.endTripTitle));
                builder.SetMessage(_footerText.Context.GetString(Resource.String.endTripText));
                // The handler is empty because the neutral button only needs to dismiss the
                // dialog, which AlertDialog buttons do by default.
                builder.SetNeutralButton(Resource.String.okText, (c, ev) =>
                {
                });
                _wrongTimeDialog = builder.Show();
            }
            else if (_wrongTimeDialog.IsShowing == false)
            {
                _wrongTimeDialog.Show();
            }
        }
    }
}
