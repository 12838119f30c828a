// Stand-in for the Android host: AndroidX.Fragment.App (FragmentActivity, Fragment, DialogFragment,
// FragmentManager and its transactions, FragmentPagerAdapter). Transactions run on the main loop
// after Commit, as on a device; fragments follow their host's lifecycle in Android's order.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;

namespace AndroidX.Fragment.App
{
    /// <summary>
    /// An activity hosting fragments; its SupportFragmentManager follows its lifecycle and finds
    /// containers in its view tree. The back key pops the back stack first.
    /// </summary>
    public class FragmentActivity : Activity
    {
        public FragmentActivity()
        {
            SupportFragmentManager = new FragmentManager(this, null);
        }

        public FragmentManager SupportFragmentManager { get; }

        internal override void OnStateChanged() => SupportFragmentManager.DispatchState(Math.Max(0, State));

        internal override void HandOver(Activity next) => ((FragmentActivity)next).SupportFragmentManager.Restore(SupportFragmentManager.Fragments);

        public virtual void OnAttachFragment(Fragment fragment)
        {
        }

        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate())
            {
                base.OnBackPressed();
            }
        }
    }

    /// <summary>
    /// A fragment. States: 0 none, 1 created, 2 view created, 3 started, 4 resumed.
    /// </summary>
    public class Fragment : Java.Lang.Object
    {
        internal int State;
        internal ViewGroup DirectContainer;
        private FragmentManager _childFragmentManager;

        public Fragment()
        {
        }

        public FragmentActivity Activity { get; internal set; }

        public Context Context => Activity;

        public Bundle Arguments { get; set; }

        /// <summary>
        /// The manager this fragment was added to (null when not added).
        /// </summary>
        public FragmentManager FragmentManager { get; internal set; }

        public FragmentManager ChildFragmentManager => _childFragmentManager ??= new FragmentManager(null, this);

        internal bool HasChildManager => _childFragmentManager != null;

        /// <summary>
        /// A destroyed fragment gets a fresh child manager when it is added again.
        /// </summary>
        internal void DropChildManager() => _childFragmentManager = null;

        public Fragment ParentFragment => FragmentManager?.Parent;

        public View View { get; internal set; }

        public string Tag { get; internal set; }

        /// <summary>
        /// The container's id (or the id given in the layout).
        /// </summary>
        public int Id { get; internal set; }

        public bool IsHidden { get; internal set; }

        public bool IsDetached { get; internal set; }

        public bool IsAdded => FragmentManager != null && !IsDetached && State > 0;

        public bool IsVisible => IsAdded && !IsHidden && View != null && State >= 3;

        public Resources Resources => Context?.Resources ?? throw new InvalidOperationException($"Fragment {GetType().Name} not attached to a context.");

        public string GetString(int resId) => Resources.GetString(resId);

        public string GetString(int resId, params object[] formatArgs) => Resources.GetString(resId, formatArgs);

        public void StartActivity(Intent intent) => Context.StartActivity(intent);

        public void StartActivityForResult(Intent intent, int requestCode) =>
            ActivityThread.StartExternal(intent, (code, result, data) => OnActivityResult(code, (int)result, data), requestCode);

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnAttachFragment(Fragment childFragment)
        {
        }

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
        }

        /// <summary>
        /// A DialogFragment makes its dialog before its view.
        /// </summary>
        internal virtual void BeforeCreateView()
        {
        }

        internal virtual void PlaceView(ViewGroup container)
        {
            if (View != null && container != null && View.Parent == null)
            {
                container.AddView(View);
            }
        }

        internal virtual void AfterStart()
        {
        }

        internal virtual void BeforeStop()
        {
        }

        internal virtual void AfterDestroyView()
        {
            (View?.Parent as ViewGroup)?.RemoveView(View);
        }
    }

    /// <summary>
    /// A fragment shown in a dialog: the dialog (OnCreateDialog) is made before the view, holds the
    /// view, shows on start and hides on stop. Dismissing the dialog removes the fragment.
    /// </summary>
    public class DialogFragment : Fragment
    {
        private bool _dismissed;

        public DialogFragment()
        {
        }

        public Dialog Dialog { get; private set; }

        public bool Cancelable { get; set; } = true;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Context);

        public virtual void OnCancel(IDialogInterface dialog)
        {
        }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!_dismissed)
            {
                Dismiss();
            }
        }

        public void Show(FragmentManager manager, string tag)
        {
            _dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public void Dismiss()
        {
            if (_dismissed)
            {
                return;
            }
            _dismissed = true;
            Dialog?.Dismiss();
            FragmentManager?.BeginTransaction().Remove(this).CommitAllowingStateLoss();
        }

        public void DismissAllowingStateLoss() => Dismiss();

        internal override void BeforeCreateView()
        {
            _dismissed = false;
            Dialog = OnCreateDialog(null);
            Dialog.Owned = true;
            Dialog.SetCancelable(Cancelable);
            Dialog.CancelEvent += (s, e) => OnCancel(Dialog);
            Dialog.DismissEvent += (s, e) => OnDismiss(Dialog);
        }

        internal override void PlaceView(ViewGroup container)
        {
            if (View != null)
            {
                Dialog.SetContentView(View);
            }
        }

        internal override void AfterStart() => Dialog?.Show();

        internal override void BeforeStop() => Dialog?.Hide();

        internal override void AfterDestroyView()
        {
            var dialog = Dialog;
            _dismissed = true;
            dialog?.Dismiss();
            Dialog = null;
        }
    }

    /// <summary>
    /// Keeps the fragments added to an activity (or to a parent fragment) and runs transactions:
    /// Commit queues them on the main loop, ExecutePendingTransactions runs them now.
    /// </summary>
    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity _activity;
        private readonly List<Fragment> _added = new List<Fragment>();
        private readonly List<FragmentTransaction> _pending = new List<FragmentTransaction>();
        private readonly List<List<Effect>> _backStack = new List<List<Effect>>();
        private bool _scheduled;
        private int _state;

        internal FragmentManager(FragmentActivity activity, Fragment parent)
        {
            _activity = activity;
            Parent = parent;
            _state = parent?.State ?? 0;
        }

        internal Fragment Parent { get; }

        private FragmentActivity Activity => _activity ?? Parent.Activity;

        public IList<Fragment> Fragments => _added.ToList();

        public int BackStackEntryCount => _backStack.Count;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentById(int id) => _added.LastOrDefault(f => f.Id == id);

        public Fragment FindFragmentByTag(string tag) => _added.LastOrDefault(f => f.Tag == tag);

        public bool ExecutePendingTransactions()
        {
            var any = false;
            while (true)
            {
                FragmentTransaction transaction;
                lock (_pending)
                {
                    if (_pending.Count == 0)
                    {
                        return any;
                    }
                    transaction = _pending[0];
                    _pending.RemoveAt(0);
                }
                Run(transaction);
                any = true;
            }
        }

        public void PopBackStack() => Looper.Post(() => PopBackStackImmediate());

        /// <summary>
        /// Undoes the last transaction added to the back stack; false when the stack is empty.
        /// </summary>
        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            if (_backStack.Count == 0)
            {
                return false;
            }
            var effects = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            foreach (var effect in Enumerable.Reverse(effects))
            {
                switch (effect.Kind)
                {
                    case "add":
                        RemoveFragment(effect.Fragment);
                        break;
                    case "remove":
                        AddFragment(effect.Fragment, effect.ContainerId, effect.Tag, effect.Container);
                        break;
                    case "detach":
                        Attach(effect.Fragment);
                        break;
                    case "attach":
                        Detach(effect.Fragment);
                        break;
                }
            }
            return true;
        }

        internal void Enqueue(FragmentTransaction transaction)
        {
            lock (_pending)
            {
                _pending.Add(transaction);
                if (_scheduled)
                {
                    return;
                }
                _scheduled = true;
            }
            Looper.Post(() =>
            {
                lock (_pending)
                {
                    _scheduled = false;
                }
                ExecutePendingTransactions();
            });
        }

        internal void Run(FragmentTransaction transaction)
        {
            var effects = new List<Effect>();
            foreach (var op in transaction.Ops)
            {
                switch (op.Command)
                {
                    case "add":
                        AddFragment(op.Fragment, op.ContainerId, op.Tag, null);
                        effects.Add(new Effect("add", op.Fragment, op.ContainerId, op.Tag, null));
                        break;
                    case "replace":
                        foreach (var old in _added.Where(f => f.Id == op.ContainerId && f != op.Fragment && f.DirectContainer == null).ToList())
                        {
                            effects.Add(new Effect("remove", old, old.Id, old.Tag, null));
                            RemoveFragment(old);
                        }
                        if (!_added.Contains(op.Fragment))
                        {
                            AddFragment(op.Fragment, op.ContainerId, op.Tag, null);
                            effects.Add(new Effect("add", op.Fragment, op.ContainerId, op.Tag, null));
                        }
                        break;
                    case "remove":
                        if (_added.Contains(op.Fragment) || op.Fragment.IsDetached)
                        {
                            effects.Add(new Effect("remove", op.Fragment, op.Fragment.Id, op.Fragment.Tag, op.Fragment.DirectContainer));
                            RemoveFragment(op.Fragment);
                        }
                        break;
                    case "detach":
                        effects.Add(new Effect("detach", op.Fragment, 0, null, null));
                        Detach(op.Fragment);
                        break;
                    case "attach":
                        effects.Add(new Effect("attach", op.Fragment, 0, null, null));
                        Attach(op.Fragment);
                        break;
                }
            }
            if (transaction.AddedToBackStack)
            {
                _backStack.Add(effects);
            }
        }

        /// <summary>
        /// Takes over a destroyed activity's fragments (not those from layouts or pagers, which
        /// their parents make again); they come up with the new activity.
        /// </summary>
        internal void Restore(IEnumerable<Fragment> fragments)
        {
            // This stub moves the same fragment instances to the new activity. Android instead
            // makes new instances through each fragment's empty constructor and restores their
            // arguments and saved state, unless the fragment is retained.
            foreach (var fragment in fragments.Where(f => f.DirectContainer == null))
            {
                fragment.FragmentManager = this;
                _added.Add(fragment);
            }
        }

        /// <summary>
        /// A &lt;fragment&gt; in a layout: added at once, its view goes into the given container.
        /// </summary>
        internal void AddFromLayout(Fragment fragment, ViewGroup container) => AddFragment(fragment, container.Id, null, container);

        /// <summary>
        /// A pager's page: added at once into the pager.
        /// </summary>
        internal void AddPage(Fragment fragment, ViewGroup pager, string tag) => AddFragment(fragment, pager.Id, tag, pager);

        private void AddFragment(Fragment fragment, int containerId, string tag, ViewGroup container)
        {
            if (_added.Contains(fragment))
            {
                throw new InvalidOperationException("Fragment already added: " + fragment.GetType().Name);
            }
            fragment.Id = containerId;
            fragment.Tag = tag ?? fragment.Tag;
            fragment.DirectContainer = container;
            fragment.FragmentManager = this;
            fragment.IsDetached = false;
            _added.Add(fragment);
            Log.Info("FragmentManager", "show " + fragment.GetType().Name);
            MoveTo(fragment, _state);
        }

        private void RemoveFragment(Fragment fragment)
        {
            _added.Remove(fragment);
            Log.Info("FragmentManager", "remove " + fragment.GetType().Name);
            MoveTo(fragment, 0);
            fragment.FragmentManager = null;
            fragment.IsDetached = false;
        }

        private void Detach(Fragment fragment)
        {
            if (_added.Remove(fragment))
            {
                fragment.IsDetached = true;
                MoveTo(fragment, Math.Min(1, _state));
            }
        }

        private void Attach(Fragment fragment)
        {
            if (fragment.IsDetached)
            {
                fragment.IsDetached = false;
                _added.Add(fragment);
                MoveTo(fragment, _state);
            }
        }

        /// <summary>
        /// The host moved to a new state; every added fragment follows.
        /// </summary>
        internal void DispatchState(int state)
        {
            _state = state;
            foreach (var fragment in _added.ToList())
            {
                if (_added.Contains(fragment))
                {
                    MoveTo(fragment, state);
                }
            }
        }

        private ViewGroup FindContainer(Fragment fragment)
        {
            if (fragment.DirectContainer != null || fragment.Id == 0)
            {
                return fragment.DirectContainer;
            }
            var container = (_activity != null ? _activity.FindViewById(fragment.Id) : Parent.View?.FindViewById(fragment.Id)) as ViewGroup;
            if (container == null)
            {
                var name = ResourceTable.Name("Id", fragment.Id) ?? fragment.Id.ToString("x");
                throw new ArgumentException($"No view found for id {name} for fragment {fragment.GetType().Name}");
            }
            return container;
        }

        private void MoveTo(Fragment f, int target)
        {
            while (f.State < target)
            {
                switch (f.State)
                {
                    case 0:
                        f.Activity = Activity;
                        f.OnAttach(Activity);
                        if (Parent != null)
                        {
                            Parent.OnAttachFragment(f);
                        }
                        else
                        {
                            _activity.OnAttachFragment(f);
                        }
                        // Saved state is never passed here: OnCreate, OnCreateView, OnViewCreated
                        // and OnActivityCreated always get a null Bundle in this stub, while
                        // Android passes the saved state when it recreates a fragment.
                        f.OnCreate(null);
                        f.State = 1;
                        break;
                    case 1:
                        var container = FindContainer(f);
                        f.BeforeCreateView();
                        f.View = f.OnCreateView(new LayoutInflater(Activity, f.ChildFragmentManager), container, null);
                        f.PlaceView(container);
                        if (f.View != null)
                        {
                            f.OnViewCreated(f.View, null);
                        }
                        f.OnActivityCreated(null);
                        f.State = 2;
                        break;
                    case 2:
                        f.OnStart();
                        f.State = 3;
                        f.AfterStart();
                        break;
                    default:
                        f.OnResume();
                        f.State = 4;
                        break;
                }
                if (f.HasChildManager)
                {
                    f.ChildFragmentManager.DispatchState(f.State);
                }
            }
            while (f.State > target)
            {
                if (f.HasChildManager)
                {
                    f.ChildFragmentManager.DispatchState(f.State - 1);
                }
                switch (f.State)
                {
                    case 4:
                        f.State = 3;
                        f.OnPause();
                        break;
                    case 3:
                        f.State = 2;
                        f.BeforeStop();
                        f.OnStop();
                        break;
                    case 2:
                        f.State = 1;
                        f.OnDestroyView();
                        f.AfterDestroyView();
                        f.View = null;
                        break;
                    default:
                        f.State = 0;
                        f.OnDestroy();
                        f.OnDetach();
                        f.Activity = null;
                        f.DropChildManager();
                        break;
                }
            }
        }

        private sealed class Effect
        {
            public Effect(string kind, Fragment fragment, int containerId, string tag, ViewGroup container)
            {
                Kind = kind;
                Fragment = fragment;
                ContainerId = containerId;
                Tag = tag;
                Container = container;
            }

            public string Kind { get; }

            public Fragment Fragment { get; }

            public int ContainerId { get; }

            public string Tag { get; }

            public ViewGroup Container { get; }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager _manager;

        internal FragmentTransaction(FragmentManager manager)
        {
            _manager = manager;
        }

        internal List<(string Command, Fragment Fragment, int ContainerId, string Tag)> Ops { get; } = new List<(string, Fragment, int, string)>();

        internal bool AddedToBackStack { get; private set; }

        private FragmentTransaction Op(string command, Fragment fragment, int containerId, string tag)
        {
            Ops.Add((command, fragment, containerId, tag));
            return this;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Op("add", fragment, containerViewId, null);

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Op("add", fragment, containerViewId, tag);

        public FragmentTransaction Add(Fragment fragment, string tag) => Op("add", fragment, 0, tag);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Op("replace", fragment, containerViewId, null);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Op("replace", fragment, containerViewId, tag);

        public FragmentTransaction Remove(Fragment fragment) => Op("remove", fragment, 0, null);

        public FragmentTransaction Detach(Fragment fragment) => Op("detach", fragment, 0, null);

        public FragmentTransaction Attach(Fragment fragment) => Op("attach", fragment, 0, null);

        /// <summary>
        /// Animations are ignored in this stub. Android plays the given enter and exit animations
        /// when the transaction runs.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;

        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;

        /// <summary>
        /// The flag is ignored in this stub. Android uses it to let transactions be reordered and
        /// optimized.
        /// </summary>
        public FragmentTransaction SetReorderingAllowed(bool reorderingAllowed) => this;

        /// <summary>
        /// The name is ignored in this stub. Android keeps it on the back stack entry, so a pop by
        /// name can find that entry.
        /// </summary>
        public FragmentTransaction AddToBackStack(string name)
        {
            AddedToBackStack = true;
            return this;
        }

        /// <summary>
        /// Always returns 0 in this stub. Android returns the back stack entry's id when
        /// AddToBackStack was called, and a negative number otherwise. There is also no check for a
        /// commit after the activity has saved its state, which throws in Android. Because of that,
        /// CommitAllowingStateLoss is the same as Commit here.
        /// </summary>
        public int Commit()
        {
            _manager.Enqueue(this);
            return 0;
        }

        public int CommitAllowingStateLoss() => Commit();

        /// <summary>
        /// Runs at once even when AddToBackStack was called, and then pushes onto the back stack.
        /// Android's commitNow throws when the transaction was added to the back stack.
        /// </summary>
        public void CommitNow() => _manager.Run(this);

        public void CommitNowAllowingStateLoss() => CommitNow();
    }

    /// <summary>
    /// Pages of a ViewPager as fragments, added to the given manager with the tag
    /// "android:switcher:&lt;pager id&gt;:&lt;position&gt;".
    /// </summary>
    public abstract class FragmentPagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        private readonly FragmentManager _manager;

        protected FragmentPagerAdapter(FragmentManager fm)
        {
            _manager = fm;
        }

        public abstract Fragment GetItem(int position);

        internal override void Populate(AndroidX.ViewPager.Widget.ViewPager pager, int position)
        {
            var tag = "android:switcher:" + pager.Id + ":" + position;
            if (_manager.FindFragmentByTag(tag) == null)
            {
                _manager.AddPage(GetItem(position), pager, tag);
            }
        }
    }
}
