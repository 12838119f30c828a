/*
 * Hands control back to the owner fragment through UnlockFocus when a capture using this callback
 * completes; only OnCaptureCompleted is overridden, so the other capture callbacks keep the base
 * behaviour.
 */
using System;
using Android.Hardware.Camera2;
using Android.Util;

namespace QuaroLix.Droid.Camera.Listeners
{
    public class CameraCaptureStillPictureSessionCallback : CameraCaptureSession.CaptureCallback
    {
        private static readonly string TAG = typeof(CameraCaptureStillPictureSessionCallback).Name;

        private readonly CameraFragment owner;

        public CameraCaptureStillPictureSessionCallback(CameraFragment owner)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            this.owner = owner;
        }

        public override void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
        {
            owner.UnlockFocus();
        }
    }
}
