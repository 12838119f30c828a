/*
 * Forwards each new image from an ImageReader to the owner fragment's ShowPreview, running that
 * work on the fragment's background handler rather than on the thread of this callback.
 */
using System;
using Android.Media;
using Java.Lang;

namespace QuaroLix.Droid.Camera.Listeners
{
    public class ImageAvailableListener : Java.Lang.Object, ImageReader.IOnImageAvailableListener
    {
        private readonly CameraFragment owner;

        public ImageAvailableListener(CameraFragment fragment)
        {
            owner = fragment;
        }

        public void OnImageAvailable(ImageReader reader)
        {
            owner.mBackgroundHandler.Post(new Action(() =>
            {
                owner.ShowPreview(reader.AcquireNextImage());
            }));
        }
    }
}
