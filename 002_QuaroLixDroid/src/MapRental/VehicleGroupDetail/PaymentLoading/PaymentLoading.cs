/*
 * Shows a fixed waiting message while a payment is in progress. The layout is inflated into the
 * view itself, and OnFinishInflate fills its single text view once.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using Core.Presentation.Base;

namespace QuaroLix.Droid.MapRental.VehicleGroupDetail.PaymentLoading
{
    public class PaymentLoading : ConstraintLayout
    {
        View _view;
        TextView _loadingText;

        public PaymentLoading(Context context) : base(context) { Initialize(context); }

        public PaymentLoading(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(context); }

        public PaymentLoading(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(context); }

        /// <summary>
        /// Does not inflate the layout, so _view stays unset on this path.
        /// </summary>
        protected PaymentLoading(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        void Initialize(Context context)
        {
            _view = LayoutInflater.From(context).Inflate(Resource.Layout.PaymentLoading, this);
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            _loadingText = _view.FindViewById<TextView>(Resource.Id.loadingText);
            // The three localized strings are joined with line breaks, so the text view shows them
            // as three lines in this order. Nothing in this class changes the text afterwards.
            _loadingText.Text = _loadingText.Context.GetString(Resource.String.payment_text_waiting)
                                    + "\n" + _loadingText.Context.GetString(Resource.String.wait_until_redirect)
                                    + "\n" + _loadingText.Context.GetString(Resource.String.payment_do_not_close_app);
        }
    }
}
