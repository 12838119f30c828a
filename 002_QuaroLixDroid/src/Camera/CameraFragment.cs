using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Java.Lang;
using Java.Util.Concurrent;
using QuaroLix.Droid.Camera.Interfaces;
using QuaroLix.Droid.Camera.Listeners;

namespace QuaroLix.Droid.Camera
{
    /// <summary>
    /// Camera2 selfie screen: previews the front camera and, on the capture button, locks focus,
    /// takes one JPEG and hands its bytes to the ICamera receiver, then closes itself. The
    /// listeners in Camera/Listeners drive the capture states; all camera callbacks run on the
    /// main looper.
    /// </summary>
    public class CameraFragment : Fragment
    {
        public const int STATE_PREVIEW = 0;
        public const int STATE_WAITING_LOCK = 1;
        public const int STATE_WAITING_PRECAPTURE = 2;
        public const int STATE_WAITING_NON_PRECAPTURE = 3;
        public const int STATE_PICTURE_TAKEN = 4;

        private const int PictureWidth = 640;
        private const int PictureHeight = 480;

        public int mState = STATE_PREVIEW;
        // Released by the state listener on every device callback; with every callback on the
        // main looper, opening takes no permit.
        public Semaphore mCameraOpenCloseLock = new Semaphore(1);
        public CameraDevice mCameraDevice;
        public CameraCaptureSession mCaptureSession;
        public CaptureRequest mPreviewRequest;
        public CaptureRequest.Builder mPreviewRequestBuilder;
        public CameraCaptureListener mCaptureCallback;
        public Handler mBackgroundHandler;

        private TextureView _texture;
        private ImageReader _imageReader;
        private ICamera _cameraSelfie;

        public void SetCameraSelfie(ICamera camera)
        {
            _cameraSelfie = camera;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_camera, container, false);
            // Keeps touches from reaching the screen underneath.
            view.Clickable = true;
            _texture = view.FindViewById<TextureView>(Resource.Id.camera_texture);
            _texture.SurfaceTextureAvailable += (sender, args) => OpenCamera();
            view.FindViewById<Button>(Resource.Id.camera_capture).Click += (sender, args) => LockFocus();
            mCaptureCallback = new CameraCaptureListener(this);
            mBackgroundHandler = new Handler(Looper.MainLooper);
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            if (_texture.IsAvailable)
            {
                OpenCamera();
            }
        }

        public override void OnPause()
        {
            CloseCamera();
            base.OnPause();
        }

        private void OpenCamera()
        {
            var manager = (CameraManager)Activity.GetSystemService(Context.CameraService);
            var ids = manager.GetCameraIdList();
            var cameraId = ids.FirstOrDefault(id =>
                ((Integer)manager.GetCameraCharacteristics(id).Get(CameraCharacteristics.LensFacing))?.IntValue() == (int)LensFacing.Front) ?? ids[0];

            _imageReader = ImageReader.NewInstance(PictureWidth, PictureHeight, ImageFormatType.Jpeg, 1);
            _imageReader.SetOnImageAvailableListener(new ImageAvailableListener(this), mBackgroundHandler);
            manager.OpenCamera(cameraId, new CameraStateListener(this), mBackgroundHandler);
        }

        private void CloseCamera()
        {
            mCaptureSession?.Close();
            mCaptureSession = null;
            mCameraDevice?.Close();
            mCameraDevice = null;
            _imageReader?.Close();
            _imageReader = null;
        }

        /// <summary>
        /// Called once the camera is open: the preview goes to the texture, and the session also
        /// takes the JPEG reader's surface for the still picture.
        /// </summary>
        public void CreateCameraPreviewSession()
        {
            _texture.SurfaceTexture.SetDefaultBufferSize(PictureWidth, PictureHeight);
            var surface = new Surface(_texture.SurfaceTexture);
            mPreviewRequestBuilder = mCameraDevice.CreateCaptureRequest(CameraTemplate.Preview);
            mPreviewRequestBuilder.AddTarget(surface);
            mCameraDevice.CreateCaptureSession(new List<Surface> { surface, _imageReader.Surface }, new CameraCaptureSessionCallback(this), mBackgroundHandler);
        }

        private void LockFocus()
        {
            if (mCaptureSession == null)
            {
                return;
            }

            mPreviewRequestBuilder.Set(CaptureRequest.ControlAfTrigger, (int)ControlAFTrigger.Start);
            mState = STATE_WAITING_LOCK;
            mCaptureSession.Capture(mPreviewRequestBuilder.Build(), mCaptureCallback, mBackgroundHandler);
        }

        public void RunPrecaptureSequence()
        {
            mPreviewRequestBuilder.Set(CaptureRequest.ControlAePrecaptureTrigger, (int)ControlAEPrecaptureTrigger.Start);
            mState = STATE_WAITING_PRECAPTURE;
            mCaptureSession.Capture(mPreviewRequestBuilder.Build(), mCaptureCallback, mBackgroundHandler);
        }

        public void CaptureStillPicture()
        {
            var builder = mCameraDevice.CreateCaptureRequest(CameraTemplate.StillCapture);
            builder.AddTarget(_imageReader.Surface);
            builder.Set(CaptureRequest.ControlAfMode, (int)ControlAFMode.ContinuousPicture);
            SetAutoFlash(builder);
            mCaptureSession.StopRepeating();
            mCaptureSession.Capture(builder.Build(), new CameraCaptureStillPictureSessionCallback(this), mBackgroundHandler);
        }

        /// <summary>
        /// The screen closes once the picture is delivered, so only the state goes back to preview.
        /// </summary>
        public void UnlockFocus()
        {
            mState = STATE_PREVIEW;
        }

        public void SetAutoFlash(CaptureRequest.Builder requestBuilder)
        {
            requestBuilder.Set(CaptureRequest.ControlAeMode, (int)ControlAEMode.OnAutoFlash);
        }

        /// <summary>
        /// Copies the JPEG bytes out of the image, hands them to the receiver set through
        /// SetCameraSelfie and removes this screen.
        /// </summary>
        public void ShowPreview(Image image)
        {
            var buffer = image.GetPlanes()[0].Buffer;
            var bytes = new byte[buffer.Remaining()];
            buffer.Get(bytes);
            image.Close();

            _cameraSelfie?.SavePicture(bytes);
            Activity.SupportFragmentManager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
        }

        public void ShowToast(string text)
        {
            Toast.MakeText(Activity, text, ToastLength.Short).Show();
        }
    }
}
