// Stand-in for the Android host: the Material Components library (Google.Android.Material.*):
// bottom navigation, floating action button, snackbar, tabs and text input fields.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.BottomNavigation
{
    /// <summary>
    /// Setting SelectedItemId (as a tap on an item does) selects the item and raises
    /// NavigationItemSelected.
    /// </summary>
    public class BottomNavigationView : FrameLayout
    {
        private int _selectedItemId;

        public BottomNavigationView(Context context) : base(context)
        {
        }

        public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public IMenu Menu { get; } = new Menu();

        public int SelectedItemId
        {
            get => _selectedItemId;
            set
            {
                _selectedItemId = value;
                // The id is stored and the event raised even when the menu has no item with that
                // id, with a null Item, and Handled is never read; in Material Components an id
                // with no menu item changes nothing.
                NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(true, Menu.FindItem(value)));
            }
        }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }

            public IMenuItem Item { get; }
        }
    }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context)
        {
        }

        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace Google.Android.Material.Snackbar
{
    /// <summary>
    /// A snackbar: its View holds the text (id snackbar_text) and the action button (id
    /// snackbar_action) from the app's Resource.Id. Show logs it and adds it to Shown; Dismiss
    /// (or a click on the action) takes it away.
    /// </summary>
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;

        private readonly Button _action;

        private Snackbar(View parent, string text)
        {
            var context = parent.Context;
            var view = new LinearLayout(context);
            view.AddView(new TextView(context) { Id = ResourceTable.Id("id", "snackbar_text"), Text = text });
            _action = new Button(context) { Id = ResourceTable.Id("id", "snackbar_action"), Visibility = ViewStates.Gone };
            view.AddView(_action);
            View = view;
            Text = text;
        }

        /// <summary>
        /// The snackbars on screen now, oldest first.
        /// </summary>
        public static List<Snackbar> Shown { get; } = new List<Snackbar>();

        public View View { get; }

        public string Text { get; }

        public bool IsShownOrQueued => Shown.Contains(this);

        /// <summary>
        /// Duration is ignored. The snackbar stays in Shown until Dismiss is called or its action
        /// is clicked, while Material Components hides it when the duration ends.
        /// </summary>
        public static Snackbar Make(View view, string text, int duration) => new Snackbar(view, text);

        public Snackbar SetAction(string text, Action<View> clickHandler)
        {
            _action.Text = text;
            _action.Visibility = ViewStates.Visible;
            _action.Click += (s, e) =>
            {
                clickHandler(_action);
                Dismiss();
            };
            return this;
        }

        public void Show()
        {
            if (!Shown.Contains(this))
            {
                Shown.Add(this);
                Log.Info("Snackbar", "show: " + Text.Replace("\n", " "));
            }
        }

        public void Dismiss()
        {
            if (Shown.Remove(this))
            {
                Log.Info("Snackbar", "dismiss: " + Text.Replace("\n", " "));
            }
        }
    }
}

namespace Google.Android.Material.Tabs
{
    /// <summary>
    /// Tabs for a ViewPager's pages, titled by its adapter; selecting a tab shows its page.
    /// </summary>
    public class TabLayout : FrameLayout
    {
        private readonly List<Tab> _tabs = new List<Tab>();

        public TabLayout(Context context) : base(context)
        {
        }

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int TabCount => _tabs.Count;

        public Tab GetTabAt(int index) => index >= 0 && index < _tabs.Count ? _tabs[index] : null;

        /// <summary>
        /// Both colour setters do nothing here.
        /// </summary>
        public void SetTabTextColors(int normalColor, int selectedColor)
        {
        }

        public void SetSelectedTabIndicatorColor(int color)
        {
        }

        /// <summary>
        /// The tabs are built once from the adapter as it is now. Unlike Material Components, no
        /// observer is registered, so later adapter changes or page swipes do not update the tabs.
        /// </summary>
        public void SetupWithViewPager(AndroidX.ViewPager.Widget.ViewPager viewPager)
        {
            _tabs.Clear();
            for (var i = 0; i < (viewPager.Adapter?.Count ?? 0); i++)
            {
                _tabs.Add(new Tab(viewPager, i, viewPager.Adapter.GetPageTitleFormatted(i)?.ToString()));
            }
        }

        public class Tab : Java.Lang.Object
        {
            private readonly AndroidX.ViewPager.Widget.ViewPager _pager;

            internal Tab(AndroidX.ViewPager.Widget.ViewPager pager, int position, string text)
            {
                _pager = pager;
                Position = position;
                Text = text;
            }

            public int Position { get; }

            public string Text { get; }

            public void Select() => _pager.CurrentItem = Position;
        }
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputEditText : EditText
    {
        public TextInputEditText(Context context) : base(context)
        {
        }

        public TextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TextInputEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected TextInputEditText(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    /// <summary>
    /// Wraps a text field; EditText is the first EditText inside it.
    /// </summary>
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context)
        {
        }

        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public EditText EditText => Find(this);

        private static EditText Find(ViewGroup group)
        {
            for (var i = 0; i < group.ChildCount; i++)
            {
                var child = group.GetChildAt(i);
                var found = child as EditText ?? (child is ViewGroup inner ? Find(inner) : null);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
