// Stand-in for the Android host: the Java.Lang, Java.Util and Android.Runtime bindings that
// Xamarin.Android provides (the Java object base, boxed Java values, the binding attributes).
// No Java VM exists here; a Java object is a plain .NET object with a handle number.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Android.Runtime
{
    /// <summary>
    /// Every bound Java object exposes its JNI handle.
    /// </summary>
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    /// <summary>
    /// Marks a parameter or return value that the binding turned into a C# enum.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>
    /// Names the app's generated Resource class; the stand-in finds the app's resource ids
    /// through it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }
}

namespace Java.Lang
{
    /// <summary>
    /// Base of every Java-bound object. The handle is a process-unique number, never zero.
    /// </summary>
    public class Object : Android.Runtime.IJavaObject
    {
        private static long _nextHandle;

        public Object()
        {
            Handle = new IntPtr(Interlocked.Increment(ref _nextHandle));
        }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
            Handle = handle == IntPtr.Zero ? new IntPtr(Interlocked.Increment(ref _nextHandle)) : handle;
        }

        public IntPtr Handle { get; private set; }

        /// <summary>
        /// The Java class of this object, used by callers for Java reflection.
        /// </summary>
        public Class Class => new Class(GetType());

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface ICharSequence : Android.Runtime.IJavaObject
    {
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value;
        }

        public override string ToString() => _value;
    }

    public abstract class Number : Object
    {
    }

    public sealed class Integer : Number
    {
        private readonly int _value;

        public Integer(int value)
        {
            _value = value;
        }

        public int IntValue() => _value;

        public override string ToString() => _value.ToString();
    }

    public abstract class Enum : Object
    {
    }

    /// <summary>
    /// Java reflection over the .NET type: a Java getter name ("getToken") maps to the property
    /// ("Token").
    /// </summary>
    public sealed class Class : Object
    {
        private readonly Type _type;

        internal Class(Type type)
        {
            _type = type;
        }

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            var property = name.StartsWith("get") ? _type.GetProperty(name.Substring(3)) : null;
            var method = property?.GetGetMethod() ?? _type.GetMethods().FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
            if (method == null)
            {
                throw new NoSuchMethodException(name);
            }
            return new Reflect.Method(method);
        }
    }

    public class NoSuchMethodException : System.Exception
    {
        public NoSuchMethodException(string name) : base(name)
        {
        }
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        private readonly MethodInfo _method;

        internal Method(MethodInfo method)
        {
            _method = method;
        }

        public Java.Lang.Object Invoke(Java.Lang.Object receiver, params Java.Lang.Object[] args)
        {
            var result = _method.Invoke(receiver, args);
            return result as Java.Lang.Object ?? (result == null ? null : new Java.Lang.String(result.ToString()));
        }
    }
}

namespace Java.Util
{
    /// <summary>
    /// The device locale: the process culture at start, changed by SetDefault.
    /// </summary>
    public sealed class Locale : Java.Lang.Object
    {
        private static Locale _default = new Locale(System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName);

        public Locale(string language)
        {
            Language = language;
        }

        public static Locale Default
        {
            get => _default;
            set => _default = value;
        }

        public static void SetDefault(Locale locale) => _default = locale;

        public string Language { get; }

        public override string ToString() => Language;
    }
}

namespace Java.Util.Concurrent
{
    /// <summary>
    /// A counting semaphore over System.Threading.SemaphoreSlim.
    /// </summary>
    public class Semaphore : Java.Lang.Object
    {
        private readonly SemaphoreSlim _semaphore;

        public Semaphore(int permits)
        {
            _semaphore = new SemaphoreSlim(permits);
        }

        public void Acquire() => _semaphore.Wait();

        public void Release() => _semaphore.Release();
    }
}
