/*
 * Runs a two-step Android screen where the user ticks damaged car parts and attaches up to six
 * photos. InitView binds the widgets and tints the photo slots. OnViewCreated resolves a
 * DamagesPresenter from the Autofac container and attaches it, and OnStart wires every click and
 * checkbox event to that presenter through Rx subscriptions added to Disposables. The public
 * IDamagesView methods let the presenter switch steps, show thumbnails, loading, errors and
 * navigation. Which step is visible, together with _fromLivePrice and _showDamagedParts, decides
 * what the Back and Next buttons do.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Transitions;
using Autofac;
using Core.Data.Di;
using Core.Data.DTO;
using Core.Domain.Errors;
using Core.Extensions;
using Core.Presentation.Damages;
using Core.Presentation.LockUnlock.States;
using FFImageLoading;
using FFImageLoading.Transformations;
using Android.Graphics;
using QuaroLix.Droid.Base;

namespace QuaroLix.Droid.Damages
{
	public class DamagesFragment : ZALNODORFragment, IDamagesView
	{
		/// <summary>
		/// Bundle key written by NewInstance and read back in InitView, so both sides must use this
		/// constant.
		/// </summary>
		const string FromLivePrice = "fromLivePrice";

		TextView _title;
		ImageButton _back, _call, _info;
		ConstraintLayout _parent, _step1, _step2;
		CheckBox _cbFront, _cbFrontBumper, _cbStartUpper, _cbStartLower;
		CheckBox _cbEnd, _cbEndBumper, _cbEndUpper, _cbEndLower;
		ImageView _photo1, _photo2, _photo3, _photo4, _photo5, _photo6;
		Button _next;
		ProgressBar _loading;
		/// <summary>
		/// Set in OnViewCreated and cleared in OnDestroyView, which is why most callbacks reach it
		/// through the null-conditional operator.
		/// </summary>
		DamagesPresenter? _presenter;
		/// <summary>
		/// Held so that a photo tap while a dialog is already showing does not stack a second
		/// dialog.
		/// </summary>
		AlertDialog? _photoDialog;
		bool _fromLivePrice;
		/// <summary>
		/// Set by the presenter through ShowDamagedParts. When false, step 1 is skipped, and Back
		/// on step 2 closes the screen instead of returning to step 1.
		/// </summary>
		bool _showDamagedParts;

		protected override int LayoutResource => Resource.Layout.DamageFragment;

		internal override View InitView(View view)
		{
			// A clickable root consumes touches on empty areas instead of passing them to views
			// behind this fragment.
			view.Clickable = true;
			_title = view.FindViewById<TextView>(Resource.Id.title);
			_back = view.FindViewById<ImageButton>(Resource.Id.button_back);
			_call = view.FindViewById<ImageButton>(Resource.Id.button_call);
			_info = view.FindViewById<ImageButton>(Resource.Id.button_info);
			_parent = view.FindViewById<ConstraintLayout>(Resource.Id.damages_parent);
			_step1 = view.FindViewById<ConstraintLayout>(Resource.Id.step_1);
			_step2 = view.FindViewById<ConstraintLayout>(Resource.Id.step_2);
			_cbFront = view.FindViewById<CheckBox>(Resource.Id.cb_front);
			_cbFrontBumper = view.FindViewById<CheckBox>(Resource.Id.cb_front_bumper);
			_cbStartUpper = view.FindViewById<CheckBox>(Resource.Id.cb_start_upper);
			_cbStartLower = view.FindViewById<CheckBox>(Resource.Id.cb_start_lower);
			_cbEnd = view.FindViewById<CheckBox>(Resource.Id.cb_end);
			_cbEndUpper = view.FindViewById<CheckBox>(Resource.Id.cb_end_upper);
			_cbEndLower = view.FindViewById<CheckBox>(Resource.Id.cb_end_lower);
			_cbEndBumper = view.FindViewById<CheckBox>(Resource.Id.cb_end_bumper);
			_photo1 = view.FindViewById<ImageView>(Resource.Id.img_photo1);
			_photo2 = view.FindViewById<ImageView>(Resource.Id.img_photo2);
			_photo3 = view.FindViewById<ImageView>(Resource.Id.img_photo3);
			_photo4 = view.FindViewById<ImageView>(Resource.Id.img_photo4);
			_photo5 = view.FindViewById<ImageView>(Resource.Id.img_photo5);
			_photo6 = view.FindViewById<ImageView>(Resource.Id.img_photo6);
			_next = view.FindViewById<Button>(Resource.Id.next);
			_loading = view.FindViewById<ProgressBar>(Resource.Id.loading);

			// Every empty slot is tinted with the primary color, read as a string resource and
			// parsed. ShowImgThumbnail clears the tint once a photo has loaded into the slot.
			_photo1.SetColorFilter(Android.Graphics.Color.ParseColor(GetString(Resource.Color.colorPrimaryZALNODOR)), PorterDuff.Mode.SrcAtop);
			_photo2.SetColorFilter(Android.Graphics.Color.ParseColor(GetString(Resource.Color.colorPrimaryZALNODOR)), PorterDuff.Mode.SrcAtop);
			_photo3.SetColorFilter(Android.Graphics.Color.ParseColor(GetString(Resource.Color.colorPrimaryZALNODOR)), PorterDuff.Mode.SrcAtop);
			_photo4.SetColorFilter(Android.Graphics.Color.ParseColor(GetString(Resource.Color.colorPrimaryZALNODOR)), PorterDuff.Mode.SrcAtop);
			_photo5.SetColorFilter(Android.Graphics.Color.ParseColor(GetString(Resource.Color.colorPrimaryZALNODOR)), PorterDuff.Mode.SrcAtop);
			_photo6.SetColorFilter(Android.Graphics.Color.ParseColor(GetString(Resource.Color.colorPrimaryZALNODOR)), PorterDuff.Mode.SrcAtop);

			// Arguments is null when the fragment is built without NewInstance, and the flag then
			// stays false.
			if (Arguments != null)
			{
				_fromLivePrice = Arguments.GetBoolean(FromLivePrice);
			}

			// Back stays hidden on step 1 for this entry point, and ConsumeBackPressed also
			// ignores the system back there.
			if (_fromLivePrice)
			{
				_back.Visibility = ViewStates.Invisible;
			}

			return view;
		}

		public override void OnViewCreated(View view, Bundle? savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			// StartSubscriptions binds the checkbox stream to this instance, so this must run
			// before OnStart.
			_presenter = Ioc.Container.Resolve<DamagesPresenter>();
			_presenter.AttachView(this);
		}

		public override void OnStart()
		{
			base.OnStart();

			StartSubscriptions();
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();

			// The null check makes a repeated call a no-op.
			if (_presenter != null)
			{
				_presenter.DetachView();
				_presenter = null;
			}
		}

		void StartSubscriptions()
		{
			// Merges system back and the on-screen back button into one Unit stream. The IsHidden
			// filter keeps a hidden fragment from reacting to either.
			Observable.Merge(BackPressedDispatcher.OnBackPressedIntent(),
							Observable.FromEventPattern(handler => _back.Click += handler, handler => _back.Click -= handler).Select(_ => Unit.Default))
						.Where(_ => !IsHidden)
						.Subscribe(ConsumeBackPressed)
						.DisposeWith(Disposables);

			Observable.FromEventPattern(handler => _call.Click += handler, handler => _call.Click -= handler)
						.Subscribe(_ => _presenter?.GetTelephoneNumber())
						.DisposeWith(Disposables);

			Observable.FromEventPattern(handler => _info.Click += handler, handler => _info.Click -= handler)
						.Subscribe(_ => _presenter?.InfoClicked())
						.DisposeWith(Disposables);

			Observable.FromEventPattern(handler => _next.Click += handler, handler => _next.Click -= handler)
						.Subscribe(_ =>
						{
							// Next has two roles: on step 1 it asks the presenter to advance,
							// passing true; on step 2 it saves.
							if (_step1.Visibility == ViewStates.Visible)
							{
								_presenter?.NextButtonClicked(true);
							}
							else
							{
								_presenter?.SaveButtonClicked();
							}
						})
						.DisposeWith(Disposables);

			// Each checkbox maps to one marker, and only which marker changed is sent, not its new
			// checked value. Note that _cbEnd maps to DamageMarkers.Back.
			Observable.Merge(Observable.FromEventPattern<CheckBox.CheckedChangeEventArgs>(handler => _cbFront.CheckedChange += handler, handler => _cbFront.CheckedChange -= handler).Select(_ => DamageMarkers.Front),
							Observable.FromEventPattern<CheckBox.CheckedChangeEventArgs>(handler => _cbFrontBumper.CheckedChange += handler, handler => _cbFrontBumper.CheckedChange -= handler).Select(_ => DamageMarkers.FrontBumper),
							Observable.FromEventPattern<CheckBox.CheckedChangeEventArgs>(handler => _cbStartUpper.CheckedChange += handler, handler => _cbStartUpper.CheckedChange -= handler).Select(_ => DamageMarkers.StartUpper),
							Observable.FromEventPattern<CheckBox.CheckedChangeEventArgs>(handler => _cbStartLower.CheckedChange += handler, handler => _cbStartLower.CheckedChange -= handler).Select(_ => DamageMarkers.StartLower),
							Observable.FromEventPattern<CheckBox.CheckedChangeEventArgs>(handler => _cbEnd.CheckedChange += handler, handler => _cbEnd.CheckedChange -= handler).Select(_ => DamageMarkers.Back),
							Observable.FromEventPattern<CheckBox.CheckedChangeEventArgs>(handler => _cbEndBumper.CheckedChange += handler, handler => _cbEndBumper.CheckedChange -= handler).Select(_ => DamageMarkers.BackBumper),
							Observable.FromEventPattern<CheckBox.CheckedChangeEventArgs>(handler => _cbEndUpper.CheckedChange += handler, handler => _cbEndUpper.CheckedChange -= handler).Select(_ => DamageMarkers.EndUpper),
							Observable.FromEventPattern<CheckBox.CheckedChangeEventArgs>(handler => _cbEndLower.CheckedChange += handler, handler => _cbEndLower.CheckedChange -= handler).Select(_ => DamageMarkers.EndLower))
							.Subscribe(_presenter.DamageMarkerCheckedChanged)
						.DisposeWith(Disposables);

			// Slot numbers 1 to 6 must match the cases in ShowImgThumbnail and the ids passed to
			// the presenter's photo methods.
			Observable.Merge(Observable.FromEventPattern(handler => _photo1.Click += handler, handler => _photo1.Click -= handler).Select(_ => 1),
							Observable.FromEventPattern(handler => _photo2.Click += handler, handler => _photo2.Click -= handler).Select(_ => 2),
							Observable.FromEventPattern(handler => _photo3.Click += handler, handler => _photo3.Click -= handler).Select(_ => 3),
							Observable.FromEventPattern(handler => _photo4.Click += handler, handler => _photo4.Click -= handler).Select(_ => 4),
							Observable.FromEventPattern(handler => _photo5.Click += handler, handler => _photo5.Click -= handler).Select(_ => 5),
							Observable.FromEventPattern(handler => _photo6.Click += handler, handler => _photo6.Click -= handler).Select(_ => 6))
						.Subscribe(ShowPickOrTakePhotoDialog)
						.DisposeWith(Disposables);
		}

		/// <summary>
		/// Example: opened from live price and still on step 1, back does nothing. On step 2 with
		/// damaged parts shown, it goes back to step 1. In any other case it asks the presenter to
		/// close.
		/// </summary>
		void ConsumeBackPressed(Unit unit)
		{
			if (_fromLivePrice && _step2.Visibility == ViewStates.Gone)
			{
				return;
			}

			if (_step2.Visibility == ViewStates.Visible && _showDamagedParts)
			{
				ShowStep1();
			}
			else
			{
				_presenter?.CloseDamages();
			}
		}

		/// <summary>
		/// Passes the flag through the arguments bundle rather than a field so InitView can read it
		/// whenever the view is built.
		/// </summary>
		internal static DamagesFragment NewInstance(bool fromLivePrice)
		{
			var fragment = new DamagesFragment();

			var bundle = new Bundle();
			bundle.PutBoolean(FromLivePrice, fromLivePrice);
			fragment.Arguments = bundle;

			return fragment;
		}

		public void ShowStep1()
		{
			// Animates the following visibility changes inside _parent.
			TransitionManager.BeginDelayedTransition(_parent);
			_step2.Visibility = ViewStates.Gone;
			_step1.Visibility = ViewStates.Visible;
			// Restores the back button to the state InitView chose for this entry point.
			_back.Visibility = _fromLivePrice ? ViewStates.Invisible : ViewStates.Visible;
			_next.Text = GetString(Resource.String.next);
		}

		/// <summary>
		/// Callers can pass false to switch steps without animation.
		/// </summary>
		public void ShowStep2(bool withTransition = true)
		{
			if (withTransition)
			{
				TransitionManager.BeginDelayedTransition(_parent);
			}

			_step1.Visibility = ViewStates.Gone;
			_step2.Visibility = ViewStates.Visible;

			// Without the damaged-parts step there is nothing to go back to, so the back button
			// keeps its current visibility.
			if (_showDamagedParts)
			{
				_back.Visibility = ViewStates.Visible;
			}

			_next.Text = GetString(Resource.String.SAVE);
		}

		public void ShowInfo(string infoUrl)
		{
			// A null or empty URL is silently ignored.
			if (string.IsNullOrEmpty(infoUrl))
			{
				return;
			}

			var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(infoUrl));
			MainActivity?.StartActivity(intent);
		}

		public void ShowPhoneForCall(string phone)
		{
			// ActionDial opens the dialer with the number filled in; it does not place the call.
			var callIntent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse($"tel:{phone}"));
			MainActivity.StartActivity(callIntent);
		}

		void ShowPickOrTakePhotoDialog(int id)
		{
			// The slot id is captured in the item handler, so a dialog is built for each request.
			// A tap while a dialog is showing is ignored. If the dialog was closed without a
			// choice, the stale reference is dropped and a fresh one is built for the new slot.
			if (_photoDialog == null)
			{
				string[] options =
				{
					Context.GetString(Resource.String.TAKE_PHOTO),
					Context.GetString(Resource.String.SELECT_FROM_GALLERY)
				};

				var builder = new AlertDialog.Builder(Context);

				builder.SetTitle(Context.GetString(Resource.String.ADD_PHOTO));
				builder.SetItems(options, (sender, args) => ImageOptionSelected(args.Which, id));

				_photoDialog = builder.Show();
			}
			else
			{
				if (!_photoDialog.IsShowing)
				{
					_photoDialog = null;
					ShowPickOrTakePhotoDialog(id);
				}
			}
		}

		void ImageOptionSelected(int option, int id)
		{
			// Indexes 0 and 1 match the entries of the options array. Reordering the array changes
			// which choice opens the camera and which the gallery.
			if (option == 0)
			{
				_presenter?.TakePhotoClicked(id);
			}
			else if (option == 1)
			{
				_presenter?.PickPhotoClicked(id);
			}

			// Clearing the field lets the next photo tap build a new dialog for its own slot.
			_photoDialog.Dismiss();
			_photoDialog = null;
		}

		public void ShowImgThumbnail(string img, int id)
		{
			// Decodes the base64 image, downsampled to the width of the first slot for every slot,
			// and applies rounded corners.
			var task = ImageService.Instance.LoadBase64String(img).DownSample(_photo1.Width).Transform(new RoundedTransformation());

			// An id outside 1 to 6 loads nothing.
			switch (id)
			{
				case 1:
					task.Success(() =>
					{
						// The success callback is wrapped in RunOnUiThread because the view must
						// be changed on the UI thread.
						Activity.RunOnUiThread(() =>
						{
							_photo1.ClearColorFilter();
						});
					}).Into(_photo1);

					break;
				case 2:
					task.Success(() =>
					{
						Activity.RunOnUiThread(() =>
						{
							_photo2.ClearColorFilter();
						});
					}).Into(_photo2);

					break;
				case 3:
					task.Success(() =>
					{
						Activity.RunOnUiThread(() =>
						{
							_photo3.ClearColorFilter();
						});
					}).Into(_photo3);

					break;
				case 4:
					task.Success(() =>
					{
						Activity.RunOnUiThread(() =>
						{
							_photo4.ClearColorFilter();
						});
					}).Into(_photo4);

					break;
				case 5:
					task.Success(() =>
					{
						Activity.RunOnUiThread(() =>
						{
							_photo5.ClearColorFilter();
						});
					}).Into(_photo5);

					break;
				case 6:
					task.Success(() =>
					{
						Activity.RunOnUiThread(() =>
						{
							_photo6.ClearColorFilter();
						});
					}).Into(_photo6);

					break;
			}
		}

		public void ShowDamagesSentLoading(bool loading)
		{
			// Invisible keeps Next's layout space while the spinner shows. Gone removes the
			// spinner completely once loading ends.
			_next.Visibility = loading ? ViewStates.Invisible : ViewStates.Visible;
			_loading.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
		}

		public void ShowError(Error error)
		{
			MainActivity.ShowErrorDialog(error);
		}

		/// <summary>
		/// Sends the same navigation event as NavigateBackToLock.
		/// </summary>
		public void ShowLockScreen()
		{
			MainActivity?.HandleNavigationEvent(new ShowLock(false));
		}

		public void ShowTripState(bool beforeTrip)
		{
			// The presenter chooses between the before-trip and after-trip titles.
			_title.Text = beforeTrip ? Context.GetString(Resource.String.BEFORE_TRIP) : Context.GetString(Resource.String.AFTER_TRIP);
		}

		/// <summary>
		/// When false, the presenter is told at once to advance with false, so the user never
		/// interacts with step 1.
		/// </summary>
		public void ShowDamagedParts(bool showDamagedParts)
		{
			_showDamagedParts = showDamagedParts;
			if (!showDamagedParts)
			{
				_presenter?.NextButtonClicked(false);
			}
		}

		public void NavigateBackToLock()
		{
			MainActivity?.HandleNavigationEvent(new ShowLock(false));
		}

		/// <summary>
		/// Differs from NavigateBackToLock only in passing true to ShowLock.
		/// </summary>
		public void NavigateBackToSelectedRentalReservation()
		{
			MainActivity?.HandleNavigationEvent(new ShowLock(true));
		}
	}
}
