// Stand-in for the PayPal SDK's sign-in screen (the SDK is not served here): an activity the app
// starts for a result. It is a billing stand-in: it answers Canceled with no nonce, unless a test's
// own call (PayPalSignInActivity.Approve) lets the account be approved; then it answers Ok with a
// new nonce in the ExtraNonce extra.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace PayPal
{
    public class PayPalSignInActivity : Activity
    {
        public const string ExtraNonce = "com.paypal.nonce";

        /// <summary>
        /// For tests only: while false every sign-in is cancelled.
        /// </summary>
        public static bool Approve { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetResult(Approve ? Result.Ok : Result.Canceled, Approve ? new Intent().PutExtra(ExtraNonce, Guid.NewGuid().ToString("N")) : null);
            Finish();
        }
    }
}
