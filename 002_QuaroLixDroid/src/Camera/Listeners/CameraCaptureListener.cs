/*
 * Drives a still capture from the results of a Camera2 capture session. Both partial and completed
 * results go to Process, which reads the owner fragment's mState together with the auto-focus and
 * auto-exposure states of each result. From these it decides whether to take the picture now,
 * start precapture metering, or wait for a later result. mState is a field shared with
 * CameraFragment; this class only moves it forward, from waiting for the focus lock through the
 * precapture phases to picture taken.
 */
using System;
using Android.Hardware.Camera2;
using Java.Lang;

namespace QuaroLix.Droid.Camera.Listeners
{
    public class CameraCaptureListener : CameraCaptureSession.CaptureCallback
    {
        private readonly CameraFragment owner;

        public CameraCaptureListener(CameraFragment owner)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            this.owner = owner;
        }

        /// <summary>
        /// Completed results carry the final metadata and get the same state check as partial ones.
        /// </summary>
        public override void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
        {
            Process(result);
        }

        /// <summary>
        /// Partial results are checked too, so the sequence can move on as soon as an early result
        /// reports the needed state, without waiting for the full frame result.
        /// </summary>
        public override void OnCaptureProgressed(CameraCaptureSession session, CaptureRequest request, CaptureResult partialResult)
        {
            Process(partialResult);
        }

        /// <summary>
        /// Any mState not listed below, such as STATE_PICTURE_TAKEN, falls through the switch, so
        /// results that arrive after the capture has started change nothing.
        /// </summary>
        private void Process(CaptureResult result)
        {
            switch (owner.mState)
            {
                case CameraFragment.STATE_WAITING_LOCK:
                    {
                        // A null AF state means the device reports none, so the picture is taken
                        // at once rather than waiting for a lock that can never be seen. If AF is
                        // neither focused-locked nor not-focused-locked, nothing happens and the
                        // next result is checked.
                        var afState = (Integer)result.Get(CaptureResult.ControlAfState);

                        if (afState == null)
                        {
                            // mState is set before CaptureStillPicture so that later results in
                            // the same session match no case and cannot start a second capture.
                            owner.mState = CameraFragment.STATE_PICTURE_TAKEN;
                            owner.CaptureStillPicture();
                        }
                        else if ((((int)ControlAFState.FocusedLocked) == afState.IntValue()) || (((int)ControlAFState.NotFocusedLocked) == afState.IntValue()))
                        {
                            // CONTROL_AE_STATE can be null on some devices
                            Integer aeState = (Integer)result.Get(CaptureResult.ControlAeState);
                            // Focus is locked; if exposure has already converged, no precapture
                            // metering is needed and the picture is taken directly, otherwise
                            // RunPrecaptureSequence is called first.
                            if (aeState == null || aeState.IntValue() == ((int)ControlAEState.Converged))
                            {
                                owner.mState = CameraFragment.STATE_PICTURE_TAKEN;
                                owner.CaptureStillPicture();
                            }
                            else
                            {
                                owner.RunPrecaptureSequence();
                            }
                        }
                    }
                    break;

                case CameraFragment.STATE_WAITING_PRECAPTURE:
                    {
                        // CONTROL_AE_STATE can be null on some devices
                        Integer aeState = (Integer)result.Get(CaptureResult.ControlAeState);
                        // This phase only waits for auto-exposure to enter Precapture or
                        // FlashRequired, which shows the trigger took effect; any other state
                        // leaves mState unchanged until a later result.
                        if (aeState == null || aeState.IntValue() == ((int)ControlAEState.Precapture) || aeState.IntValue() == ((int)ControlAEState.FlashRequired))
                        {
                            owner.mState = CameraFragment.STATE_WAITING_NON_PRECAPTURE;
                        }
                    }
                    break;

                case CameraFragment.STATE_WAITING_NON_PRECAPTURE:
                    {
                        // CONTROL_AE_STATE can be null on some devices
                        Integer aeState = (Integer)result.Get(CaptureResult.ControlAeState);
                        // Any AE state other than Precapture means metering has ended, whatever
                        // its outcome, so the capture goes ahead.
                        if (aeState == null || aeState.IntValue() != ((int)ControlAEState.Precapture))
                        {
                            owner.mState = CameraFragment.STATE_PICTURE_TAKEN;
                            owner.CaptureStillPicture();
                        }
                    }
                    break;
            }
        }
    }
}
