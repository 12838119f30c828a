/*
 * Inflates the fingerprint layout into a custom ConstraintLayout and turns taps on its cancel
 * button into a stream of UiEvents for whoever shows the panel.
 */
using System;
using System.Reactive.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using AndroidX.ConstraintLayout.Widget;
using Core.Presentation.Base;

namespace QuaroLix.Droid.Login
{

    public class ScanFingerprint : ConstraintLayout 
    {
        private Android.Views.View? _view;
        private Android.Widget.Button? _cancel;

        /// <summary>
        /// Stays null until Initialize assigns it.
        /// </summary>
        public IObservable<UiEvent> UiEvents;

        /// <summary>
        /// The three public constructors all run Initialize.
        /// </summary>
        public ScanFingerprint(Context context) : base(context) => Initialize(context);
        
        public ScanFingerprint(Context context, IAttributeSet attrs) : base(context, attrs) => Initialize(context);

        public ScanFingerprint(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) => Initialize(context);
        
        /// <summary>
        /// Used when wrapping an existing Java object; it does not run Initialize, so _view,
        /// _cancel and UiEvents stay null for such an instance.
        /// </summary>
        protected ScanFingerprint(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private void Initialize(Context context)
        {
            // With attachToRoot true, Inflate adds the layout to this view and returns this root,
            // so the button lookup searches the inflated content.
            _view =  Android.Views.LayoutInflater.From(context)?.Inflate(Resource.Layout.view_fingerprint, this, true);
            _cancel = _view?.FindViewById<Android.Widget.Button>(Resource.Id.bt_cancel);

            // UiEvents is assigned here, so a panel built in code has it too. The click handler is
            // attached only while something is subscribed, and each tap emits one
            // FingerScanCancelled.
            this.UiEvents = Observable.FromEventPattern(
                handler => this._cancel.Click += handler,
                handler => this._cancel.Click -= handler
            ).Select(_ => new FingerPrintEvents.FingerScanCancelled() as UiEvent);
        }
        
    }

}
