/*
 * Builds fresh option objects for the media plugin's picker and camera, so one caller's changes
 * never reach later calls. Both use small size and the same compression quality and drop metadata.
 * The camera also starts on the front device and skips the album.
 */
using Plugin.Media.Abstractions;

namespace Core.Domain.Photo
{
    public static class PhotoSettings
    {
        public static PickMediaOptions GeneratePickPhotoSettings()
        {
            return new PickMediaOptions
            {
                PhotoSize = PhotoSize.Small, 
                CompressionQuality = 50,
                SaveMetaData = false
            };
        }

        public static StoreCameraMediaOptions GenerateTakePhotoSettings()
        {
            return new StoreCameraMediaOptions
            {
                PhotoSize = PhotoSize.Small,
                CompressionQuality = 50,
                SaveToAlbum = false,
                SaveMetaData = false,
                DefaultCamera = CameraDevice.Front
            };
        }
    }
}
