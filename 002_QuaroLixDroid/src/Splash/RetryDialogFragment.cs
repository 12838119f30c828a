/*
 * Shows a fixed error dialog with one button and reports presses of that button. The OK click is
 * subscribed in OnStart and cleared in OnStop, so the dialog has one handler for each started
 * period. A press emits Unit on UIEvents and then dismisses the dialog. The dialog ignores cancel
 * requests and touches outside it, and OnResume sizes and centres its window.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Fragment.App;
using Core.Extensions;
using QuaroLix.Droid.Map.Update;

namespace QuaroLix.Droid.Splash
{
    public class RetryDialogFragment : DialogFragment
    {
        private Subject<Unit> _retryEmitter = new Subject<Unit>();

        public IObservable<Unit> UIEvents => _retryEmitter.AsObservable();

        private ConstraintLayout _content;

        private TextView _title;
        private TextView _text;
        private Button _ok;

        private CompositeDisposable _disposables = new CompositeDisposable();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.dialog_survival_signal_error, container, false);
            base.Dialog.SetCancelable(false);
            base.Dialog.SetCanceledOnTouchOutside(false);
            _content = view.FindViewById<ConstraintLayout>(Resource.Id.content);
            _title = view.FindViewById<TextView>(Resource.Id.title);
            _text = view.FindViewById<TextView>(Resource.Id.text);
            _ok = view.FindViewById<Button>(Resource.Id.close);
            
            _title.Text = this.Context.GetString(Resource.String.error_title);
            _text.Text = this.Context.GetString(Resource.String.error_retry);
            _ok.Text = this.Context.GetString(Resource.String.ok);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }

        public override void OnStart()
        {
            base.OnStart();

            Observable.FromEventPattern(h => _ok.Click += h,
                    h => _ok.Click -= h)
                .Subscribe(_ =>
                {
                    _retryEmitter.OnNext(Unit.Default);
                    // The event is emitted before Dismiss, so subscribers receive it while the
                    // dialog is closing.
                    Dismiss();
                })
                .DisposeWith(_disposables);
        }

        public override void OnStop()
        {
            // Clear, unlike Dispose, leaves the set usable, so the next OnStart can add its
            // subscription again.
            _disposables.Clear();
            base.OnStop();
        }

        public override void OnResume()
        {
            var display = new Point();
            Dialog.Window.WindowManager.DefaultDisplay.GetSize(display);
            // The width is 90% of the display width. For example, a 1080 px display gives
            // (int)(1080 * 0.9) = 972 px. The height follows the content.
            Dialog.Window.SetLayout((int)(display.X * 0.9), ViewGroup.LayoutParams.WrapContent);
            Dialog.Window.SetGravity(GravityFlags.Center);

            Dialog.SetOnKeyListener(new KeyListener());

            base.OnResume();
        }
    }
}
