// Stand-in for the Android host: the libraries the app links against for images and HTTP on
// Android: FFImageLoading and Glide (an image is "loaded" as a drawable named after its source,
// nothing is fetched or decoded), Xamarin.Android.Net.AndroidClientHandler (the platform HTTP
// handler, here the .NET one) and Plugin.CurrentActivity.
using System;
using System.Net.Http;
using Android.App;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Widget;

namespace FFImageLoading.Work
{
    public enum ImageSource
    {
        Url,
        ApplicationBundle,
        CompiledResource,
        Base64
    }

    public interface ITransformation
    {
    }
}

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : FFImageLoading.Work.ITransformation
    {
        public CircleTransformation()
        {
        }

        public CircleTransformation(double borderSize, string borderHexColor)
        {
        }
    }

    public class RoundedTransformation : FFImageLoading.Work.ITransformation
    {
        public RoundedTransformation()
        {
        }

        public RoundedTransformation(double radius)
        {
        }
    }
}

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public TaskParameter LoadUrl(string url) => new TaskParameter(url);

        public TaskParameter LoadBase64String(string data) => new TaskParameter("base64");

        public TaskParameter LoadCompiledResource(string resourceName) => new TaskParameter(resourceName);
    }

    /// <summary>
    /// One image load: Into puts the image into the view on the main loop, then calls Success.
    /// </summary>
    public class TaskParameter
    {
        private readonly string _source;
        private Action _success;

        internal TaskParameter(string source)
        {
            _source = source;
        }

        public TaskParameter LoadingPlaceholder(string path, FFImageLoading.Work.ImageSource source) => this;

        public TaskParameter ErrorPlaceholder(string path, FFImageLoading.Work.ImageSource source) => this;

        public TaskParameter DownSample(int width = 0, int height = 0) => this;

        public TaskParameter Transform(FFImageLoading.Work.ITransformation transformation) => this;

        public TaskParameter Success(Action action)
        {
            _success = action;
            return this;
        }

        public void Into(ImageView imageView) => Looper.Post(() =>
        {
            imageView.SetImageDrawable(new Drawable(_source));
            _success?.Invoke();
        });
    }
}

namespace Bumptech.Glide
{
    public static class Glide
    {
        public static RequestManager With(Activity activity) => new RequestManager();
    }

    public class RequestManager : Java.Lang.Object
    {
        public RequestBuilder Load(string url) => new RequestBuilder(url);
    }

    public class RequestBuilder : Java.Lang.Object
    {
        private readonly string _url;

        internal RequestBuilder(string url)
        {
            _url = url;
        }

        public void Into(ImageView view) => Looper.Post(() => view.SetImageDrawable(new Drawable(_url)));
    }
}

namespace Xamarin.Android.Net
{
    /// <summary>
    /// The platform HTTP handler: plain .NET HTTP here.
    /// </summary>
    public class AndroidClientHandler : HttpClientHandler
    {
    }
}

namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static Activity Activity => ActivityThread.CurrentActivity;
    }
}
