/*
 * Runs a four-digit PIN entry screen. InitView looks up the keypad, dot and button views. OnStart
 * resolves a new VerificationPresenter, attaches this fragment to it and turns clicks into Rx
 * subscriptions. The digit, clear and backspace handlers change the _pinCode field and then
 * repaint the four dots. Verify, info and reset clicks go to the presenter, which answers through
 * the public view methods by toggling spinners, opening a link, showing dialogs or asking
 * MainActivity to navigate. OnStop detaches and drops the presenter, so presenter calls are only
 * valid between start and stop.
 */
using System.Reactive.Linq;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Autofac;
using Core.Data.Di;
using Core.Extensions;
using Core.Presentation.LockUnlock.States;
using Core.Presentation.RentalReservationDetails.UiStates;
using Core.Presentation.Splash.States;
using Core.Presentation.Verification;
using Core.Presentation.Verification.States;
using QuaroLix.Droid.Base;

namespace QuaroLix.Droid.Verification
{
    public class VerificationFragment : ZALNODORFragment, IVerificationView
    {
        private VerificationPresenter _presenter;
        /// <summary>
        /// Holds the digits entered so far, as characters in press order. The subscription filters
        /// keep its length between 0 and 4. It is a field, so it is not cleared by OnStop or
        /// OnStart.
        /// </summary>
        private string _pinCode = string.Empty; 
        private ImageButton _back;
        private ImageButton _info;
        private ImageButton _clear;
        private ImageButton _backspace;
        private View _progress1;
        private View _progress2;
        private View _progress3;
        private View _progress4;
        private Button _one;
        private Button _two;
        private Button _three;
        private Button _four;
        private Button _five;
        private Button _six;
        private Button _seven;
        private Button _eight;
        private Button _nine;
        private Button _zero;
        private Button _verify;
        private ProgressBar _loading;
        private ProgressBar _loadingReset;
        private TextView _buttonReset;

        protected override int LayoutResource => Resource.Layout.frag_verification;

        /// <summary>
        /// Caches every view the handlers use. These fields must be filled before OnStart wires
        /// click subscriptions to them, or the event hooks would dereference null.
        /// </summary>
        internal override View InitView(View view)
        {
            _back = view.FindViewById<ImageButton>(Resource.Id.back);
            _info = view.FindViewById<ImageButton>(Resource.Id.info);
            _progress1 = view.FindViewById<View>(Resource.Id.progress_1);
            _progress2 = view.FindViewById<View>(Resource.Id.progress_2);
            _progress3 = view.FindViewById<View>(Resource.Id.progress_3);
            _progress4 = view.FindViewById<View>(Resource.Id.progress_4);
            _one = view.FindViewById<Button>(Resource.Id.one);
            _two = view.FindViewById<Button>(Resource.Id.two);
            _three = view.FindViewById<Button>(Resource.Id.three);
            _four = view.FindViewById<Button>(Resource.Id.four);
            _five = view.FindViewById<Button>(Resource.Id.five);
            _six = view.FindViewById<Button>(Resource.Id.six);
            _seven = view.FindViewById<Button>(Resource.Id.seven);
            _eight = view.FindViewById<Button>(Resource.Id.eight);
            _nine = view.FindViewById<Button>(Resource.Id.nine);
            _zero = view.FindViewById<Button>(Resource.Id.zero);
            _clear = view.FindViewById<ImageButton>(Resource.Id.clear);
            _backspace = view.FindViewById<ImageButton>(Resource.Id.backspace);
            _verify = view.FindViewById<Button>(Resource.Id.verify);
            _loading = view.FindViewById<ProgressBar>(Resource.Id.loading);
            _buttonReset = view.FindViewById<TextView>(Resource.Id.request_pin_reset);
            _loadingReset = view.FindViewById<ProgressBar>(Resource.Id.loading_reset);

            return view;
        }
        
        public override void OnStart()
        {
            base.OnStart();

            // A fresh presenter is resolved on every start, and the matching OnStop nulls it. Any
            // presenter call made outside that window would hit null.
            _presenter = Ioc.Container.Resolve<VerificationPresenter>();
            _presenter.AttachView(this);

            SetupSubscriptions();
        }
        
        public override void OnStop()
        {
            base.OnStop();
            
            // Detaching before dropping the reference lets the presenter stop calling back into a
            // fragment that is no longer visible.
            _presenter.DetachView();
            _presenter = null;
        }
        
        private void SetupSubscriptions()
        {
            // The !IsHidden filter ignores system back presses while this fragment is hidden. The
            // on-screen back button below has no such filter.
            BackPressedDispatcher
                .OnBackPressedIntent()
                .Where(_ => !IsHidden)
                .Subscribe(ConsumeBackPressed)
                .DisposeWith(Disposables);

            Observable
                .FromEventPattern(
                    handler => { _back.Click += handler; },
                    handler => { _back.Click -= handler; })
                .Subscribe(_ => BackPressed())
                .DisposeWith(Disposables);
            
            Observable
                .FromEventPattern(
                    handler => { _info.Click += handler; },
                    handler => { _info.Click -= handler; })
                .Subscribe(_ => _presenter.InfoClicked())
                .DisposeWith(Disposables);
            
            Observable
                .FromEventPattern(
                    handler => { _buttonReset.Click += handler; },
                    handler => { _buttonReset.Click -= handler; })
                .Subscribe(_ => _presenter.RequestPinReset())
                .DisposeWith(Disposables);
            
            // Merges the ten digit buttons into one stream, so one handler covers them all.
            // RegisterNumberClick tells the digits apart by view id through EventPattern.Sender.
            Observable
                .FromEventPattern(
                    handler => { _one.Click += handler; },
                    handler => { _one.Click -= handler; })
                .Merge(
                    Observable.FromEventPattern(
                        handler => { _two.Click += handler; },
                        handler => { _two.Click -= handler; }))
                .Merge(
                    Observable.FromEventPattern(
                        handler => { _three.Click += handler; },
                        handler => { _three.Click -= handler; }))
                .Merge(
                    Observable.FromEventPattern(
                        handler => { _four.Click += handler; },
                        handler => { _four.Click -= handler; }))
                .Merge(
                    Observable.FromEventPattern(
                        handler => { _five.Click += handler; },
                        handler => { _five.Click -= handler; }))
                .Merge(
                    Observable.FromEventPattern(
                        handler => { _six.Click += handler; },
                        handler => { _six.Click -= handler; }))
                .Merge(
                    Observable.FromEventPattern(
                        handler => { _seven.Click += handler; },
                        handler => { _seven.Click -= handler; }))
                .Merge(
                    Observable.FromEventPattern(
                        handler => { _eight.Click += handler; },
                        handler => { _eight.Click -= handler; }))
                .Merge(
                    Observable.FromEventPattern(
                        handler => { _nine.Click += handler; },
                        handler => { _nine.Click -= handler; }))
                .Merge(
                    Observable.FromEventPattern(
                        handler => { _zero.Click += handler; },
                        handler => { _zero.Click -= handler; }))
                .Where(_ => _pinCode.Length < 4)
                .Subscribe(a =>
                {
                    RegisterNumberClick(a.Sender as Button);
                    UpdatePinProgressDot();
                })
                .DisposeWith(Disposables);
            
            // The length filters on clear and backspace skip empty input. This also keeps
            // DeleteLastDigit from calling Remove with index -1.
            Observable
                .FromEventPattern(
                    handler => { _clear.Click += handler; },
                    handler => { _clear.Click -= handler; })
                .Where(_ => _pinCode.Length > 0)
                .Subscribe(_ =>
                {
                    ClearPinCode();
                    UpdatePinProgressDot();
                })
                .DisposeWith(Disposables);
            
            Observable
                .FromEventPattern(
                    handler => { _backspace.Click += handler; },
                    handler => { _backspace.Click -= handler; })
                .Where(_ => _pinCode.Length > 0)
                .Subscribe(_ =>
                {
                    DeleteLastDigit();
                    UpdatePinProgressDot();
                })
                .DisposeWith(Disposables);
            
            Observable
                .FromEventPattern(
                    handler => { _verify.Click += handler; },
                    handler => { _verify.Click -= handler; })
                .Where(_ => _pinCode.Length == 4)
                .Subscribe(_ =>
                {
                    _presenter.Verify(_pinCode);
                })
                .DisposeWith(Disposables);
        }
        
        /// <summary>
        /// Part of the view contract handed to the presenter. A null or empty URL is ignored.
        /// Otherwise an ACTION_VIEW intent lets whatever app handles the URI open it, and nothing
        /// happens if MainActivity is null.
        /// </summary>
        public void ShowInfo(string infoUrl)
        {
            if (string.IsNullOrEmpty(infoUrl))
            {
                return;
            }
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(infoUrl));
            MainActivity?.StartActivity(intent);
        }
        
        private void ConsumeBackPressed(Unit unit)
        {
            BackPressed();
        }

        /// <summary>
        /// Shared by the system back press, the back button and ShowError. It returns to the tabs
        /// with the click_user tab if MainActivity reports tabs are presented, and otherwise hides
        /// the PIN screen.
        /// </summary>
        private void BackPressed()
        {
            if (MainActivity?.IsTabPresented() == true)
            {
                MainActivity?.HandleNavigationEvent(new NavigateToTabs(Resource.Id.click_user, true));
            }
            else
            {
                MainActivity?.HandleNavigationEvent(new HidePinVerification());
            }
        }

        private void DeleteLastDigit()
        {
            // Drops one character from the end, for example "123" becomes "12". The subscription
            // filter guarantees the length is at least 1 here.
            _pinCode = _pinCode.Remove(_pinCode.Length - 1, 1);
        }

        private void ClearPinCode()
        {
            _pinCode = string.Empty;
        }

        /// <summary>
        /// Maps the clicked button's resource id to the digit it appends. An id that matches no
        /// case leaves _pinCode unchanged.
        /// </summary>
        private void RegisterNumberClick(Button button)
        {
            switch (button.Id)
            {
                case Resource.Id.one:
                    _pinCode += "1";
                    break;

                case Resource.Id.two:
                    _pinCode += "2";
                    break;

                case Resource.Id.three:
                    _pinCode += "3";
                    break;

                case Resource.Id.four:
                    _pinCode += "4";
                    break;

                case Resource.Id.five:
                    _pinCode += "5";
                    break;

                case Resource.Id.six:
                    _pinCode += "6";
                    break;

                case Resource.Id.seven:
                    _pinCode += "7";
                    break;

                case Resource.Id.eight:
                    _pinCode += "8";
                    break;

                case Resource.Id.nine:
                    _pinCode += "9";
                    break;

                case Resource.Id.zero:
                    _pinCode += "0";
                    break;
            }
        }

        private void UpdatePinProgressDot()
        {
            // Both drawables are loaded on each call. Each dot then gets one of them, based on the
            // current PIN length.
            var dot = ContextCompat.GetDrawable(MainActivity.ApplicationContext, Resource.Drawable.not_filled_pin_dot);
            var filled = ContextCompat.GetDrawable(MainActivity.ApplicationContext, Resource.Drawable.filled_pin_dot);
            // Fills dots from left to right. For example, with length 2, dots 1 and 2 are filled
            // and dots 3 and 4 are empty. The == 4 test on the last dot matches >= 4 because the
            // length never passes 4.
            _progress1.Background = _pinCode.Length >= 1 ? filled : dot;
            _progress2.Background = _pinCode.Length >= 2 ? filled : dot;
            _progress3.Background = _pinCode.Length >= 3 ? filled : dot;
            _progress4.Background = _pinCode.Length == 4 ? filled : dot;
        }

        public void ShowLoading(bool loading)
        {
            // Invisible keeps the verify button's layout space while the spinner shows, whereas
            // the spinner uses Gone when hidden.
            _verify.Visibility = loading ? ViewStates.Invisible : ViewStates.Visible;
            _loading.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// The presenter chooses the next screen after a successful verify. The flag picks the
        /// damages screen, passing true to it, over the unlock screen.
        /// </summary>
        public void NavigateToUnlockVehicleView(bool navigateToDamages)
        {
            if (navigateToDamages)
            {
                MainActivity?.HandleNavigationEvent(new ShowDamages(true));
            }
            else
            {
                MainActivity?.HandleNavigationEvent(new ShowUnlock());
            }
            
        }

        public void ShowError(Core.Domain.Errors.Error error)
        {
            // Leaves the PIN screen first, with the same navigation as a back press, and then
            // shows the error dialog over whatever is displayed next.
            BackPressed();
            MainActivity.ShowErrorDialog(error);
        }

        /// <summary>
        /// Swaps the reset text and its spinner. Both use Invisible rather than Gone, so the layout
        /// around them does not shift.
        /// </summary>
        public void ShowResetPinLoading(bool loading)
        {
            if (loading)
            {
                _buttonReset.Visibility = ViewStates.Invisible;
                _loadingReset.Visibility = ViewStates.Visible;
            }
            else
            {
                _buttonReset.Visibility = ViewStates.Visible;
                _loadingReset.Visibility = ViewStates.Invisible;
            }
        }

        public void ShowPinReset()
        {
            // The reset confirmation text comes from a string resource and is shown in a generic
            // dialog on MainActivity.
            var message = GetString(Resource.String.caption_pin_code_reset);
            MainActivity.ShowGenericDialog(message);
        }
    }
}
