/*
 * Animates a view's rotation during an AndroidX scene transition. Both capture methods store the
 * view's Rotation under one shared key. CreateAnimator then compares the start and end values and
 * returns an ObjectAnimator only when they differ.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Runtime;
using Android.Views;
using AndroidX.Transitions;
using Java.Lang;

namespace QuaroLix.Droid.Transitions
{
    public class Rotate : Transition
    {
        private const string PROPNAME_ROTATION = "android:rotate:rotation";

        public Rotate()
        { }

        /// <summary>
        /// Binding constructor that the Xamarin runtime uses to wrap an existing Java object.
        /// </summary>
        public Rotate(IntPtr handle,  JniHandleOwnership transfer) : base(handle, transfer)
        {
            
        }

        public override void CaptureStartValues(TransitionValues transitionValues)
        {
            transitionValues.Values[PROPNAME_ROTATION] = transitionValues.View.Rotation;
        }

        public override void CaptureEndValues(TransitionValues transitionValues)
        {
            transitionValues.Values[PROPNAME_ROTATION] = transitionValues.View.Rotation;
        }

        public override Animator CreateAnimator(ViewGroup sceneRoot, TransitionValues startValues, TransitionValues endValues)
        {
            // A view that is missing from either scene gets no rotation animation.
            if (startValues == null || endValues == null)
                return null;

            var view = endValues.View;
            var startRotation = (float)startValues.Values[PROPNAME_ROTATION];
            var endRotation = (float)endValues.Values[PROPNAME_ROTATION];

            if (startRotation != endRotation)
            {
                // The view already shows its end rotation when this runs, so it is reset to the
                // start value first. For example, start 0 and end 90 animates from 0 to 90 instead
                // of jumping straight to 90.
                view.Rotation = startRotation;
                return ObjectAnimator.OfFloat(view, "Rotation", startRotation, endRotation);
            }

            return null;
        }
    }
}
