/*
 * Text view that animates a loading message by appending one to three dots on a timer.
 * SetLoadingText and SetIntervalInMilliseconds must come before StartLoading, which reads both.
 * StartLoading puts a new interval subscription into a fresh CompositeDisposable, and StopLoading
 * disposes it and sets it to null. Each tick rewrites Text.
 */
#region

using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Core.Extensions;

#endregion

namespace QuaroLix.Droid.CustomViews
{
    public class ZALNODORLoadingTextView : TextView
    {
        /// <summary>
        /// Set only by the four constructors that take a Context; the handle constructor leaves it
        /// null.
        /// </summary>
        private Context _context;
        private string _text;
        private CompositeDisposable _disposables;
        /// <summary>
        /// Tick period in milliseconds, 1000 by default; it is read only when StartLoading runs.
        /// </summary>
        private int _interval = 1000;

        public ZALNODORLoadingTextView(Context context) : base(context)
        {
            _context = context;
        }

        public ZALNODORLoadingTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _context = context;
        }

        public ZALNODORLoadingTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            _context = context;
        }

        public ZALNODORLoadingTextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            _context = context;
        }

        protected ZALNODORLoadingTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
        
        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
        }

        public void SetLoadingText(string text)
        {
            // Null or empty text falls back to the loading string resource.
            _text = string.IsNullOrEmpty(text) ? _context.GetString(Resource.String.loading) : text;
        }

        public void SetIntervalInMilliseconds(int interval)
        {
            _interval = interval;
        }

        public void StartLoading()
        {
            var dots = ".";
            
            // A new composite on each start; StopLoading disposes it.
            _disposables = new CompositeDisposable();
            // The first update appears after one full interval, not at once.
            Observable.Interval(TimeSpan.FromMilliseconds(_interval))
                .ManageThreading()
                .Subscribe(_ =>
                {
                    // Dots cycle through "..", "...", ".", "..", and so on. From ".", the first
                    // tick appends to "..", the next to "...", and a length of 3 resets to ".".
                    dots = dots.Length < 3 ? dots += "." : ".";
                    // If SetLoadingText was never called, _text is null and only the dots show.
                    Text = _text + dots;
                    
                }).DisposeWith(_disposables);
        }

        public void StopLoading()
        {
            _disposables.Dispose();
            _disposables = null;
        }
    }
}
