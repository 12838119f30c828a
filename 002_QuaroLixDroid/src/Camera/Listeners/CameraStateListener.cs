/*
 * Reacts to the camera device opening, disconnecting or failing, and keeps the owner fragment's
 * device reference and open/close lock in step with it. Every callback releases the lock first, so
 * no outcome leaves it held. On success the device is stored and the preview session created; on
 * disconnect or error the device is closed and cleared, which makes
 * CameraCaptureSessionCallback.OnConfigured return early for any session still being set up.
 */
using System;
using Android.App;
using Android.Hardware.Camera2;

namespace QuaroLix.Droid.Camera.Listeners
{
    public class CameraStateListener : CameraDevice.StateCallback
    {
        private readonly CameraFragment owner;

        public CameraStateListener(CameraFragment owner)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            this.owner = owner;
        }

        public override void OnOpened(CameraDevice cameraDevice)
        {
            owner.mCameraOpenCloseLock.Release();
            owner.mCameraDevice = cameraDevice;
            owner.CreateCameraPreviewSession();
        }

        public override void OnDisconnected(CameraDevice cameraDevice)
        {
            owner.mCameraOpenCloseLock.Release();
            cameraDevice.Close();
            owner.mCameraDevice = null;
        }

        public override void OnError(CameraDevice cameraDevice, [Android.Runtime.GeneratedEnum] CameraError error)
        {
            owner.mCameraOpenCloseLock.Release();
            cameraDevice.Close();
            owner.mCameraDevice = null;
            // An error also finishes the hosting activity; Activity is null once the fragment is
            // detached, hence the null-conditional calls.
            var activity = owner?.Activity;

            activity?.Finish();
        }
    }
}
