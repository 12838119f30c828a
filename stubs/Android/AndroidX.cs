// Stand-in for the Android host: the AndroidX libraries other than fragments: RecyclerView (binds a
// holder for every item), ConstraintLayout, CardView, Transitions (end at once and call their
// listeners), ViewPager, Core (ContextCompat, ActivityCompat, notifications, a fingerprint sensor
// a test touches) and AppCompat widgets.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.RecyclerView.Widget
{
    /// <summary>
    /// A list that creates and binds a holder for every item of its adapter (nothing is recycled
    /// off screen), whenever the adapter is set or notified. Item views are its children.
    /// </summary>
    public class RecyclerView : ViewGroup
    {
        public const int ScrollStateIdle = 0;
        public const int ScrollStateSettling = 2;
        public const int Horizontal = 0;
        public const int Vertical = 1;

        private readonly List<ViewHolder> _holders = new List<ViewHolder>();
        private readonly List<OnScrollListener> _scrollListeners = new List<OnScrollListener>();
        private readonly List<ItemDecoration> _decorations = new List<ItemDecoration>();
        private Adapter _adapter;
        private LayoutManager _layoutManager;
        private bool _binding;
        private bool _again;

        public RecyclerView(Context context) : base(context)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool HasFixedSize { get; set; }

        public void SetAdapter(Adapter adapter)
        {
            _adapter?.Recyclers.Remove(this);
            _adapter = adapter;
            _adapter?.Recyclers.Add(this);
            Rebind();
        }

        public Adapter GetAdapter() => _adapter;

        public void SetLayoutManager(LayoutManager layout) => _layoutManager = layout;

        public LayoutManager GetLayoutManager() => _layoutManager;

        public void AddItemDecoration(ItemDecoration decor) => _decorations.Add(decor);

        public int ItemDecorationCount => _decorations.Count;

        public void AddOnScrollListener(OnScrollListener listener) => _scrollListeners.Add(listener);

        public void RemoveOnScrollListener(OnScrollListener listener) => _scrollListeners.Remove(listener);

        public void ScrollToPosition(int position)
        {
            if (_layoutManager != null)
            {
                _layoutManager.Position = position;
            }
        }

        /// <summary>
        /// A swipe to the item: the list settles there, then its scroll listeners hear Settling
        /// and Idle on the main loop.
        /// </summary>
        public void SmoothScrollToPosition(int position)
        {
            ScrollToPosition(position);
            // Listeners never hear OnScrolled in this stub, not even when the position changes; on
            // a device a smooth scroll reports each step's distance through OnScrolled between the
            // Settling and Idle states.
            Looper.Post(() =>
            {
                foreach (var listener in _scrollListeners.ToList())
                {
                    listener.OnScrollStateChanged(this, ScrollStateSettling);
                }
                foreach (var listener in _scrollListeners.ToList())
                {
                    listener.OnScrollStateChanged(this, ScrollStateIdle);
                }
            });
        }

        public ViewHolder FindViewHolderForAdapterPosition(int position) => position >= 0 && position < _holders.Count ? _holders[position] : null;

        internal int ItemCount => _adapter?.ItemCount ?? 0;

        /// <summary>
        /// Lays out the waiting lists in a view's tree on the main loop's next pass after it is
        /// shown, as a device does on its next frame.
        /// </summary>
        internal static void LayoutPending(View view)
        {
            if (view is RecyclerView recycler && recycler._pending)
                Looper.Post(recycler.Rebind);
            if (view is ViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                    LayoutPending(group.GetChildAt(i));
        }

        private bool _pending;

        /// <summary>
        /// Drops every holder and binds a fresh one per item; a notification during binding runs
        /// another pass after this one.
        /// </summary>
        internal void Rebind()
        {
            // As on a device, a list that is not on screen is not laid out until it is shown.
            _pending = !IsShown;
            if (_pending)
                return;
            if (_binding)
            {
                _again = true;
                return;
            }
            _binding = true;
            try
            {
                do
                {
                    _again = false;
                    foreach (var old in _holders)
                    {
                        _adapter?.OnViewRecycled(old);
                    }
                    _holders.Clear();
                    RemoveAllViews();
                    for (var position = 0; position < ItemCount; position++)
                    {
                        var type = _adapter.GetItemViewType(position);
                        var holder = _adapter.OnCreateViewHolder(this, type);
                        holder.AdapterPosition = position;
                        holder.ItemViewType = type;
                        _adapter.OnBindViewHolder(holder, position);
                        _holders.Add(holder);
                        if (holder.ItemView.Parent == null)
                        {
                            AddView(holder.ItemView);
                        }
                    }
                }
                while (_again);
            }
            finally
            {
                _binding = false;
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Recyclers = new List<RecyclerView>();

            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual int GetItemViewType(int position) => 0;

            public virtual void OnViewRecycled(Java.Lang.Object holder)
            {
            }

            public void NotifyDataSetChanged() => Recyclers.ToList().ForEach(r => r.Rebind());

            /// <summary>
            /// Each of these notifications rebinds every item through NotifyDataSetChanged and
            /// recycles all holders; AndroidX rebinds, inserts or removes only the named items and
            /// keeps the other holders.
            /// </summary>
            public void NotifyItemChanged(int position) => NotifyDataSetChanged();

            public void NotifyItemInserted(int position) => NotifyDataSetChanged();

            public void NotifyItemRemoved(int position) => NotifyDataSetChanged();

            public void NotifyItemRangeChanged(int positionStart, int itemCount) => NotifyDataSetChanged();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new ArgumentException("itemView may not be null");
            }

            public View ItemView { get; }

            public int AdapterPosition { get; internal set; } = -1;

            public int LayoutPosition => AdapterPosition;

            public int ItemViewType { get; internal set; }
        }

        /// <summary>
        /// Keeps the position the list is scrolled to.
        /// </summary>
        public abstract class LayoutManager : Java.Lang.Object
        {
            internal int Position;
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
            }

            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
            }
        }
    }

    /// <summary>
    /// Shows one item at a time: the first (completely) visible item is the scrolled-to one.
    /// </summary>
    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;
        /// <summary>
        /// Orientation stays 0, Horizontal, in this stub; AndroidX's one-argument constructor lays
        /// the list out vertically. reverseLayout is ignored by the other constructor too.
        /// </summary>
        public LinearLayoutManager(Context context)
        {
        }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
        }

        public int Orientation { get; }

        public int FindFirstVisibleItemPosition() => FindFirstCompletelyVisibleItemPosition();

        public int FindFirstCompletelyVisibleItemPosition() => Position;
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context)
        {
        }

        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
        {
        }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public DividerItemDecoration(Context context, int orientation)
        {
        }
    }

    public class PagerSnapHelper : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing in this stub; in AndroidX it makes flings and scrolls settle with a single
        /// item centred.
        /// </summary>
        public void AttachToRecyclerView(RecyclerView recyclerView)
        {
        }
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context) : base(context)
        {
        }

        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ConstraintLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ConstraintLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public float HorizontalBias { get; set; } = 0.5f;
        }
    }

    /// <summary>
    /// Constraints copied from a layout and applied back; only the max heights are kept.
    /// </summary>
    public class ConstraintSet : Java.Lang.Object
    {
        private readonly Dictionary<int, int> _maxHeights = new Dictionary<int, int>();

        public void Clone(ConstraintLayout constraintLayout)
        {
        }

        public void ConstrainMaxHeight(int viewId, int height) => _maxHeights[viewId] = height;

        /// <summary>
        /// Changes no view in this stub, so the max heights set above never reach the layout;
        /// AndroidX applies the set's constraints to the layout's children.
        /// </summary>
        public void ApplyTo(ConstraintLayout constraintLayout)
        {
        }
    }

    public class Guideline : View
    {
        public Guideline(Context context) : base(context)
        {
        }

        public Guideline(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public float GuidePercent { get; private set; }

        public void SetGuidelinePercent(float ratio) => GuidePercent = ratio;
    }
}

namespace AndroidX.ConstraintLayout.Motion.Widget
{
    internal static class NamespaceMarker
    {
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context)
        {
        }

        public CardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int CardBackgroundColor { get; private set; }

        public void SetCardBackgroundColor(int color) => CardBackgroundColor = color;
    }
}

namespace AndroidX.Transitions
{
    public class TransitionValues : Java.Lang.Object
    {
        public TransitionValues(View view)
        {
            View = view;
        }

        public View View { get; }

        public IDictionary<string, object> Values { get; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// A transition over its target views: start values are captured when it begins; on the main
    /// loop the end values are captured, the animator made by CreateAnimator runs to its end, and
    /// the listeners hear start and end.
    /// </summary>
    public class Transition : Java.Lang.Object
    {
        private readonly List<ITransitionListener> _listeners = new List<ITransitionListener>();
        internal readonly List<View> Targets = new List<View>();

        public Transition()
        {
        }

        public Transition(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public long Duration { get; private set; } = -1;

        public virtual void CaptureStartValues(TransitionValues transitionValues)
        {
        }

        public virtual void CaptureEndValues(TransitionValues transitionValues)
        {
        }

        public virtual Android.Animation.Animator CreateAnimator(ViewGroup sceneRoot, TransitionValues startValues, TransitionValues endValues) => null;

        public Transition AddTarget(View target)
        {
            Targets.Add(target);
            return this;
        }

        /// <summary>
        /// Ignored in this stub, so an excluded view still gets its values captured and its
        /// animator run; AndroidX leaves excluded views and ids out of the transition.
        /// </summary>
        public Transition ExcludeTarget(View target, bool exclude) => this;

        public Transition ExcludeTarget(int targetId, bool exclude) => this;

        public Transition SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        public Transition AddListener(ITransitionListener listener)
        {
            _listeners.Add(listener);
            return this;
        }

        public Transition RemoveListener(ITransitionListener listener)
        {
            _listeners.Remove(listener);
            return this;
        }

        internal virtual IEnumerable<Transition> Leaves() => new[] { this };

        internal void Run(ViewGroup sceneRoot)
        {
            var started = Leaves().SelectMany(t => t.Targets.Select(v => (Transition: t, Start: Capture(t, v, true)))).ToList();
            foreach (var listener in _listeners.ToList())
            {
                listener.OnTransitionStart(this);
            }
            Looper.Post(() =>
            {
                foreach (var item in started)
                {
                    var end = Capture(item.Transition, item.Start.View, false);
                    item.Transition.CreateAnimator(sceneRoot, item.Start, end)?.Start();
                }
                foreach (var listener in _listeners.ToList())
                {
                    listener.OnTransitionEnd(this);
                }
            });
        }

        private static TransitionValues Capture(Transition transition, View view, bool start)
        {
            var values = new TransitionValues(view);
            if (start)
            {
                transition.CaptureStartValues(values);
            }
            else
            {
                transition.CaptureEndValues(values);
            }
            return values;
        }

        public interface ITransitionListener : Android.Runtime.IJavaObject
        {
            void OnTransitionCancel(Transition transition);

            void OnTransitionEnd(Transition transition);

            void OnTransitionPause(Transition transition);

            void OnTransitionResume(Transition transition);

            void OnTransitionStart(Transition transition);
        }
    }

    public class TransitionSet : Transition
    {
        private readonly List<Transition> _transitions = new List<Transition>();

        public TransitionSet AddTransition(Transition transition)
        {
            _transitions.Add(transition);
            return this;
        }

        public new TransitionSet SetDuration(long duration)
        {
            // Only the set's own Duration changes here, the child transitions keep theirs;
            // AndroidX's TransitionSet passes its duration on to every child transition.
            base.SetDuration(duration);
            return this;
        }

        public new TransitionSet AddListener(ITransitionListener listener)
        {
            base.AddListener(listener);
            return this;
        }

        public new TransitionSet RemoveListener(ITransitionListener listener)
        {
            base.RemoveListener(listener);
            return this;
        }

        internal override IEnumerable<Transition> Leaves() => _transitions.SelectMany(t => t.Leaves());
    }

    /// <summary>
    /// Holds no child transitions in this stub, so it captures and animates nothing and only its
    /// listeners hear start and end; AndroidX's AutoTransition fades out, moves and fades in the
    /// changed views.
    /// </summary>
    public class AutoTransition : TransitionSet
    {
    }

    public static class TransitionManager
    {
        public static void BeginDelayedTransition(ViewGroup sceneRoot) => BeginDelayedTransition(sceneRoot, new AutoTransition());

        public static void BeginDelayedTransition(ViewGroup sceneRoot, Transition transition) => transition.Run(sceneRoot);
    }
}

namespace AndroidX.Transition
{
    internal static class NamespaceMarker
    {
    }
}

namespace AndroidX.ViewPager.Widget
{
    /// <summary>
    /// Supplies a ViewPager's pages.
    /// </summary>
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;

        internal abstract void Populate(ViewPager pager, int position);
    }

    /// <summary>
    /// Shows one page; the pages within OffscreenPageLimit of the current one are made at once.
    /// Setting CurrentItem (as a swipe or a tab tap does) tells the page change listeners.
    /// </summary>
    public class ViewPager : ViewGroup
    {
        private readonly List<IOnPageChangeListener> _listeners = new List<IOnPageChangeListener>();
        private PagerAdapter _adapter;
        private int _currentItem;

        public ViewPager(Context context) : base(context)
        {
        }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Any value is kept in this stub, and 0 or less leaves only the current page made;
        /// Android's ViewPager uses 1 for a limit below 1.
        /// </summary>
        public int OffscreenPageLimit { get; set; } = 1;

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                _currentItem = 0;
                Populate();
            }
        }

        public int CurrentItem
        {
            get => _currentItem;
            set
            {
                var item = Math.Max(0, Math.Min((_adapter?.Count ?? 1) - 1, value));
                if (item == _currentItem)
                {
                    return;
                }
                _currentItem = item;
                Populate();
                foreach (var listener in _listeners.ToList())
                {
                    listener.OnPageSelected(item);
                }
            }
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener) => _listeners.Add(listener);

        private void Populate()
        {
            for (var position = Math.Max(0, _currentItem - OffscreenPageLimit); position < Math.Min(_adapter?.Count ?? 0, _currentItem + OffscreenPageLimit + 1); position++)
            {
                _adapter.Populate(this, position);
            }
        }

        public interface IOnPageChangeListener : Android.Runtime.IJavaObject
        {
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);

            void OnPageScrollStateChanged(int state);

            void OnPageSelected(int position);
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id);

        public static Drawable GetDrawable(Context context, int id) => context.GetDrawable(id);

        /// <summary>
        /// Every permission is granted on the stand-in.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission) => Permission.Granted;
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;

        /// <summary>
        /// Every permission is granted; the activity hears it on the main loop.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            Looper.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Permission.Granted).ToArray()));
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        /// <summary>
        /// Always true in this stub; on a device this follows the user's notification setting for
        /// the app.
        /// </summary>
        public bool AreNotificationsEnabled() => true;
    }
}

namespace AndroidX.Core.OS
{
    public class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; private set; }

        public void Cancel() => IsCanceled = true;
    }
}

namespace AndroidX.Core.Hardware.Fingerprint
{
    /// <summary>
    /// The fingerprint sensor: hardware present with a finger enrolled. Authenticate waits for a
    /// test to call Touch, which reports success or failure to the waiting callback on the main
    /// loop (unless the scan was cancelled).
    /// </summary>
    public class FingerprintManagerCompat : Java.Lang.Object
    {
        private static (AuthenticationCallback Callback, AndroidX.Core.OS.CancellationSignal Cancel)? _waiting;

        public static FingerprintManagerCompat From(Context context) => new FingerprintManagerCompat();

        public bool IsHardwareDetected => true;

        public bool HasEnrolledFingerprints => true;

        /// <summary>
        /// crypto, flags and handler are ignored in this stub and results always come on the main
        /// loop; AndroidX posts them to the given handler when one is passed.
        /// </summary>
        public void Authenticate(CryptoObject crypto, int flags, AndroidX.Core.OS.CancellationSignal cancel, AuthenticationCallback callback, Handler handler) =>
            _waiting = (callback, cancel);

        /// <summary>
        /// A finger on the sensor: recognised or not. Returns whether a scan was waiting.
        /// </summary>
        public static bool Touch(bool recognised)
        {
            if (_waiting is not { } waiting || waiting.Cancel?.IsCanceled == true)
            {
                return false;
            }
            if (recognised)
            {
                _waiting = null;
                Looper.Post(() => waiting.Callback.OnAuthenticationSucceeded(new AuthenticationResult()));
            }
            else
            {
                Looper.Post(() => waiting.Callback.OnAuthenticationFailed());
            }
            return true;
        }

        public class CryptoObject : Java.Lang.Object
        {
        }

        public class AuthenticationResult : Java.Lang.Object
        {
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }

            public virtual void OnAuthenticationError(int errMsgId, Java.Lang.ICharSequence errString)
            {
            }

            public virtual void OnAuthenticationHelp(int helpMsgId, Java.Lang.ICharSequence helpString)
            {
            }
        }
    }
}

namespace AndroidX.Core.Widget
{
    internal static class NamespaceMarker
    {
    }
}

namespace AndroidX.Core.Graphics
{
    internal static class NamespaceMarker
    {
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatCheckBox : CheckBox
    {
        public AppCompatCheckBox(Context context) : base(context)
        {
        }

        public AppCompatCheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace AndroidX.AppCompat.View.Menu
{
    public class ActionMenuItemView : TextView
    {
        public ActionMenuItemView(Context context) : base(context)
        {
        }

        public ActionMenuItemView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
