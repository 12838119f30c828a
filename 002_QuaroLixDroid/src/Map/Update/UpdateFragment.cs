/*
 * A non-cancelable dialog with one button that emits GoToStoreClicked and then closes the dialog.
 * Views are looked up in OnViewCreated, the click subscription lives from OnStart to OnStop, and
 * OnResume sizes the window and blocks the Back key.
 */
using Android.Content;
using AndroidX.Fragment.App;
using AndroidX.ConstraintLayout.Widget;
using Android.Views;
using Android.Widget;
using Android.OS;
using System;
using Android.Graphics;
using System.Reactive.Disposables;
using Core.Presentation.Base;
using System.Reactive.Subjects;
using Core.Extensions;
using System.Reactive.Linq;
using Core.Presentation.Map.UpdateView.UiEvents;

namespace QuaroLix.Droid.Map.Update
{
    public class UpdateFragment : DialogFragment
    {
        ConstraintLayout _content;
        TextView _title, _text;
        Button _ok;

        /// <summary>
        /// Holds the click subscription. It is cleared in OnStop so that each OnStart adds exactly
        /// one handler.
        /// </summary>
        private CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Lives as long as the fragment instance, because UpdateComponent reads UIEvents from it
        /// only once.
        /// </summary>
        private Subject<UiEvent> _goToStoreEmitter = new Subject<UiEvent>();
        public IObservable<UiEvent> UIEvents => _goToStoreEmitter.AsObservable();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.update_fragment, container, false);
            // With cancelling disabled, neither Back nor a touch outside dismisses the dialog, so
            // it closes through the button.
            Dialog.SetCancelable(false);
            Dialog.SetCanceledOnTouchOutside(false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            _content = view.FindViewById<ConstraintLayout>(Resource.Id.updatefragment_content);
            _title = view.FindViewById<TextView>(Resource.Id.updatefragment_title);
            _text = view.FindViewById<TextView>(Resource.Id.updatefragment_text);
            _ok = view.FindViewById<Button>(Resource.Id.updatefragment_okbtn);
        }

        public override void OnStart()
        {
            base.OnStart();
            Observable.FromEventPattern(
                    handler => _ok.Click += handler,
                    handler => _ok.Click -= handler)
                .Subscribe(_ =>
                {
                    _goToStoreEmitter.OnNext(new GoToStoreClicked());
                    Dismiss();
                })
                .DisposeWith(_disposables);
        }

        public override void OnStop()
        {
            // Clear, unlike Dispose, leaves the container usable for the next OnStart.
            _disposables.Clear();
            base.OnStop();
        }

        public override void OnResume()
        {
            var size = new Point();
            Dialog.Window.WindowManager.DefaultDisplay.GetSize(size);
            // Width is 90% of the display width, for example 972 px on a 1080 px wide display.
            // Height wraps the content.
            Dialog.Window.SetLayout((int)(size.X * 0.9), ViewGroup.LayoutParams.WrapContent);
            Dialog.Window.SetGravity(GravityFlags.Center);
            Dialog.SetOnKeyListener(new KeyListener());
            base.OnResume();
        }
    }
}
