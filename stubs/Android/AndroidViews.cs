// Stand-in for the Android host: Android.Views (View, ViewGroup, the layout inflater that builds
// view trees from the app's Resources/layout/*.xml, Window, Display, key and touch events, menus),
// Android.Views.Animations (animations end at once) and Android.Views.InputMethods (the soft
// keyboard, which only logs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using AndroidX.Fragment.App;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        Center = 17
    }

    public enum FocusSearchDirection
    {
        Down = 130
    }

    public enum FlowDirection
    {
        LeftToRight,
        RightToLeft
    }

    public enum SoftInput
    {
        AdjustPan = 32
    }

    public enum Keycode
    {
        Back = 4
    }

    /// <summary>
    /// The keyboard's action key (Android.Views.InputMethods on a device; here where the app's
    /// custom views find it).
    /// </summary>
    public enum ImeAction
    {
        Done = 6
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    public static class WindowManagerLayoutParams
    {
        public const int WrapContent = -2;
    }

    public interface IViewParent : Android.Runtime.IJavaObject
    {
    }

    /// <summary>
    /// A view: keeps its state and raises its events; it is not drawn. PerformClick raises Click
    /// whether or not the view is enabled, as on a device, so a test checks Enabled first.
    /// </summary>
    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        private static readonly IBinder WindowBinder = new Binder();
        private static View _focused;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context)
        {
        }

        protected View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Context Context { get; }

        public Resources Resources => Context.Resources;

        public int Id { get; set; } = NoId;

        public Java.Lang.Object Tag { get; set; }

        private ViewStates _visibility;

        /// <summary>
        /// Showing a view lays out the lists inside it that were waiting to be shown.
        /// </summary>
        public virtual ViewStates Visibility
        {
            get => _visibility;
            set
            {
                _visibility = value;
                if (value == ViewStates.Visible)
                    AndroidX.RecyclerView.Widget.RecyclerView.LayoutPending(this);
            }
        }

        /// <summary>
        /// Visible, and so is every ancestor.
        /// </summary>
        public bool IsShown => Visibility == ViewStates.Visible && (!(Parent is View parent) || parent.IsShown);

        public virtual bool Enabled { get; set; } = true;

        public bool Clickable { get; set; }

        public bool Focusable { get; set; }

        public bool Pressed { get; set; }

        public float Alpha { get; set; } = 1f;

        public float Rotation { get; set; }

        public Drawable Background { get; set; }

        public Color BackgroundColor { get; private set; }

        public IViewParent Parent { get; internal set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int MeasuredWidth { get; private set; }

        public int MeasuredHeight { get; private set; }

        public int MinimumHeight { get; private set; }

        public Android.Views.Animations.Animation Animation { get; private set; }

        /// <summary>
        /// The window's token; every view is in the one window here.
        /// </summary>
        public IBinder WindowToken => WindowBinder;

        public virtual bool HasFocus => _focused != null && (_focused == this || _focused.IsDescendantOf(this));

        public event EventHandler Click;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        internal bool IsDescendantOf(View ancestor)
        {
            for (var p = Parent as View; p != null; p = p.Parent as View)
            {
                if (p == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Raises Click; returns whether anyone listens.
        /// </summary>
        public virtual bool PerformClick()
        {
            var click = Click;
            click?.Invoke(this, EventArgs.Empty);
            return click != null;
        }

        /// <summary>
        /// Only a focusable view takes focus; the view that had it is told first.
        /// </summary>
        public bool RequestFocus()
        {
            // Unlike Android, which also refuses focus to a hidden view, only Focusable is checked
            // here, and one static field tracks focus for every view.
            if (!Focusable)
            {
                return false;
            }
            if (_focused == this)
            {
                return true;
            }
            var old = _focused;
            _focused = this;
            old?.OnFocusChanged(false, FocusSearchDirection.Down, null);
            if (_focused == this)
            {
                OnFocusChanged(true, FocusSearchDirection.Down, null);
            }
            return _focused == this;
        }

        public void ClearFocus()
        {
            if (_focused == this)
            {
                _focused = null;
                OnFocusChanged(false, FocusSearchDirection.Down, null);
            }
        }

        protected virtual void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            FocusChange?.Invoke(this, new FocusChangeEventArgs(gainFocus));
        }

        protected virtual void OnFinishInflate()
        {
        }

        internal void FinishInflate() => OnFinishInflate();

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        /// <summary>
        /// Only OnDraw runs; Android's Draw also paints the background and dispatches drawing to
        /// children.
        /// </summary>
        public void Draw(Canvas canvas) => OnDraw(canvas);

        /// <summary>
        /// Always false, unlike Android, whose default handler consumes touches on a clickable,
        /// enabled view and raises Click on release.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        public virtual bool OnKeyPreIme(Keycode keyCode, KeyEvent e) => false;

        public void RequestLayout()
        {
        }

        public void BuildDrawingCache()
        {
        }

        /// <summary>
        /// A measure spec's size is taken as the measured size; an unspecified one (0) gives a
        /// nominal 48 dp.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Unlike Android, the mode bits are dropped and no OnMeasure runs; with density 2, an
            // unspecified spec gives 96 pixels.
            var nominal = (int)(48 * Resources.DisplayMetrics.Density);
            MeasuredWidth = (widthMeasureSpec & 0x3fffffff) > 0 ? widthMeasureSpec & 0x3fffffff : nominal;
            MeasuredHeight = (heightMeasureSpec & 0x3fffffff) > 0 ? heightMeasureSpec & 0x3fffffff : nominal;
        }

        /// <summary>
        /// No OnLayout runs and children are not laid out, unlike Android; Layout(10, 0, 110, 50)
        /// just gives 100 by 50.
        /// </summary>
        public void Layout(int l, int t, int r, int b)
        {
            Width = r - l;
            Height = b - t;
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void SetBackgroundColor(Color color) => BackgroundColor = color;

        public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;

        public bool Post(Action action)
        {
            Looper.Post(action);
            return true;
        }

        /// <summary>
        /// The animation starts now and ends on the main loop (an infinite one runs until
        /// cleared); its listener hears both.
        /// </summary>
        public void StartAnimation(Android.Views.Animations.Animation animation)
        {
            // OnAnimationStart runs synchronously inside this call, whereas Android reports the
            // start on the next drawn frame.
            Animation = animation;
            animation.Start(this);
        }

        /// <summary>
        /// Clearing hides the posted end from the listener, whereas Android's ClearAnimation on a
        /// running animation reports its end.
        /// </summary>
        public void ClearAnimation() => Animation = null;

        public View FindViewById(int id) => FindViewTraversal(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewTraversal(id);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }
    }

    /// <summary>
    /// A view holding children; FindViewById searches the whole subtree, depth first.
    /// </summary>
    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public int IndexOfChild(View child) => _children.IndexOf(child);

        public void AddView(View child) => AddView(child, -1);

        /// <summary>
        /// Inserts the child at the index; -1 adds it last.
        /// </summary>
        public void AddView(View child, int index)
        {
            if (child.Parent != null)
            {
                // Android throws IllegalStateException with this message; here it is an
                // InvalidOperationException.
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            child.LayoutParameters ??= GenerateDefaultLayoutParams();
            child.Parent = this;
            _children.Insert(index < 0 ? _children.Count : index, child);
        }

        public void RemoveView(View view)
        {
            if (_children.Remove(view))
            {
                view.Parent = null;
            }
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children.ToList())
            {
                RemoveView(child);
            }
        }

        /// <summary>
        /// Android's base ViewGroup defaults to plain LayoutParams; here a cast of the default to
        /// MarginLayoutParams succeeds where Android's would fail.
        /// </summary>
        protected virtual LayoutParams GenerateDefaultLayoutParams() => new MarginLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
            {
                return this;
            }
            foreach (var child in _children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }
        }
    }

    /// <summary>
    /// Builds view trees from Resources/layout/&lt;name&gt;.xml: framework views by short name
    /// (Android.Widget, Android.Views, Android.Webkit), any other view by its full C# type name,
    /// created with its (Context, IAttributeSet) constructor. Reads android:id, text, hint,
    /// visibility, checked, enabled, background and src; supports &lt;include&gt;, &lt;merge&gt; and
    /// &lt;fragment class=".."&gt; (added to the inflating fragment's child manager or the
    /// activity's manager). OnFinishInflate runs on each view once its children are in.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private const string AndroidNs = "http://schemas.android.com/apk/res/android";
        private static readonly string[] FrameworkNamespaces = { "Android.Widget.", "Android.Views.", "Android.Webkit." };
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        private readonly Context _context;
        private readonly FragmentManager _fragmentManager;

        internal LayoutInflater(Context context, FragmentManager fragmentManager)
        {
            _context = context;
            _fragmentManager = fragmentManager;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context, (context as FragmentActivity)?.SupportFragmentManager);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>
        /// No layout_width or layout_height is read, and a root that is not attached to is ignored,
        /// whereas Android takes the view's layout params from it.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var element = Load(resource);
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                {
                    throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                }
                AddChildren(element, root);
                return root;
            }
            var view = Create(element);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private static XElement Load(int resource)
        {
            var name = ResourceTable.Name("Layout", resource);
            var path = name == null ? null : System.IO.Path.Combine(ResourceTable.Root, "layout", name + ".xml");
            if (path == null || !File.Exists(path))
            {
                throw new InflateException($"Layout #0x{resource:x} ({name ?? "unknown"}) not found under {ResourceTable.Root}/layout");
            }
            return XElement.Load(path);
        }

        private View Create(XElement element)
        {
            var name = element.Name.LocalName;
            if (name == "include")
            {
                // Android's include can also override visibility and layout attributes; only
                // android:id is copied onto the included root here.
                var included = Create(Load(ResourceId((string)element.Attribute("layout"))));
                var includeId = (string)element.Attribute(XName.Get("id", AndroidNs));
                if (includeId != null)
                {
                    included.Id = ResourceId(includeId);
                }
                return included;
            }
            if (name == "fragment")
            {
                return CreateFragment(element);
            }
            View view;
            try
            {
                view = (View)Activator.CreateInstance(FindType(name), _context, new XmlAttributeSet(element));
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                throw new InflateException($"Binary XML: Error inflating class {name}: {e.InnerException?.Message}", e.InnerException);
            }
            Apply(view, element);
            if (view is ViewGroup group)
            {
                AddChildren(element, group);
            }
            view.FinishInflate();
            return view;
        }

        private void AddChildren(XElement element, ViewGroup parent)
        {
            // A requestFocus element is skipped without effect, whereas Android gives its parent
            // focus.
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName == "merge")
                {
                    AddChildren(child, parent);
                }
                else if (child.Name.LocalName == "include" && Load(ResourceId((string)child.Attribute("layout"))) is { } included && included.Name.LocalName == "merge")
                {
                    AddChildren(included, parent);
                }
                else if (child.Name.LocalName != "requestFocus")
                {
                    parent.AddView(Create(child));
                }
            }
        }

        private View CreateFragment(XElement element)
        {
            var className = (string)element.Attribute("class") ?? (string)element.Attribute(XName.Get("name", AndroidNs));
            // Android returns the fragment's own view carrying the tag's id; here a FrameLayout
            // with that id stands in as the fragment's container.
            var container = new Android.Widget.FrameLayout(_context) { Id = ResourceId((string)element.Attribute(XName.Get("id", AndroidNs))) };
            var fragment = (Fragment)Activator.CreateInstance(FindType(className));
            if (_fragmentManager == null)
            {
                throw new InflateException($"<fragment class=\"{className}\"> needs a FragmentActivity or a fragment's inflater");
            }
            _fragmentManager.AddFromLayout(fragment, container);
            return container;
        }

        private void Apply(View view, XElement element)
        {
            foreach (var attribute in element.Attributes().Where(a => a.Name.NamespaceName == AndroidNs))
            {
                var value = attribute.Value;
                switch (attribute.Name.LocalName)
                {
                    case "id":
                        view.Id = ResourceId(value);
                        break;
                    case "text" when view is Android.Widget.TextView text:
                        text.Text = _context.Resources.Resolve(value);
                        break;
                    case "hint" when view is Android.Widget.TextView hint:
                        hint.Hint = _context.Resources.Resolve(value);
                        break;
                    case "visibility":
                        view.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
                        break;
                    case "checked" when view is Android.Widget.CompoundButton compound:
                        compound.Checked = value == "true";
                        break;
                    case "enabled":
                        view.Enabled = value != "false";
                        break;
                    case "alpha":
                        view.Alpha = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case "background":
                        // Only the text after the slash is kept: "@drawable/card" becomes "card",
                        // and "#FF0000", having no slash, stays whole; Android resolves the
                        // resource or color.
                        view.Background = new Drawable(value.Substring(value.IndexOf('/') + 1));
                        break;
                    case "src" when view is Android.Widget.ImageView image:
                        image.SetImageDrawable(new Drawable(value.Substring(value.IndexOf('/') + 1)));
                        break;
                }
            }
        }

        /// <summary>
        /// "@+id/name", "@id/name", "@layout/name": the app's Resource field of that name (an id
        /// the app does not declare gets NoId).
        /// </summary>
        private static int ResourceId(string reference)
        {
            var slash = reference.IndexOf('/');
            var kind = reference.Substring(reference.StartsWith("@+") ? 2 : 1, slash - (reference.StartsWith("@+") ? 2 : 1));
            var id = ResourceTable.Id(kind, reference.Substring(slash + 1));
            // "@+id/title" starts after two characters, so kind is "id" and name "title"; unlike
            // Android, an id the app does not declare yields NoId.
            return id == 0 && kind == "id" ? View.NoId : id;
        }

        private static Type FindType(string name)
        {
            lock (Types)
            {
                if (Types.TryGetValue(name, out var cached))
                {
                    return cached;
                }
                var candidates = name.Contains('.') ? new[] { name } : FrameworkNamespaces.Select(ns => ns + name).ToArray();
                var types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
                {
                    try
                    {
                        return a.GetTypes();
                    }
                    catch (System.Reflection.ReflectionTypeLoadException e)
                    {
                        return e.Types.Where(t => t != null).ToArray();
                    }
                }).ToList();
                // An exact match is tried first, then a case-insensitive one, which Android's
                // case-sensitive class loading would not allow.
                var type = candidates.Select(c => types.FirstOrDefault(t => t.FullName == c) ?? types.FirstOrDefault(t => string.Equals(t.FullName, c, StringComparison.OrdinalIgnoreCase))).FirstOrDefault(t => t != null);
                if (type == null)
                {
                    throw new InflateException($"Binary XML: Error inflating class {name}");
                }
                return Types[name] = type;
            }
        }

        private sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
        {
            public XmlAttributeSet(XElement element)
            {
                Element = element;
            }

            public XElement Element { get; }
        }
    }

    public class InflateException : Exception
    {
        public InflateException(string message, Exception cause = null) : base(message, cause)
        {
        }
    }

    /// <summary>
    /// A window: its decor view (id Android.Resource.Id.Content) holds the content view.
    /// </summary>
    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new Android.Widget.FrameLayout(context) { Id = Android.Resource.Id.Content };
        }

        public ViewGroup DecorView { get; }

        public IWindowManager WindowManager { get; } = new WindowManagerImpl();

        public SoftInput SoftInputMode { get; private set; }

        public void SetContentView(View view)
        {
            DecorView.RemoveAllViews();
            DecorView.AddView(view);
        }

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;

        /// <summary>
        /// Window size and gravity are ignored here, unlike Android, which applies them to the
        /// window's attributes.
        /// </summary>
        public void SetLayout(int width, int height)
        {
        }

        public void SetGravity(GravityFlags gravity)
        {
        }

        private sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
        }
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    /// <summary>
    /// The stand-in screen (see DisplayMetrics).
    /// </summary>
    public class Display : Java.Lang.Object
    {
        public void GetSize(Point outSize)
        {
            var metrics = new DisplayMetrics();
            outSize.X = metrics.WidthPixels;
            outSize.Y = metrics.HeightPixels;
        }

        public void GetMetrics(DisplayMetrics outMetrics)
        {
            var metrics = new DisplayMetrics();
            outMetrics.Density = metrics.Density;
            outMetrics.WidthPixels = metrics.WidthPixels;
            outMetrics.HeightPixels = metrics.HeightPixels;
        }
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }
    }

    public class MotionEvent : Java.Lang.Object
    {
        private float _x;
        private float _y;

        public MotionEvent(float x, float y)
        {
            _x = x;
            _y = y;
        }

        public float GetX() => _x;

        public float GetY() => _y;

        public void SetLocation(float x, float y)
        {
            _x = x;
            _y = y;
        }
    }

    public interface IMenu : Android.Runtime.IJavaObject
    {
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }

        string Title { get; }

        IMenuItem SetTitle(string title);

        IMenuItem SetIcon(Drawable icon);
    }

    /// <summary>
    /// A menu of items by id. The stand-in has no menu XML, so an item is made the first time its
    /// id is looked up or selected.
    /// </summary>
    public class Menu : Java.Lang.Object, IMenu
    {
        private readonly Dictionary<int, Item> _items = new Dictionary<int, Item>();

        public IMenuItem FindItem(int id)
        {
            // Android's FindItem returns null for an id not in the menu; this lookup never returns
            // null.
            if (!_items.TryGetValue(id, out var item))
            {
                _items[id] = item = new Item(id);
            }
            return item;
        }

        private sealed class Item : Java.Lang.Object, IMenuItem
        {
            public Item(int id)
            {
                ItemId = id;
            }

            public int ItemId { get; }

            public string Title { get; private set; }

            public Drawable Icon { get; private set; }

            public IMenuItem SetTitle(string title)
            {
                Title = title;
                return this;
            }

            public IMenuItem SetIcon(Drawable icon)
            {
                Icon = icon;
                return this;
            }
        }
    }
}

namespace Android.Views.Animations
{
    /// <summary>
    /// An animation: it starts at once and ends on the main loop; with RepeatCount Infinite it
    /// never ends.
    /// </summary>
    public class Animation : Java.Lang.Object
    {
        public const int Infinite = -1;

        private IAnimationListener _listener;

        internal Animation(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public int RepeatCount { get; set; }

        public void SetAnimationListener(IAnimationListener listener) => _listener = listener;

        internal void Start(View view)
        {
            _listener?.OnAnimationStart(this);
            // OnAnimationRepeat is never called, and a finite RepeatCount above zero still ends
            // after one pass of the loop.
            if (RepeatCount != Infinite)
            {
                Looper.Post(() =>
                {
                    if (view.Animation == this)
                    {
                        _listener?.OnAnimationEnd(this);
                    }
                });
            }
        }

        public interface IAnimationListener : Android.Runtime.IJavaObject
        {
            void OnAnimationEnd(Animation animation);

            void OnAnimationRepeat(Animation animation);

            void OnAnimationStart(Animation animation);
        }
    }

    public static class AnimationUtils
    {
        public static Animation LoadAnimation(Context context, int id)
        {
            var name = ResourceTable.Name("Animation", id);
            if (name == null)
            {
                throw new Resources.NotFoundException(id, "anim", null);
            }
            // No animation XML is read, so duration, repeat count and other settings keep their
            // defaults rather than the resource's values.
            return new Animation(name);
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ShowFlags
    {
        Implicit = 1
    }

    public enum HideSoftInputFlags
    {
        None = 0
    }

    /// <summary>
    /// The soft keyboard: it only remembers whether it is shown.
    /// </summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public static bool KeyboardShown { get; private set; }

        /// <summary>
        /// The view and flags are ignored and the result is always true; Android returns false when
        /// the view is not the one the input method serves.
        /// </summary>
        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            KeyboardShown = true;
            return true;
        }

        /// <summary>
        /// The token is ignored; Android returns false when it does not match the served view's
        /// window.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            KeyboardShown = false;
            return true;
        }
    }
}
