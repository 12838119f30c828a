// Stand-in for the Android host: Android.Graphics (Color, Point, Rect, Bitmap, Canvas),
// Android.Graphics.Drawables, Android.Animation (animators jump to their end value),
// Android.Media (ImageReader) and Android.Hardware.Camera2 (a camera that opens at once and
// captures a blank JPEG frame).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Graphics
{
    /// <summary>
    /// An ARGB color; converts to and from its int value as in Xamarin.
    /// </summary>
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public static Color Black => new Color(unchecked((int)0xff000000));

        public static Color Gray => new Color(unchecked((int)0xff888888));

        public int ToArgb() => _argb;

        public static implicit operator int(Color color) => color._argb;

        /// <summary>
        /// "#RRGGBB" or "#AARRGGBB" (also "#RGB"/"#ARGB"); anything else throws, as on a device.
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            var hex = colorString?.Trim().TrimStart('#') ?? "";
            // Accepts three- and four-digit hex and rejects color names such as "red", whereas
            // Android's parseColor accepts those names and only six- or eight-digit hex.
            if (colorString == null || !colorString.Trim().StartsWith("#") || !(hex.Length == 3 || hex.Length == 4 || hex.Length == 6 || hex.Length == 8))
            {
                throw new ArgumentException("Unknown color: " + colorString);
            }
            if (hex.Length <= 4)
            {
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            }
            var value = uint.Parse(hex, NumberStyles.HexNumber);
            return new Color(unchecked((int)(hex.Length == 6 ? 0xff000000 | value : value)));
        }

        public override string ToString() => "#" + ((uint)_argb).ToString("x8");
    }

    public class Point : Java.Lang.Object
    {
        public int X;
        public int Y;
    }

    public class Rect : Java.Lang.Object
    {
    }

    public static class PorterDuff
    {
        public enum Mode
        {
            Multiply = 13,
            Screen = 14,
            SrcAtop = 9
        }
    }

    /// <summary>
    /// A bitmap's size only; no pixels are kept.
    /// </summary>
    public class Bitmap : Java.Lang.Object
    {
        private Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("width and height must be > 0");
            }
            return new Bitmap(width, height);
        }

        public sealed class Config : Java.Lang.Object
        {
            private Config()
            {
            }

            public static Config Argb8888 { get; } = new Config();
        }
    }

    public class SurfaceTexture : Java.Lang.Object
    {
        public void SetDefaultBufferSize(int width, int height)
        {
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas()
        {
        }

        public Canvas(Bitmap bitmap)
        {
        }

        /// <summary>
        /// Does nothing here, while Android's Canvas.scale changes the canvas matrix around the
        /// pivot point.
        /// </summary>
        public void Scale(float sx, float sy, float px, float py)
        {
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>
    /// A drawable resource (or image) by name; its tint and filter are kept, not drawn.
    /// </summary>
    public class Drawable : Java.Lang.Object
    {
        public Drawable(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public int Alpha { get; set; } = 255;

        public int? Tint { get; private set; }

        public Color? ColorFilter { get; private set; }

        public void SetTint(int tintColor) => (Tint, TintList) = (tintColor, null);

        public Android.Content.Res.ColorStateList TintList { get; private set; }

        /// <summary>
        /// Sets the tint list in place of a single tint; null clears the tint.
        /// </summary>
        public void SetTintList(Android.Content.Res.ColorStateList tint) => (Tint, TintList) = (null, tint);

        /// <summary>
        /// The mode is ignored and only the color is kept, whereas Android builds a PorterDuff
        /// color filter from both.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;

        public override string ToString() => Name;
    }
}

namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object
    {
        public abstract void Start();
    }

    /// <summary>
    /// Animates a float property, named as the C# property ("Rotation"); Start sets the end
    /// value at once.
    /// </summary>
    public class ObjectAnimator : Animator
    {
        private readonly Java.Lang.Object _target;
        private readonly string _propertyName;
        private readonly float[] _values;

        private ObjectAnimator(Java.Lang.Object target, string propertyName, float[] values)
        {
            _target = target;
            _propertyName = propertyName;
            _values = values;
        }

        public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values) => new ObjectAnimator(target, propertyName, values);

        public override void Start()
        {
            var property = _target.GetType().GetProperty(char.ToUpperInvariant(_propertyName[0]) + _propertyName.Substring(1));
            property?.SetValue(_target, _values[_values.Length - 1]);
        }
    }
}

namespace Android.Media
{
    public enum ImageFormatType
    {
        Jpeg = 256
    }

    /// <summary>
    /// Receives the frames the camera captures into its Surface; each frame is a blank JPEG.
    /// </summary>
    public class ImageReader : Java.Lang.Object
    {
        private readonly Queue<Image> _images = new Queue<Image>();
        private IOnImageAvailableListener _listener;

        private ImageReader()
        {
            Surface = new Surface(this);
        }

        public Surface Surface { get; }

        /// <summary>
        /// Width, height, format and maxImages are ignored, so acquiring more than maxImages images
        /// never throws as it does on Android.
        /// </summary>
        public static ImageReader NewInstance(int width, int height, ImageFormatType format, int maxImages) => new ImageReader();

        /// <summary>
        /// The handler is ignored; the listener runs wherever Deliver is called, not on the given
        /// handler's thread as on Android.
        /// </summary>
        public void SetOnImageAvailableListener(IOnImageAvailableListener listener, Handler handler) => _listener = listener;

        public Image AcquireNextImage() => _images.Count > 0 ? _images.Dequeue() : null;

        public void Close()
        {
        }

        internal void Deliver(Image image)
        {
            _images.Enqueue(image);
            _listener?.OnImageAvailable(this);
        }

        public interface IOnImageAvailableListener : Android.Runtime.IJavaObject
        {
            void OnImageAvailable(ImageReader reader);
        }
    }

    /// <summary>
    /// A captured frame: one plane holding the JPEG bytes.
    /// </summary>
    public class Image : Java.Lang.Object
    {
        /// <summary>
        /// A 1 x 1 white JPEG.
        /// </summary>
        internal static readonly byte[] BlankJpeg = Convert.FromBase64String(
            "/9j/4AAQSkZJRgABAQEASABIAAD/2wBDAP//////////////////////////////////////////////////////////////////////////////////////wgALCAABAAEBAREA/8QAFBABAAAAAAAAAAAAAAAAAAAAAP/aAAgBAQABPxA=");

        private readonly Plane[] _planes = { new Plane(BlankJpeg) };

        public Plane[] GetPlanes() => _planes;

        /// <summary>
        /// Does nothing here, while on Android closing an Image gives its buffer back to the
        /// reader.
        /// </summary>
        public void Close()
        {
        }

        public class Plane : Java.Lang.Object
        {
            internal Plane(byte[] bytes)
            {
                Buffer = new Java.Nio.ByteBuffer(bytes);
            }

            public Java.Nio.ByteBuffer Buffer { get; }
        }
    }
}

namespace Java.Nio
{
    public class ByteBuffer : Java.Lang.Object
    {
        private readonly byte[] _bytes;
        private int _position;

        internal ByteBuffer(byte[] bytes)
        {
            _bytes = bytes;
        }

        public int Remaining() => _bytes.Length - _position;

        public ByteBuffer Get(byte[] dst)
        {
            // Reading past the end throws ArgumentException from Array.Copy here, where Java's
            // ByteBuffer.get throws BufferUnderflowException.
            Array.Copy(_bytes, _position, dst, 0, dst.Length);
            _position += dst.Length;
            return this;
        }
    }
}

namespace Android.Views
{
    /// <summary>
    /// Shows the camera preview; its surface is available at once.
    /// </summary>
    public class TextureView : View
    {
        public TextureView(Context context) : base(context)
        {
        }

        public TextureView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool IsAvailable => true;

        public Android.Graphics.SurfaceTexture SurfaceTexture { get; } = new Android.Graphics.SurfaceTexture();

        public event EventHandler<SurfaceTextureAvailableEventArgs> SurfaceTextureAvailable;

        public class SurfaceTextureAvailableEventArgs : EventArgs
        {
        }
    }

    /// <summary>
    /// A drawing surface: an ImageReader's, or a preview texture's (preview frames go nowhere).
    /// </summary>
    public class Surface : Java.Lang.Object
    {
        public Surface(Android.Graphics.SurfaceTexture surfaceTexture)
        {
        }

        internal Surface(Android.Media.ImageReader reader)
        {
            Reader = reader;
        }

        internal Android.Media.ImageReader Reader { get; }
    }
}

namespace Android.Hardware.Camera2
{
    public enum CameraError
    {
        CameraDevice = 4
    }

    public enum CameraTemplate
    {
        Preview = 1,
        StillCapture = 2
    }

    public enum ControlAFMode
    {
        ContinuousPicture = 4
    }

    public enum ControlAFTrigger
    {
        Idle = 0,
        Start = 1,
        Cancel = 2
    }

    public enum ControlAFState
    {
        FocusedLocked = 4,
        NotFocusedLocked = 5
    }

    public enum ControlAEMode
    {
        OnAutoFlash = 2
    }

    public enum ControlAEPrecaptureTrigger
    {
        Start = 1
    }

    public enum ControlAEState
    {
        Converged = 2,
        FlashRequired = 4,
        Precapture = 5
    }

    public class CameraAccessException : Exception
    {
        public void PrintStackTrace() => Console.Error.WriteLine(this);
    }

    public enum LensFacing
    {
        Front = 0,
        Back = 1
    }

    public class CameraCharacteristics : Java.Lang.Object
    {
        public static readonly Key LensFacing = new Key();

        internal CameraCharacteristics()
        {
        }

        /// <summary>
        /// The one camera faces the user.
        /// </summary>
        public Java.Lang.Object Get(Key key) => key == LensFacing ? new Java.Lang.Integer((int)Android.Hardware.Camera2.LensFacing.Front) : null;

        public sealed class Key : Java.Lang.Object
        {
        }
    }

    /// <summary>
    /// One front camera, id "0"; opening it succeeds on the main loop.
    /// </summary>
    public class CameraManager : Java.Lang.Object
    {
        public string[] GetCameraIdList() => new[] { "0" };

        public CameraCharacteristics GetCameraCharacteristics(string cameraId) => new CameraCharacteristics();

        /// <summary>
        /// Any camera id opens and the handler is ignored, whereas Android throws
        /// IllegalArgumentException for an id it does not know.
        /// </summary>
        public void OpenCamera(string cameraId, CameraDevice.StateCallback callback, Handler handler) =>
            Looper.Post(() => callback.OnOpened(new CameraDevice(cameraId)));
    }

    public class CameraDevice : Java.Lang.Object
    {
        internal CameraDevice(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public CaptureRequest.Builder CreateCaptureRequest(CameraTemplate templateType) => new CaptureRequest.Builder();

        public void CreateCaptureSession(IList<Surface> outputs, CameraCaptureSession.StateCallback callback, Handler handler) =>
            Looper.Post(() => callback.OnConfigured(new CameraCaptureSession()));

        public void Close()
        {
        }

        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnOpened(CameraDevice camera);

            public abstract void OnDisconnected(CameraDevice camera);

            public abstract void OnError(CameraDevice camera, CameraError error);
        }
    }

    /// <summary>
    /// A capture session. A single Capture focuses at once (focus locked, exposure converged),
    /// fills each ImageReader it targets with a blank frame, then reports completion; a repeating
    /// request (the preview) produces no results.
    /// </summary>
    public class CameraCaptureSession : Java.Lang.Object
    {
        public int SetRepeatingRequest(CaptureRequest request, CaptureCallback listener, Handler handler) => 0;

        public void StopRepeating()
        {
        }

        public void AbortCaptures()
        {
        }

        /// <summary>
        /// Returns 0 every time, where Android returns a unique capture sequence id.
        /// </summary>
        public int Capture(CaptureRequest request, CaptureCallback listener, Handler handler)
        {
            Looper.Post(() =>
            {
                foreach (var surface in request.Targets.Where(s => s.Reader != null))
                {
                    surface.Reader.Deliver(new Android.Media.Image());
                }
                listener?.OnCaptureCompleted(this, request, new TotalCaptureResult());
            });
            return 0;
        }

        public void Close()
        {
        }

        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnConfigured(CameraCaptureSession session);

            public abstract void OnConfigureFailed(CameraCaptureSession session);
        }

        public abstract class CaptureCallback : Java.Lang.Object
        {
            public virtual void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
            {
            }

            public virtual void OnCaptureProgressed(CameraCaptureSession session, CaptureRequest request, CaptureResult partialResult)
            {
            }
        }
    }

    public class CaptureRequest : Java.Lang.Object
    {
        public static readonly Key ControlAfMode = new Key("android.control.afMode");
        public static readonly Key ControlAfTrigger = new Key("android.control.afTrigger");
        public static readonly Key ControlAeMode = new Key("android.control.aeMode");
        public static readonly Key ControlAePrecaptureTrigger = new Key("android.control.aePrecaptureTrigger");
        public static readonly Key JpegOrientation = new Key("android.jpeg.orientation");

        private CaptureRequest(List<Surface> targets)
        {
            Targets = targets;
        }

        internal List<Surface> Targets { get; }

        public sealed class Key : Java.Lang.Object
        {
            internal Key(string name)
            {
                Name = name;
            }

            public string Name { get; }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly List<Surface> _targets = new List<Surface>();

            /// <summary>
            /// Key and value are dropped, so no setting reaches the capture, whereas Android stores
            /// them in the built request.
            /// </summary>
            public void Set(Key key, object value)
            {
            }

            public void AddTarget(Surface outputTarget) => _targets.Add(outputTarget);

            public CaptureRequest Build() => new CaptureRequest(_targets.ToList());
        }
    }

    public class CaptureResult : Java.Lang.Object
    {
        public static readonly Key ControlAfState = new Key("android.control.afState");
        public static readonly Key ControlAeState = new Key("android.control.aeState");

        internal CaptureResult()
        {
        }

        /// <summary>
        /// Focus is locked and exposure converged in every result.
        /// </summary>
        public Java.Lang.Object Get(Key key) =>
            key == ControlAfState ? new Java.Lang.Integer((int)ControlAFState.FocusedLocked)
            : key == ControlAeState ? new Java.Lang.Integer((int)ControlAEState.Converged)
            : null;

        public sealed class Key : Java.Lang.Object
        {
            internal Key(string name)
            {
                Name = name;
            }

            public string Name { get; }
        }
    }

    public sealed class TotalCaptureResult : CaptureResult
    {
    }
}
