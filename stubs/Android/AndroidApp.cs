// Stand-in for the Android host: Android.App (ActivityThread, which launches activities and keeps
// the screens a test can reach; Activity and its lifecycle; Application; Dialog, AlertDialog and
// the date/time pickers; notifications) and AndroidX.AppCompat.App (AppCompatActivity, the
// AppCompat AlertDialog).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    /// <summary>
    /// The stand-in host: launches activities on the calling (main) thread and records what a
    /// user would see. A test reaches the activity through CurrentActivity, its fragments through
    /// SupportFragmentManager, the open dialogs through Dialogs and the intents sent to other apps
    /// through StartedIntents.
    /// </summary>
    public static class ActivityThread
    {
        private static (Action<int, Result, Intent> Deliver, int RequestCode)? _pendingResult;

        public static Activity CurrentActivity { get; private set; }

        /// <summary>
        /// Dialogs showing now, oldest first.
        /// </summary>
        public static List<Dialog> Dialogs { get; } = new List<Dialog>();

        /// <summary>
        /// Intents for other apps (dialer, browser, maps, store, place picker), oldest first.
        /// </summary>
        public static List<Intent> StartedIntents { get; } = new List<Intent>();

        /// <summary>
        /// Texts of the toasts shown, oldest first.
        /// </summary>
        public static List<string> Toasts { get; } = new List<string>();

        public static T Launch<T>() where T : Activity, new() => (T)Launch(typeof(T));

        /// <summary>
        /// Creates the activity and runs OnCreate, OnStart and OnResume; work they post runs on the
        /// next RunPending.
        /// </summary>
        public static Activity Launch(Type activityType)
        {
            Looper.PrepareMainLooper();
            Application.Context ??= new Application();
            return Launch((Activity)Activator.CreateInstance(activityType));
        }

        internal static Activity Launch(Activity activity)
        {
            var activityType = activity.GetType();
            Log.Info("ActivityManager", "START u0 {cmp=" + activityType.FullName + "}");
            CurrentActivity = activity;
            activity.MoveTo(Activity.Resumed);
            Log.Info("ActivityManager", "Displayed " + activityType.FullName);
            return activity;
        }

        /// <summary>
        /// A screen started over another hands its result to it, and that one is resumed.
        /// </summary>
        internal static void Finished(Activity activity)
        {
            Log.Info("ActivityManager", "Finished " + activity.GetType().FullName);
            if (CurrentActivity == activity)
            {
                CurrentActivity = activity.Caller;
            }
            if (activity.Caller is { } caller)
            {
                FinishStartedActivity(activity.ResultCode, activity.ResultData);
                Looper.Post(() => caller.MoveTo(Activity.Resumed));
            }
        }

        /// <summary>
        /// A screen of this process (a library's activity) is launched over the current one, which
        /// is paused meanwhile; any other intent is for another app.
        /// </summary>
        internal static void StartExternal(Intent intent, Action<int, Result, Intent> deliver, int requestCode)
        {
            _pendingResult = deliver == null ? null : (deliver, requestCode);
            if (intent.ActivityType != null)
            {
                var started = (Activity)Activator.CreateInstance(intent.ActivityType);
                started.Caller = CurrentActivity;
                Looper.Post(() =>
                {
                    started.Caller?.MoveTo(Activity.Started);
                    Launch(started);
                });
                return;
            }
            Log.Info("ActivityManager", "START u0 {" + intent + "}" + (deliver != null ? " for result " + requestCode : ""));
            StartedIntents.Add(intent);
        }

        /// <summary>
        /// Ends the screen last started for a result (the place picker, ...) and hands its result
        /// to whoever started it, on the main loop.
        /// </summary>
        public static void FinishStartedActivity(Result resultCode, Intent data)
        {
            if (_pendingResult is { } pending)
            {
                _pendingResult = null;
                Looper.Post(() => pending.Deliver(pending.RequestCode, resultCode, data));
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }

        public string Theme { get; set; }
    }

    public class Application : Context
    {
        /// <summary>
        /// The application context: it exists as soon as the process does.
        /// </summary>
        private static Context _context;

        public static Context Context { get => _context ??= new Application(); internal set => _context = value; }

        /// <summary>
        /// Posts to the stand-in's main loop.
        /// </summary>
        public static System.Threading.SynchronizationContext SynchronizationContext => Looper.SynchronizationContext;
    }

    /// <summary>
    /// An activity: its window holds the content view; the lifecycle is run by ActivityThread in
    /// Android's order.
    /// </summary>
    public class Activity : Context
    {
        internal const int Destroyed = -1;
        internal const int Initialized = 0;
        internal const int Created = 2;
        internal const int Started = 3;
        internal const int Resumed = 4;

        internal int State = Initialized;

        /// <summary>
        /// Non-null when this instance replaces one that Recreate destroyed.
        /// </summary>
        internal Bundle SavedState;

        /// <summary>
        /// The activity this one was started over; it gets the result when this one finishes.
        /// </summary>
        internal Activity Caller;

        internal Result ResultCode = Result.Canceled;

        internal Intent ResultData;

        public Activity()
        {
            Window = new Window(this);
        }

        public Window Window { get; }

        public IWindowManager WindowManager => Window.WindowManager;

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public bool IsFinishing { get; private set; }

        public void SetContentView(int layoutResID) => Window.SetContentView(LayoutInflater.Inflate(layoutResID, null));

        public void SetContentView(View view) => Window.SetContentView(view);

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        /// <summary>
        /// Runs at once on the main thread; from another thread it is posted to the main loop.
        /// </summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.IsMainThread)
            {
                action();
            }
            else
            {
                Looper.Post(action);
            }
        }

        public void StartActivityForResult(Intent intent, int requestCode) =>
            ActivityThread.StartExternal(intent, (code, result, data) => OnActivityResult(code, result, data), requestCode);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>
        /// The system back key: the default finishes the activity.
        /// </summary>
        public virtual void OnBackPressed() => Finish();

        public virtual void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            Looper.Post(() =>
            {
                MoveTo(Destroyed);
                ActivityThread.Finished(this);
            });
        }

        /// <summary>
        /// Destroys this instance and launches a new one of the same type, which gets a saved
        /// state and this one's fragments back (as a configuration change does).
        /// </summary>
        public virtual void Recreate()
        {
            Looper.Post(() =>
            {
                var next = (Activity)Activator.CreateInstance(GetType());
                next.SavedState = new Bundle();
                MoveTo(Destroyed);
                HandOver(next);
                ActivityThread.Launch(next);
            });
        }

        internal virtual void HandOver(Activity next)
        {
        }

        /// <summary>
        /// Steps the lifecycle up or down to the given state, calling each callback in order.
        /// </summary>
        internal void MoveTo(int target)
        {
            while (State < target && State != Destroyed)
            {
                switch (State)
                {
                    case Initialized:
                        OnCreate(SavedState);
                        State = Created;
                        break;
                    case Created:
                        OnStart();
                        State = Started;
                        break;
                    default:
                        OnResume();
                        State = Resumed;
                        break;
                }
                OnStateChanged();
            }
            while (State > target && State > Initialized)
            {
                switch (State)
                {
                    case Resumed:
                        State = Started;
                        OnStateChanged();
                        OnPause();
                        break;
                    case Started:
                        State = Created;
                        OnStateChanged();
                        OnStop();
                        break;
                    default:
                        State = Destroyed;
                        OnStateChanged();
                        OnDestroy();
                        break;
                }
            }
        }

        /// <summary>
        /// Lets the fragment host follow the activity's state.
        /// </summary>
        internal virtual void OnStateChanged()
        {
        }
    }

    /// <summary>
    /// A dialog window. Show adds it to ActivityThread.Dialogs and logs it; Dismiss removes it.
    /// </summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private bool _cancelable = true;
        private IDialogInterfaceOnDismissListener _dismissListener;
        private IDialogInterfaceOnKeyListener _keyListener;

        public Dialog(Context context)
        {
            Context = context;
            Window = new Window(context);
        }

        public Context Context { get; }

        public Window Window { get; }

        public bool IsShowing { get; private set; }

        public string Title { get; private set; }

        /// <summary>
        /// A DialogFragment's dialog: the fragment's own log line stands for it.
        /// </summary>
        internal bool Owned { get; set; }

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        public void SetContentView(View view) => Window.SetContentView(view);

        public void SetContentView(int layoutResID) => Window.SetContentView(LayoutInflater.From(Context).Inflate(layoutResID, null));

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        public void SetCancelable(bool flag) => _cancelable = flag;

        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public virtual void SetTitle(string title) => Title = title;

        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => _dismissListener = listener;

        public void SetOnKeyListener(IDialogInterfaceOnKeyListener listener) => _keyListener = listener;

        public virtual void Show()
        {
            if (IsShowing)
            {
                return;
            }
            IsShowing = true;
            ActivityThread.Dialogs.Add(this);
            if (!Owned)
            {
                Log.Info("WindowManager", "show " + GetType().Name + (Title != null ? ": " + Title : ""));
            }
        }

        /// <summary>
        /// Off screen while its fragment is stopped; not dismissed.
        /// </summary>
        internal void Hide()
        {
            IsShowing = false;
            ActivityThread.Dialogs.Remove(this);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing)
            {
                return;
            }
            IsShowing = false;
            ActivityThread.Dialogs.Remove(this);
            if (!Owned)
            {
                Log.Info("WindowManager", "dismiss " + GetType().Name + (Title != null ? ": " + Title : ""));
            }
            DismissEvent?.Invoke(this, EventArgs.Empty);
            _dismissListener?.OnDismiss(this);
        }

        public void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        /// <summary>
        /// The back key: the key listener may consume it; otherwise a cancelable dialog is
        /// cancelled.
        /// </summary>
        public virtual void OnBackPressed()
        {
            if (_keyListener?.OnKey(this, Keycode.Back, new KeyEvent(KeyEventActions.Up, Keycode.Back)) == true)
            {
                return;
            }
            if (_cancelable)
            {
                Cancel();
            }
        }
    }

    /// <summary>
    /// Shows a title, a message, a custom view, a list of items and up to three buttons, in a
    /// view tree with the framework ids (Android.Resource.Id.Title, Message, List, Button1-3).
    /// Clicking an item or a button calls its handler, then dismisses the dialog.
    /// </summary>
    public class AlertDialog : Dialog
    {
        private readonly Dictionary<int, Button> _buttons = new Dictionary<int, Button>();

        public AlertDialog(Context context) : base(context)
        {
        }

        internal AlertDialog(Context context, AlertParams p) : base(context)
        {
            SetCancelable(p.Cancelable);
            var root = new LinearLayout(context);
            if (p.Title != null)
            {
                SetTitle(p.Title);
                root.AddView(new TextView(context) { Id = Android.Resource.Id.Title, Text = p.Title });
            }
            if (p.Message != null)
            {
                root.AddView(new TextView(context) { Id = Android.Resource.Id.Message, Text = p.Message });
            }
            if (p.View != null)
            {
                root.AddView(p.View);
            }
            if (p.Items != null)
            {
                ListView = new ListView(context) { Id = Android.Resource.Id.List };
                for (var i = 0; i < p.Items.Length; i++)
                {
                    var which = i;
                    var item = new TextView(context) { Text = p.Items[i] };
                    item.Click += (s, e) =>
                    {
                        p.ItemsHandler?.Invoke(this, new DialogClickEventArgs(which));
                        Dismiss();
                    };
                    ListView.AddView(item);
                }
                root.AddView(ListView);
            }
            foreach (var b in p.Buttons)
            {
                var which = b.Key;
                var button = new Button(context) { Id = which == -1 ? Android.Resource.Id.Button1 : which == -2 ? Android.Resource.Id.Button2 : Android.Resource.Id.Button3, Text = b.Value.Text };
                button.Click += (s, e) =>
                {
                    b.Value.Handler?.Invoke(this, new DialogClickEventArgs(which));
                    b.Value.Listener?.OnClick(this, which);
                    Dismiss();
                };
                _buttons[which] = button;
                root.AddView(button);
            }
            SetContentView(root);
        }

        public ListView ListView { get; }

        public Button GetButton(int whichButton) => _buttons.TryGetValue(whichButton, out var button) ? button : null;

        public class Builder
        {
            private readonly Context _context;
            private readonly AlertParams _params;

            public Builder(Context context)
            {
                _context = context;
                _params = new AlertParams(context);
            }

            public Builder SetTitle(string title) => _params.Set(this, p => p.Title = title);

            public Builder SetTitle(int titleId) => _params.Set(this, p => p.Title = _context.GetString(titleId));

            public Builder SetMessage(string message) => _params.Set(this, p => p.Message = message);

            public Builder SetMessage(int messageId) => _params.Set(this, p => p.Message = _context.GetString(messageId));

            public Builder SetView(View view) => _params.Set(this, p => p.View = view);

            public Builder SetCancelable(bool cancelable) => _params.Set(this, p => p.Cancelable = cancelable);

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => _params.Set(this, p => p.SetItems(items, handler));

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => _params.Set(this, p => p.Button(-1, text, handler, null));

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => _params.Set(this, p => p.Button(-1, textId, handler, null));

            public Builder SetPositiveButton(int textId, IDialogInterfaceOnClickListener listener) => _params.Set(this, p => p.Button(-1, textId, null, listener));

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => _params.Set(this, p => p.Button(-2, text, handler, null));

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => _params.Set(this, p => p.Button(-2, textId, handler, null));

            public Builder SetNegativeButton(int textId, IDialogInterfaceOnClickListener listener) => _params.Set(this, p => p.Button(-2, textId, null, listener));

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => _params.Set(this, p => p.Button(-3, text, handler, null));

            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => _params.Set(this, p => p.Button(-3, textId, handler, null));

            public AlertDialog Create() => new AlertDialog(_context, _params);

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }

    /// <summary>
    /// What an AlertDialog builder collected (shared by the framework and AppCompat builders).
    /// </summary>
    internal sealed class AlertParams
    {
        private readonly Context _context;

        public AlertParams(Context context)
        {
            _context = context;
        }

        public string Title;
        public string Message;
        public View View;
        public bool Cancelable = true;
        public string[] Items;
        public EventHandler<DialogClickEventArgs> ItemsHandler;
        public readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler, IDialogInterfaceOnClickListener Listener)> Buttons =
            new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>, IDialogInterfaceOnClickListener)>(Comparer<int>.Create((a, b) => b.CompareTo(a)));

        public TBuilder Set<TBuilder>(TBuilder builder, Action<AlertParams> change)
        {
            change(this);
            return builder;
        }

        public void SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
        {
            Items = items;
            ItemsHandler = handler;
        }

        public void Button(int which, string text, EventHandler<DialogClickEventArgs> handler, IDialogInterfaceOnClickListener listener) => Buttons[which] = (text, handler, listener);

        public void Button(int which, int textId, EventHandler<DialogClickEventArgs> handler, IDialogInterfaceOnClickListener listener) => Button(which, _context.GetString(textId), handler, listener);
    }

    /// <summary>
    /// A date picker dialog: its positive button reports the picker's date (month 0-based).
    /// </summary>
    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth)
            : base(context, Params(context, out var picker, () => listener))
        {
            DatePicker = picker;
            picker.UpdateDate(year, month, dayOfMonth);
        }

        private static AlertParams Params(Context context, out DatePicker picker, Func<IOnDateSetListener> listener)
        {
            var p = new AlertParams(context);
            var view = new DatePicker(context);
            picker = view;
            p.View = view;
            p.Button(-1, Android.Resource.String.Ok, (s, e) => listener()?.OnDateSet(view, view.Year, view.Month, view.DayOfMonth), null);
            p.Button(-2, Android.Resource.String.Cancel, null, null);
            return p;
        }

        public DatePicker DatePicker { get; }

        public interface IOnDateSetListener : Android.Runtime.IJavaObject
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }
    }

    /// <summary>
    /// A time picker dialog: its positive button reports the picker's time.
    /// </summary>
    public class TimePickerDialog : AlertDialog
    {
        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView)
            : base(context, Params(context, out var picker, () => listener))
        {
            TimePicker = picker;
            picker.Hour = hourOfDay;
            picker.Minute = minute;
        }

        private static AlertParams Params(Context context, out TimePicker picker, Func<IOnTimeSetListener> listener)
        {
            var p = new AlertParams(context);
            var view = new TimePicker(context);
            picker = view;
            p.View = view;
            p.Button(-1, Android.Resource.String.Ok, (s, e) => listener()?.OnTimeSet(view, view.Hour, view.Minute), null);
            p.Button(-2, Android.Resource.String.Cancel, null, null);
            return p;
        }

        public TimePicker TimePicker { get; }

        public interface IOnTimeSetListener : Android.Runtime.IJavaObject
        {
            void OnTimeSet(TimePicker view, int hourOfDay, int minute);
        }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }

        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel) => Log.Info("NotificationService", "channel " + channel.Id + " created");
    }
}

namespace AndroidX.AppCompat.App
{
    /// <summary>
    /// The AppCompat activity: a FragmentActivity (support fragment manager).
    /// </summary>
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
    }

    /// <summary>
    /// The AppCompat alert dialog; it behaves as the framework one.
    /// </summary>
    public class AlertDialog : Android.App.AlertDialog
    {
        internal AlertDialog(Context context, Android.App.AlertParams p) : base(context, p)
        {
        }

        public new class Builder
        {
            private readonly Context _context;
            private readonly Android.App.AlertParams _params;

            public Builder(Context context)
            {
                _context = context;
                _params = new Android.App.AlertParams(context);
            }

            public Builder SetTitle(string title) => _params.Set(this, p => p.Title = title);

            public Builder SetTitle(int titleId) => _params.Set(this, p => p.Title = _context.GetString(titleId));

            public Builder SetMessage(string message) => _params.Set(this, p => p.Message = message);

            public Builder SetMessage(int messageId) => _params.Set(this, p => p.Message = _context.GetString(messageId));

            public Builder SetView(Android.Views.View view) => _params.Set(this, p => p.View = view);

            public Builder SetCancelable(bool cancelable) => _params.Set(this, p => p.Cancelable = cancelable);

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => _params.Set(this, p => p.SetItems(items, handler));

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => _params.Set(this, p => p.Button(-1, text, handler, null));

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => _params.Set(this, p => p.Button(-1, textId, handler, null));

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => _params.Set(this, p => p.Button(-2, text, handler, null));

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => _params.Set(this, p => p.Button(-2, textId, handler, null));

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => _params.Set(this, p => p.Button(-3, text, handler, null));

            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => _params.Set(this, p => p.Button(-3, textId, handler, null));

            public AlertDialog Create() => new AlertDialog(_context, _params);

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}
