/*
 * A compound Android view that shows up to five precondition rows under a title, each with a
 * label, a spinner while pending and an icon once settled, and reports when all conditions are
 * met. The constructors inflate the layout into the view itself. OnFinishInflate then looks up
 * every row widget and exposes the event stream, so the row methods only work after inflation has
 * finished. Callers first call PrepareConditionsDialog to pick which of rows 4 and 5 appear, then
 * call AnimateCondition for each update. An error restyles its row in the error colour, a
 * condition swaps that row's spinner for its icon, and ConditionsMet pushes an ended event out
 * through UiEvents.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Core.Domain.App;
using Core.Domain.Errors;
using Core.Presentation.Base;
using Core.Presentation.LivePrice;
using Core.Presentation.RentalReservationDetails.UiEvents;

namespace QuaroLix.Droid.SelectedRentalReservation.RentalReservationDetailsView
{
    public class MatchConditions : ConstraintLayout
    {
        /// <summary>
        /// Inflate is given this view as its root, so the layout is attached here and the value
        /// returned is this view; every widget lookup goes through it.
        /// </summary>
        private View _view;
        private TextView _title;
        /// <summary>
        /// The rows are numbered 1 to 5, and the methods below address a row only through its
        /// numbered label, Loading spinner and Done icon fields.
        /// </summary>
        private TextView _precondition1;
        private ProgressBar _precondition1Loading;
        private ImageView _precondition1Done;
        private TextView _precondition2;
        private ProgressBar _precondition2Loading;
        private ImageView _precondition2Done;
        private TextView _precondition3;
        private ProgressBar _precondition3Loading;
        private ImageView _precondition3Done;
        private TextView _precondition4;
        private ProgressBar _precondition4Loading;
        private ImageView _precondition4Done;
        private TextView _precondition5;
        private ProgressBar _precondition5Loading;
        private ImageView _precondition5Done;
        /// <summary>
        /// Feeds UiEvents; the only place that pushes into it is the ConditionsMet case in
        /// RenderPreconditions.
        /// </summary>
        private readonly Subject<UiEvent> _emitter = new Subject<UiEvent>();

        /// <summary>
        /// Null until OnFinishInflate assigns it, so subscribers must attach after inflation.
        /// </summary>
        public IObservable<UiEvent> UiEvents;

        public MatchConditions(Context context) : base(context)
        {
            Initialize(context);
        }

        public MatchConditions(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public MatchConditions(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        /// <summary>
        /// The JNI-handle constructor skips Initialize, so _view stays null and the
        /// null-conditional lookups in OnFinishInflate leave every row field null.
        /// </summary>
        protected MatchConditions(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private void Initialize(Context context)
        {
            _view = LayoutInflater.From(context).Inflate(Resource.Layout.layout_rental_match_preconditions, this);
        }

        /// <summary>
        /// Runs once the XML children exist; calling PrepareConditionsDialog or AnimateCondition
        /// before this dereferences null row fields and throws NullReferenceException.
        /// </summary>
        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            _title = _view?.FindViewById<TextView>(Resource.Id.title_lock_not_matched_conditions_textview);

            _precondition1 = _view?.FindViewById<TextView>(Resource.Id.rental_is_paid_textview);
            _precondition1Loading = _view?.FindViewById<ProgressBar>(Resource.Id.rental_paid_loading_progressbar);
            _precondition1Done = _view?.FindViewById<ImageView>(Resource.Id.rental_done_loading_imageview);

            _precondition2 = _view?.FindViewById<TextView>(Resource.Id.rental_vehicle_is_nearby_in_park_textview);
            _precondition2Loading =
                _view?.FindViewById<ProgressBar>(Resource.Id.rental_vehicle_nearby_loading_progressbar);
            _precondition2Done = _view?.FindViewById<ImageView>(Resource.Id.rental_vehicle_nearby_done_loading_imageview);

            _precondition3 = _view?.FindViewById<TextView>(Resource.Id.rental_pick_up_textview);
            _precondition3Loading =
                _view?.FindViewById<ProgressBar>(Resource.Id.rental_pick_up_loading_progressbar);
            _precondition3Done = _view?.FindViewById<ImageView>(Resource.Id.rental_pick_up_done_loading_imageview);

            _precondition4 = _view?.FindViewById<TextView>(Resource.Id.rental_engine_off_textview);
            _precondition4Loading =
                _view?.FindViewById<ProgressBar>(Resource.Id.rental_engine_off_loading_progressbar);
            _precondition4Done = _view?.FindViewById<ImageView>(Resource.Id.rental_engine_off_done_loading_imageview);

            _precondition5 = _view?.FindViewById<TextView>(Resource.Id.rental_not_charging_textview);
            _precondition5Loading =
                _view?.FindViewById<ProgressBar>(Resource.Id.rental_not_charging_loading_progressbar);
            _precondition5Done =
                _view?.FindViewById<ImageView>(Resource.Id.rental_not_charging_done_loading_imageview);

            // Exposes the subject only as an IObservable, so subscribers cannot push events into
            // it.
            UiEvents = _emitter.AsObservable();
        }

        /// <summary>
        /// Only rows 4 and 5 are changed; rows 1 to 3 keep whatever visibility the layout gives
        /// them. A value of 4 hides both rows, and 5 shows row 4 as pending while hiding row 5. Any
        /// other value, for example 3 or 6, takes the default branch and shows both rows as
        /// pending. A row is pending when its label and spinner are visible and its Done icon is
        /// hidden.
        /// </summary>
        public void PrepareConditionsDialog(int numberOfPreconditionsToMeet)
        {
            switch (numberOfPreconditionsToMeet)
            {
                case 4:
                {
                    _precondition4.Visibility = ViewStates.Gone;
                    _precondition4Loading.Visibility = ViewStates.Gone;
                    _precondition4Done.Visibility = ViewStates.Gone;
                    _precondition5.Visibility = ViewStates.Gone;
                    _precondition5Loading.Visibility = ViewStates.Gone;
                    _precondition5Done.Visibility = ViewStates.Gone;
                    break;
                }
                case 5:
                {
                    _precondition4.Visibility = ViewStates.Visible;
                    _precondition4Loading.Visibility = ViewStates.Visible;
                    _precondition4Done.Visibility = ViewStates.Gone;
                    _precondition5.Visibility = ViewStates.Gone;
                    _precondition5Loading.Visibility = ViewStates.Gone;
                    _precondition5Done.Visibility = ViewStates.Gone;
                    break;
                }
                default:
                {
                    _precondition4.Visibility = ViewStates.Visible;
                    _precondition4Loading.Visibility = ViewStates.Visible;
                    _precondition4Done.Visibility = ViewStates.Gone;

                    _precondition5.Visibility = ViewStates.Visible;
                    _precondition5Loading.Visibility = ViewStates.Visible;
                    _precondition5Done.Visibility = ViewStates.Gone;

                    break;
                }
            }
        }

        /// <summary>
        /// Maps each error type to one row: geofence to row 1, key to row 2, engine to row 3,
        /// station to row 4 and charging to row 5. The row's label is replaced from a string
        /// resource and the row is restyled. Any other error type matches no case and changes
        /// nothing. The icon's drawable is swapped here, but its visibility is left to
        /// RenderPreconditions.
        /// </summary>
        private void RenderPreconditionsError(Error error)
        {
            switch (error)
            {
                case VehicleNotInGeofenceError _:
                {
                    _precondition1.Text = _precondition1.Context.GetString(Resource.String.vehicle_nearby);
                    PrepareErrorView(_precondition1, _precondition1Done);
                    break;
                }
                case KeyNotInPlace _:
                {
                    _precondition2.Text = _precondition1.Context.GetString(Resource.String.vehicle_pickup);
                    PrepareErrorView(_precondition2, _precondition2Done);
                    break;
                }
                case EngineNotOff _:
                {
                    _precondition3.Text = _precondition1.Context.GetString(Resource.String.engine_off);
                    PrepareErrorView(_precondition3, _precondition3Done);

                    break;
                }
                case VehicleNotInStationError _:
                {
                    _precondition4.Text = _precondition1.Context.GetString(Resource.String.vehicle_charging);
                    PrepareErrorView(_precondition4, _precondition4Done);

                    break;
                }
                case VehicleNotCharging _:
                {
                    _precondition5.Text = _precondition1.Context.GetString(Resource.String.vehicle_not_charging);
                    PrepareErrorView(_precondition5, _precondition5Done);

                    break;
                }
            }
        }

        /// <summary>
        /// Each row condition hides that row's spinner and shows its Done icon, which keeps
        /// whatever drawable it has. Condition values not listed here match no case and change
        /// nothing.
        /// </summary>
        private void RenderPreconditions(Condition condition, Error error = null!)
        {
            switch (condition)
            {
                case Condition.InsideGeofence:
                {
                    _precondition1Loading.Visibility = ViewStates.Gone;
                    _precondition1Done.Visibility = ViewStates.Visible;
                    break;
                }
                case Condition.KeyPlaced:
                {
                    _precondition2Loading.Visibility = ViewStates.Gone;
                    _precondition2Done.Visibility = ViewStates.Visible;
                    break;
                }
                case Condition.EngineOff:
                {
                    _precondition3Loading.Visibility = ViewStates.Gone;
                    _precondition3Done.Visibility = ViewStates.Visible;


                    break;
                }
                case Condition.InsideStation:
                {
                    _precondition4Loading.Visibility = ViewStates.Gone;
                    _precondition4Done.Visibility = ViewStates.Visible;
                    break;
                }
                case Condition.IsCharging:
                {
                    _precondition5Loading.Visibility = ViewStates.Gone;
                    _precondition5Done.Visibility = ViewStates.Visible;
                    break;
                }
                // Idle has no row and leaves the view unchanged.
                case Condition.Idle:
                {
                    break;
                }
                // ConditionsMet means no condition is left pending, so this emits the ended event to
                // subscribers instead of changing any row.
                case Condition.ConditionsMet:
                {
                    _emitter.OnNext(new RentalReservationEndedClicked());
                    break;
                }
            }
        }

        /// <summary>
        /// The error is rendered before the condition so that a single call can swap in the alert
        /// icon and then reveal it. For example, passing InsideGeofence with a
        /// VehicleNotInGeofenceError first colours row 1 and sets its alert icon, then hides row
        /// 1's spinner and shows that icon. When error is left at null, only the condition is
        /// applied.
        /// </summary>
        public void AnimateCondition(Condition condition, Error error = null!)
        {
            if (error != null) RenderPreconditionsError(error);

            RenderPreconditions(condition, error);
        }

        /// <summary>
        /// Colours the label with the error_text colour and replaces the icon with alert_icon,
        /// tinted with a colour parsed from the error_text resource. The context comes from row 4's
        /// label and is used for whichever row is passed in.
        /// </summary>
        private void PrepareErrorView(TextView text, ImageView image)
        {
            text.SetTextColor(new Color(_precondition4.Context.GetColor(Resource.Color.error_text)));

            image.SetImageDrawable(_precondition4.Context.GetDrawable(Resource.Drawable.alert_icon));

            image.SetColorFilter(Color.ParseColor(_precondition4.Context.GetString(Resource.Color.error_text)));
        }
    }
}
