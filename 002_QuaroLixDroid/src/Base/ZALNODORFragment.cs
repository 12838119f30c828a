/*
 * Declares picker callbacks, the kinds of single-choice lists and an abstract fragment base.
 * Subclasses supply a layout resource and wire their views in InitView. The base inflates that
 * layout without attaching it and keeps a CompositeDisposable that is recreated on every start and
 * cleared on stop, so subscriptions last only while the fragment is started.
 */
using System.Reactive.Disposables;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using QuaroLix.Droid.Interactors;
using QuaroLix.Droid.Main;
using QuaroLix.Droid.Base;
using Core.Domain.Search;
using Core.Data.DTO;

namespace QuaroLix.Droid.Base
{
    public interface IPickerItemListener
    {
        void PickerItemSelected(SingleChoiceItem item, SingleChoiceType singleChoice);
    }

    public interface ISelectSingleChoiceItemListener
    {
        void SelectSingleChoiceItem(Core.Domain.Search.SelectableItem item);
    }

    public enum SingleChoiceType
    {
        Country,
        DialCode,
        Gender,
        LicenseCountry,
        IdCountry,
        CustomerType,
        PickupStation,
        ReturnStation,
        Protections,
        Extras,
        Languages
    }

    public abstract class ZALNODORFragment : Fragment
    {
        protected abstract int LayoutResource { get; }

        internal abstract View InitView(View view);

        protected CompositeDisposable Disposables { get; private set; }

        /// <summary>
        /// The cast fails if the fragment is hosted by anything other than MainActivity, which also
        /// serves as the back-press source.
        /// </summary>
        protected MainActivity MainActivity => (MainActivity)Context;

        protected IBackPressDispatcher BackPressedDispatcher => MainActivity;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return InitView(inflater.Inflate(LayoutResource, container, false));
        }

        public override void OnStart()
        {
            base.OnStart();
            Disposables = new CompositeDisposable();
        }

        public override void OnStop()
        {
            base.OnStop();
            Disposables.Clear();
        }
    }
}
