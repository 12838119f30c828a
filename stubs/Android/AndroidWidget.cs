// Stand-in for the Android host: Android.Widget (the framework views and layouts, adapters for
// spinners, pickers, Toast), Android.Text (text watcher event args, Html) and Android.Webkit
// (WebView, which loads its pages, reports them to its WebViewClient and answers their text to a
// script; nothing is drawn).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        private string _text = "";

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected TextView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Setting the text raises TextChanged then AfterTextChanged, every time, as a text
        /// watcher hears it.
        /// </summary>
        public string Text
        {
            get => _text;
            set
            {
                var before = _text;
                _text = value ?? "";
                OnTextSet(before);
            }
        }

        public string Hint { get; set; }

        public int CurrentTextColor { get; private set; } = Color.Black;

        public int CurrentHintTextColor { get; private set; } = Color.Gray;

        public InputTypes InputType { get; set; }

        public int MaxLines { get; private set; } = int.MaxValue;

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        private readonly Drawable[] _compoundDrawables = new Drawable[4];

        internal virtual void OnTextSet(string before)
        {
            TextChanged?.Invoke(this, new TextChangedEventArgs(_text, 0, before.Length, _text.Length));
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(_text));
        }

        public void SetTextColor(Color color) => CurrentTextColor = color;

        public void SetHintTextColor(Color color) => CurrentHintTextColor = color;

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;

        public Drawable[] GetCompoundDrawablesRelative() => _compoundDrawables.ToArray();

        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            _compoundDrawables[0] = left;
            _compoundDrawables[1] = top;
            _compoundDrawables[2] = right;
            _compoundDrawables[3] = bottom;
        }

        /// <summary>
        /// The keyboard's action key (a test calls it as the user's Done).
        /// </summary>
        public virtual void OnEditorAction(ImeAction actionCode)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = true;
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Focusable = true;
        }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Focusable = true;
        }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Focusable = true;
        }

        protected EditText(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Focusable = true;
        }

        public int SelectionStart { get; private set; }

        /// <summary>
        /// Any index is stored as given in this stub, even one past the end of the text or below
        /// zero; Android's EditText throws IndexOutOfBoundsException for a selection outside the
        /// text.
        /// </summary>
        public void SetSelection(int index) => SelectionStart = index;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected Button(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    /// <summary>
    /// A two-state button: a click toggles Checked first; a change of Checked raises
    /// CheckedChange.
    /// </summary>
    public abstract class CompoundButton : Button
    {
        private bool _checked;

        protected CompoundButton(Context context) : base(context)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked != value)
                {
                    _checked = value;
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                }
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Drawable Drawable { get; private set; }

        public Color? ColorFilter { get; private set; }

        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;

        public void SetColorFilter(Color color) => ColorFilter = color;

        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;

        public void ClearColorFilter() => ColorFilter = null;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ProgressBar : View
    {
        private int _progress;

        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ProgressBar(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int Max { get; set; } = 100;

        /// <summary>
        /// Kept within 0..Max.
        /// </summary>
        public int Progress
        {
            get => _progress;
            set => _progress = Math.Max(0, Math.Min(Max, value));
        }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context)
        {
        }

        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public SeekBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected SeekBar(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    /// <summary>
    /// Setting Rating (rounded to StepSize) raises RatingBarChange as a user's touch does.
    /// </summary>
    public class RatingBar : View
    {
        private float _rating;

        public RatingBar(Context context) : base(context)
        {
        }

        public RatingBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public float StepSize { get; set; } = 0.5f;

        public int NumStars { get; set; } = 5;

        public float Rating
        {
            get => _rating;
            set
            {
                _rating = Math.Max(0, Math.Min(NumStars, (float)Math.Round(value / StepSize) * StepSize));
                // FromUser is always true in this stub, also for a rating set by code, and the
                // event is raised even when the rating is unchanged; Android reports a rating set
                // through setRating with fromUser false.
                RatingBarChange?.Invoke(this, new RatingBarChangeEventArgs(_rating, true));
            }
        }

        public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;

        public class RatingBarChangeEventArgs : EventArgs
        {
            public RatingBarChangeEventArgs(float rating, bool fromUser)
            {
                Rating = rating;
                FromUser = fromUser;
            }

            public float Rating { get; }

            public bool FromUser { get; }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>
    /// A plain list of item views (used for an AlertDialog's items).
    /// </summary>
    public class ListView : LinearLayout
    {
        public ListView(Context context) : base(context)
        {
        }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public interface ISpinnerAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }
    }

    public class ArrayAdapter<T> : Java.Lang.Object, ISpinnerAdapter
    {
        private readonly IList<T> _items;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            _items = objects;
        }

        public int Count => _items.Count;

        public T GetItem(int position) => _items[position];

        /// <summary>
        /// Ignored in this stub, which inflates no rows; Android's ArrayAdapter inflates each
        /// drop-down row from this layout resource.
        /// </summary>
        public void SetDropDownViewResource(int resource)
        {
        }
    }

    /// <summary>
    /// A view whose selection is an item of its adapter. A new selection (also the first one when
    /// an adapter is set) is announced by ItemSelected on the main loop, as after a layout pass.
    /// </summary>
    public abstract class AdapterView : ViewGroup
    {
        private int _notified = -1;

        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int SelectedItemPosition { get; private set; } = -1;

        public long SelectedItemId => SelectedItemPosition;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        internal abstract int ItemCount { get; }

        public void SetSelection(int position)
        {
            SelectedItemPosition = position >= 0 && position < ItemCount ? position : SelectedItemPosition;
            Looper.Post(() =>
            {
                if (SelectedItemPosition != _notified && SelectedItemPosition >= 0)
                {
                    _notified = SelectedItemPosition;
                    ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, SelectedItemPosition, SelectedItemPosition));
                }
            });
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    public class Spinner : AdapterView
    {
        private ISpinnerAdapter _adapter;

        public Spinner(Context context) : base(context)
        {
        }

        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ISpinnerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                SetSelection(0);
            }
        }

        internal override int ItemCount => _adapter?.Count ?? 0;
    }

    public class NumberPicker : LinearLayout
    {
        public NumberPicker(Context context) : base(context)
        {
        }

        public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        /// <summary>
        /// Stored as given in this stub; Android's NumberPicker keeps a set value within
        /// MinValue..MaxValue, wrapping it instead when WrapSelectorWheel is on.
        /// </summary>
        public int Value { get; set; }

        public bool WrapSelectorWheel { get; set; }

        public IOnValueChangeListener OnValueChangedListener { get; private set; }

        public void SetOnValueChangedListener(IOnValueChangeListener listener) => OnValueChangedListener = listener;

        public interface IOnValueChangeListener : Android.Runtime.IJavaObject
        {
            void OnValueChange(NumberPicker picker, int oldVal, int newVal);
        }
    }

    /// <summary>
    /// The date a DatePickerDialog reports (month 0-based); UpdateDate keeps it within MinDate and
    /// MaxDate (epoch milliseconds) when they are set.
    /// </summary>
    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context)
        {
        }

        public int Year { get; private set; }

        public int Month { get; private set; }

        public int DayOfMonth { get; private set; }

        public long MinDate { get; set; } = long.MinValue;

        public long MaxDate { get; set; } = long.MaxValue;

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            var date = new DateTime(year, month + 1, dayOfMonth);
            var millis = new DateTimeOffset(date).ToUnixTimeMilliseconds();
            if (MinDate != long.MinValue && millis < MinDate)
            {
                date = DateTimeOffset.FromUnixTimeMilliseconds(MinDate).LocalDateTime.Date;
            }
            else if (MaxDate != long.MaxValue && millis > MaxDate)
            {
                date = DateTimeOffset.FromUnixTimeMilliseconds(MaxDate).LocalDateTime.Date;
            }
            Year = date.Year;
            Month = date.Month - 1;
            DayOfMonth = date.Day;
        }
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context)
        {
        }

        public int Hour { get; set; }

        public int Minute { get; set; }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    /// <summary>
    /// A toast: Show writes it to the log and to ActivityThread.Toasts.
    /// </summary>
    public class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId));

        public void Show()
        {
            Log.Info("Toast", _text);
            ActivityThread.Toasts.Add(_text);
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1
    }

    public enum FromHtmlOptions
    {
        ModeLegacy = 0
    }

    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        /// <summary>
        /// The whole new text (its ToString is the text).
        /// </summary>
        public IEnumerable<char> Text { get; }

        public int Start { get; }

        public int BeforeCount { get; }

        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public static class Html
    {
        /// <summary>
        /// The text of the HTML: tags dropped, line breaks kept, entities decoded.
        /// </summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var text = Regex.Replace(source ?? "", @"<br\s*/?>|</p>", "\n", RegexOptions.IgnoreCase);
            // The result is plain text with no spans in this stub; Android's Html.fromHtml keeps
            // bold, italics, links and the like as styling spans on the text.
            return new Spanned(WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")));
        }

        private sealed class Spanned : Java.Lang.Object, ISpanned
        {
            private readonly string _text;

            public Spanned(string text)
            {
                _text = text;
            }

            public override string ToString() => _text;
        }
    }
}

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
    }

    /// <summary>
    /// Hears a WebView's page loads; the app overrides it.
    /// </summary>
    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    /// <summary>
    /// Hears the value of a script a WebView ran: the value as JSON text (a Java string).
    /// </summary>
    public interface IValueCallback : Android.Runtime.IJavaObject
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    /// <summary>
    /// A WebView: LoadUrl requests the page as a WebView does (a plain GET, the body shown whatever
    /// the status, an empty page when the server cannot be reached; about:blank is not requested)
    /// and LoadData takes the data as the page (decoded first when its encoding is base64); each
    /// reports the page to the client as started, then, once loaded, as finished on the main loop,
    /// and keeps the page's text. Url is the last page asked for, and a test calls LoadUrl itself
    /// to follow a link (a payment provider's redirect). EvaluateJavascript runs no script but the
    /// one that reads the page's text.
    /// </summary>
    public class WebView : ViewGroup
    {
        private const string PageTextScript = "document.body.innerText";
        private static readonly HttpClient Http = new HttpClient();
        private WebViewClient _client;
        private string _text;

        public WebView(Context context) : base(context)
        {
        }

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        public string Data { get; private set; }

        public void SetWebViewClient(WebViewClient client) => _client = client;

        public void ClearCache(bool includeDiskFiles)
        {
        }

        public void LoadUrl(string url)
        {
            Url = url;
            Data = null;
            Log.Info("WebView", "load " + url);
            _client?.OnPageStarted(this, url, null);
            Finish(url, url.StartsWith("http") ? Fetch(url) : Task.FromResult(""));
        }

        public void LoadData(string data, string mimeType, string encoding)
        {
            Url = "data:" + mimeType;
            Data = encoding == "base64" ? System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(data)) : data;
            Log.Info("WebView", "load data " + mimeType);
            _client?.OnPageStarted(this, Url, null);
            Finish(Url, Task.FromResult(TextOf(Data, mimeType)));
        }

        /// <summary>
        /// Answers the page's text, JSON-quoted, on the main loop, as a phone answers the script
        /// document.body.innerText.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            if (script != PageTextScript)
                throw new NotSupportedException("The stand-in WebView runs no script but " + PageTextScript);
            var value = JsonSerializer.Serialize(_text);
            Looper.Post(() => resultCallback?.OnReceiveValue(new Java.Lang.String(value)));
        }

        private static async Task<string> Fetch(string url)
        {
            try
            {
                using var answer = await Http.GetAsync(url);
                return TextOf(await answer.Content.ReadAsStringAsync(), answer.Content.Headers.ContentType?.MediaType);
            }
            catch (HttpRequestException)
            {
                return "";
            }
        }

        private async void Finish(string url, Task<string> page)
        {
            var client = _client;
            var text = await page.ConfigureAwait(false);
            Looper.Post(() =>
            {
                _text = text;
                client?.OnPageFinished(this, url);
            });
        }

        /// <summary>
        /// The text a page shows: an HTML page's text without its markup, any other page as it is.
        /// </summary>
        private static string TextOf(string body, string mediaType) =>
            mediaType?.StartsWith("text/html") == true ? Html.FromHtml(body, FromHtmlOptions.ModeLegacy).ToString() : body;
    }
}
