using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace QuaroLix.Droid.LivePrice
{
    /// <summary>
    /// A spinner shown while the vehicle's end-of-trip conditions are checked. It cannot be
    /// cancelled; the live price screen dismisses it.
    /// </summary>
    public class LoadingCheckingConditions : DialogFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Cancelable = false;
            return new ProgressBar(Context);
        }
    }
}
