// Stand-in for the Android host: Android.Content (Context, Intent, shared preferences, dialog
// interfaces), Android.Content.PM, Android.Content.Res (Resources read from the app's
// Resources/values/*.xml beside its assembly, ids from its Resource class), Android.Util,
// Android.Net.Uri and the framework's Android.Manifest / Android.Resource constants.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string UseFingerprint = "android.permission.USE_FINGERPRINT";
            public const string Camera = "android.permission.CAMERA";
        }
    }

    /// <summary>
    /// Framework resources (android.R); their ids never collide with the app's 0x7f...... ids.
    /// </summary>
    public static class Resource
    {
        public static class String
        {
            public const int Cancel = 0x01040000;
            public const int Ok = 0x0104000a;
        }

        public static class Id
        {
            public const int Content = 0x01020002;
            public const int Message = 0x0102000b;
            public const int Title = 0x01020016;
            public const int Button1 = 0x01020019;
            public const int Button2 = 0x0102001a;
            public const int Button3 = 0x0102001b;
            public const int List = 0x0102000a;
        }
    }
}

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000
    }

    /// <summary>
    /// Base of activities and the application. Resources, strings, colors and preferences come from
    /// the app's resource files; system services are the stand-in's.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        public const string CameraService = "camera";
        public const string ConnectivityService = "connectivity";

        public virtual Context ApplicationContext => Application.Context;

        public virtual Resources Resources => Resources.App;

        public virtual string PackageName => ResourceTable.PackageName;

        public virtual PackageManager PackageManager { get; } = new PackageManager();

        public string GetString(int resId) => Resources.GetString(resId);

        public string GetString(int resId, params object[] formatArgs) => Resources.GetString(resId, formatArgs);

        public Color GetColor(int resId) => new Color(Resources.GetColor(resId));

        public Drawable GetDrawable(int resId) => Resources.GetDrawable(resId);

        /// <summary>
        /// Preferences live in one file per name under QUAROLIX_DATA_DIR (or the temp folder).
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case InputMethodService:
                    return new Android.Views.InputMethods.InputMethodManager();
                case LayoutInflaterService:
                    return Android.Views.LayoutInflater.From(this);
                case NotificationService:
                    return new NotificationManager();
                case CameraService:
                    return new Android.Hardware.Camera2.CameraManager();
                case ConnectivityService:
                    return new Android.Net.ConnectivityManager();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Another app's screen (dialer, browser, maps, store): written to the log and kept in
        /// ActivityThread.StartedIntents.
        /// </summary>
        public virtual void StartActivity(Intent intent) => ActivityThread.StartExternal(intent, null, 0);
    }

    public class ActivityNotFoundException : Exception
    {
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionView = "android.intent.action.VIEW";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// A screen of this process (a library's activity), launched by the stand-in host.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            // The packageContext argument is ignored and only the type is kept, unlike Android,
            // where the context supplies the component's package.
            ActivityType = type;
        }

        public string Action { get; set; }

        internal Type ActivityType { get; }

        public Android.Net.Uri Data { get; set; }

        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        internal object GetExtra(string name) => _extras.TryGetValue(name, out var value) ? value : null;

        public string GetStringExtra(string name) => GetExtra(name) as string;

        public override string ToString() => $"act={Action} dat={Data} flg=0x{(int)Flags:x}";
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
        void Cancel();

        void Dismiss();
    }

    public interface IDialogInterfaceOnClickListener : Android.Runtime.IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public interface IDialogInterfaceOnDismissListener : Android.Runtime.IJavaObject
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnKeyListener : Android.Runtime.IJavaObject
    {
        bool OnKey(IDialogInterface dialog, Android.Views.Keycode keyCode, Android.Views.KeyEvent e);
    }

    public enum DialogButtonType
    {
        Negative = -2,
        Neutral = -3,
        Positive = -1
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        string GetString(string key, string defValue);

        bool GetBoolean(string key, bool defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor Remove(string key);

        bool Commit();
    }

    /// <summary>
    /// Preferences stored as an XML file of string and boolean entries, read once and rewritten
    /// on each commit.
    /// </summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> Open_ = new Dictionary<string, SharedPreferences>();
        private readonly string _path;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private SharedPreferences(string path)
        {
            _path = path;
            if (File.Exists(path))
            {
                foreach (var e in XElement.Load(path).Elements())
                {
                    _values[(string)e.Attribute("name")] = e.Name.LocalName == "boolean" ? bool.Parse((string)e.Attribute("value")) : e.Value;
                }
            }
        }

        public static SharedPreferences Open(string name)
        {
            var dir = Environment.GetEnvironmentVariable("QUAROLIX_DATA_DIR");
            dir = string.IsNullOrEmpty(dir) ? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "quarolix-data") : dir;
            var path = System.IO.Path.Combine(dir, "shared_prefs", name + ".xml");
            lock (Open_)
            {
                if (!Open_.TryGetValue(path, out var prefs))
                {
                    Open_[path] = prefs = new SharedPreferences(path);
                }
                return prefs;
            }
        }

        private T Get<T>(string key, T defValue)
        {
            lock (_values)
            {
                // A stored value of another type gives the default here, unlike Android, which
                // throws a ClassCastException when the key holds a different type.
                return _values.TryGetValue(key, out var v) && v is T t ? t : defValue;
            }
        }

        public string GetString(string key, string defValue) => Get(key, defValue);

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private void Write(Dictionary<string, object> changes)
        {
            lock (_values)
            {
                foreach (var change in changes)
                {
                    if (change.Value == null)
                    {
                        _values.Remove(change.Key);
                    }
                    else
                    {
                        _values[change.Key] = change.Value;
                    }
                }
                var root = new XElement("map", _values.Select(kv => kv.Value is bool b
                    ? new XElement("boolean", new XAttribute("name", kv.Key), new XAttribute("value", b))
                    : new XElement("string", new XAttribute("name", kv.Key), kv.Value)));
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_path));
                root.Save(_path);
            }
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences _owner;
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();

            public Editor(SharedPreferences owner)
            {
                _owner = owner;
            }

            private ISharedPreferencesEditor Put(string key, object value)
            {
                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

            public ISharedPreferencesEditor Remove(string key) => Put(key, null);

            public bool Commit()
            {
                // The editor's pending changes are not cleared after a commit, so a second Commit
                // writes them again; Android clears them once they are committed.
                _owner.Write(_changes);
                // Always true here, and a failed save throws instead, unlike Android, which
                // returns false when the write fails.
                return true;
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public class ApplicationInfo : Java.Lang.Object
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    /// <summary>
    /// Knows only the app itself: no other app (Google Maps, ...) is installed on the stand-in.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// The stand-in phone has the app itself and Google Maps installed.
        /// </summary>
        public ApplicationInfo GetApplicationInfo(string packageName, int flags)
        {
            // Besides the app itself, only the Maps package is reported as installed; any other
            // name throws NameNotFoundException, as Android does for an app that is not installed.
            if (packageName != ResourceTable.PackageName && packageName != "com.google.android.apps.maps")
            {
                throw new NameNotFoundException(packageName);
            }
            return new ApplicationInfo();
        }

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // Only the app's own package is known here, so asking about any other installed
            // package throws, and only VersionName is filled in.
            if (packageName != ResourceTable.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            return new PackageInfo { VersionName = ResourceTable.VersionName };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;

        public void SetLocale(Java.Util.Locale locale) => Locale = locale;
    }

    /// <summary>
    /// A tint list; the stand-in keeps it whole and draws nothing.
    /// </summary>
    public class ColorStateList : Java.Lang.Object
    {
    }

    /// <summary>
    /// The app's resources: values from Resources/values(-language)/*.xml, names from the app's
    /// Resource class. A missing resource throws NotFoundException, as on a device.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources App = new Resources();

        public Configuration Configuration { get; private set; } = new Configuration();

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        /// <summary>
        /// The metrics argument is ignored here and only the configuration is kept, unlike Android,
        /// which also applies non-null display metrics.
        /// </summary>
        public void UpdateConfiguration(Configuration config, DisplayMetrics metrics) => Configuration = config;

        /// <summary>
        /// The defPackage argument is ignored and only the app's Resource class is searched, unlike
        /// Android, which looks the name up in the named package.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => ResourceTable.Id(defType, name);

        public string GetString(int id)
        {
            if (id == Android.Resource.String.Ok)
            {
                return "OK";
            }
            if (id == Android.Resource.String.Cancel)
            {
                return "Cancel";
            }
            var name = ResourceTable.Name("String", id);
            if (name == null && ResourceTable.Name("Color", id) != null)
            {
                // A color read as text is its "#aarrggbb" form, as on a device.
                return "#" + ((uint)GetColor(id)).ToString("x8");
            }
            return Value("string", name, id);
        }

        public string GetString(int id, params object[] formatArgs)
        {
            // Android's %s, %d, %1$s placeholders become .NET's {0}, {1}.
            var index = 0;
            var format = Regex.Replace(GetString(id).Replace("{", "{{").Replace("}", "}}"), @"%(?:(\d+)\$)?[-#+ 0,(]*\d*(?:\.\d+)?([sdfx%])", m =>
                m.Groups[2].Value == "%" ? "%" : "{" + (m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : index++) + "}");
            return string.Format(CultureInfo.CurrentCulture, format, formatArgs);
        }

        public string[] GetStringArray(int id)
        {
            var name = ResourceTable.Name("Array", id);
            var element = ResourceTable.Values(Configuration.Locale?.Language).FirstOrDefault(e => (e.Name.LocalName == "string-array" || e.Name.LocalName == "array") && (string)e.Attribute("name") == name);
            if (element == null)
            {
                throw new NotFoundException(id, "array", name);
            }
            return element.Elements("item").Select(i => Resolve(i.Value)).ToArray();
        }

        /// <summary>
        /// A dimension in pixels: dp and sp are scaled by the display density.
        /// </summary>
        public float GetDimension(int id)
        {
            var text = Value("dimen", ResourceTable.Name("Dimension", id), id);
            var m = Regex.Match(text, @"^([-\d.]+)\s*([a-z]*)$");
            var value = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            // Only dp, dip and sp are scaled, and sp uses Density rather than a separate font
            // scale; Android also converts pt, in and mm, which are returned unscaled here.
            return m.Groups[2].Value == "dp" || m.Groups[2].Value == "dip" || m.Groups[2].Value == "sp" ? value * DisplayMetrics.Density : value;
        }

        public int GetColor(int id) => Color.ParseColor(Value("color", ResourceTable.Name("Color", id), id)).ToArgb();

        public Drawable GetDrawable(int id)
        {
            var name = ResourceTable.Name("Drawable", id) ?? ResourceTable.Name("Mipmap", id);
            if (name == null)
            {
                throw new NotFoundException(id, "drawable", null);
            }
            return new Drawable(name);
        }

        private string Value(string kind, string name, int id)
        {
            var element = name == null ? null : ResourceTable.Values(Configuration.Locale?.Language).FirstOrDefault(e => e.Name.LocalName == kind && (string)e.Attribute("name") == name);
            if (element == null)
            {
                throw new NotFoundException(id, kind, name);
            }
            return Resolve(element.Value);
        }

        /// <summary>
        /// Follows "@string/x" style references and undoes Android's string escapes.
        /// </summary>
        internal string Resolve(string text)
        {
            var reference = Regex.Match(text.Trim(), @"^@(string|color|dimen)/(\w+)$");
            if (reference.Success)
            {
                var kind = reference.Groups[1].Value;
                return Value(kind, reference.Groups[2].Value, 0);
            }
            text = text.Trim();
            if (text.Length > 1 && text[0] == '"' && text[text.Length - 1] == '"')
            {
                text = text.Substring(1, text.Length - 2);
            }
            return Regex.Replace(text, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value);
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(int id, string kind, string name) : base($"Resource ID #0x{id:x} ({kind} {name ?? "unknown"}) not found")
            {
            }
        }
    }

    /// <summary>
    /// Finds the app's Resource class through its ResourceDesigner attribute and maps ids to
    /// names both ways; reads the values files and the manifest beside the app's assembly.
    /// </summary>
    internal static class ResourceTable
    {
        private static Type _resource;
        private static readonly Dictionary<string, List<XElement>> ValuesByLanguage = new Dictionary<string, List<XElement>>();
        private static XElement _manifest;

        public static string Root => System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Type ResourceClass
        {
            get
            {
                if (_resource == null)
                {
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        var attribute = assembly.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
                        if (attribute != null && attribute.IsApplication)
                        {
                            _resource = assembly.GetType(attribute.FullName);
                            break;
                        }
                    }
                }
                return _resource;
            }
        }

        private static readonly Dictionary<string, FieldInfo[]> FieldsByKind = new Dictionary<string, FieldInfo[]>();

        private static IEnumerable<FieldInfo> Fields(string kind)
        {
            lock (FieldsByKind)
            {
                if (!FieldsByKind.TryGetValue(kind, out var fields) && ResourceClass != null)
                {
                    FieldsByKind[kind] = fields = ResourceClass.GetNestedType(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static) ?? new FieldInfo[0];
                }
                return fields ?? new FieldInfo[0];
            }
        }

        /// <summary>
        /// The field name holding this id in the nested class (Layout, Id, String, ...), or null.
        /// </summary>
        public static string Name(string kind, int id) => Fields(kind).FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id)?.Name;

        /// <summary>
        /// The id of a name; kind is the nested class name or the Android type name ("string",
        /// "id", "layout"...). 0 when there is none.
        /// </summary>
        public static int Id(string kind, string name)
        {
            var nested = kind switch
            {
                "anim" => "Animation",
                "dimen" => "Dimension",
                _ => char.ToUpperInvariant(kind[0]) + kind.Substring(1)
            };
            var field = Fields(nested).FirstOrDefault(f => f.Name == name);
            return field == null ? 0 : (int)field.GetValue(null);
        }

        public static IEnumerable<XElement> Values(string language)
        {
            language = language ?? "";
            lock (ValuesByLanguage)
            {
                if (!ValuesByLanguage.TryGetValue(language, out var list))
                {
                    list = new List<XElement>();
                    foreach (var dir in new[] { "values-" + language, "values" })
                    {
                        var path = System.IO.Path.Combine(Root, dir);
                        if (language.Length > 0 || dir == "values")
                        {
                            if (Directory.Exists(path))
                            {
                                foreach (var file in Directory.GetFiles(path, "*.xml").OrderBy(f => f))
                                {
                                    list.AddRange(XElement.Load(file).Elements());
                                }
                            }
                        }
                    }
                    ValuesByLanguage[language] = list;
                }
                return list;
            }
        }

        private static XElement Manifest
        {
            get
            {
                var path = System.IO.Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml");
                return _manifest ??= File.Exists(path) ? XElement.Load(path) : new XElement("manifest");
            }
        }

        /// <summary>
        /// The manifest's package, or the Resource class's namespace in lower case.
        /// </summary>
        public static string PackageName => (string)Manifest.Attribute("package") ?? ResourceClass?.Namespace?.ToLowerInvariant() ?? "app";

        public static string VersionName => (string)Manifest.Attribute(XName.Get("versionName", "http://schemas.android.com/apk/res/android")) ?? "1.0";
    }
}

namespace Android.Util
{
    public interface IAttributeSet : Android.Runtime.IJavaObject
    {
    }

    /// <summary>
    /// The stand-in device: 1080 x 1920 pixels at density 3 (xxhdpi).
    /// </summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 3f;

        public int WidthPixels { get; set; } = 1080;

        public int HeightPixels { get; set; } = 1920;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit == ComplexUnitType.Dip ? value * metrics.Density : value;
    }

    /// <summary>
    /// The device log, written to the console as "I/Tag: message".
    /// </summary>
    public static class Log
    {
        public static int Info(string tag, string message)
        {
            Console.WriteLine($"I/{tag}: {message}");
            // Always returns 0 here, unlike Android, which returns the number of bytes written.
            return 0;
        }
    }
}

namespace Android.Locations
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Provider
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => _text.Contains(':') ? _text.Substring(0, _text.IndexOf(':')) : null;

        public override string ToString() => _text;
    }

    /// <summary>
    /// The network: connected unless a test sets Connected to false.
    /// </summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public static bool Connected { get; set; } = true;

        public NetworkInfo ActiveNetworkInfo => Connected ? new NetworkInfo() : null;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        /// <summary>
        /// Always true here, unlike Android, where it reports the network's current state; going
        /// offline is shown only by ActiveNetworkInfo returning null.
        /// </summary>
        public bool IsConnected => true;
    }
}
