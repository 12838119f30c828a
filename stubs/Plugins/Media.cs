// Stand-in for Plugin.Media: picking or taking a photo gives a blank placeholder image file.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    /// <summary>
    /// Entry point of the media plugin.
    /// </summary>
    public static class CrossMedia
    {
        /// <summary>
        /// Gives a media object whose pick and take calls both write a new blank PNG under the temp
        /// folder and return its path.
        /// </summary>
        public static IMedia Current { get; } = new PlaceholderMedia();
    }

    /// <summary>
    /// Writes a blank 1x1 PNG to a temp folder for every photo asked for.
    /// </summary>
    internal class PlaceholderMedia : IMedia
    {
        private static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");

        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>
        /// Options are ignored and no picker or camera is shown; the real plugin applies the asked
        /// size and compression and gives null when the user cancels.
        /// </summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options) => Task.FromResult(WritePlaceholder());

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(WritePlaceholder());

        private static MediaFile WritePlaceholder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "quarolix-media");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(path, BlankPng);
            return new MediaFile(path);
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options);
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    /// <summary>
    /// A photo on disk.
    /// </summary>
    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public enum PhotoSize
    {
        Small
    }

    public enum CameraDevice
    {
        Front
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
        public bool SaveMetaData { get; set; }
    }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
        public bool SaveMetaData { get; set; }
        public bool SaveToAlbum { get; set; }
        public CameraDevice DefaultCamera { get; set; }
    }
}
