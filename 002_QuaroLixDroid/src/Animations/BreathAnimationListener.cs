/*
 * Chains animations on one view: when the watched animation ends, the stored next animation starts
 * on the same view. Repeat and start events are ignored.
 */
using System;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;

namespace QuaroLix.Droid.Animations
{
	public class BreathAnimationListener : Java.Lang.Object, Animation.IAnimationListener
	{
		private View _view;
		private Animation _nextAnimation;

		public BreathAnimationListener(View view, Animation nextAnimation)
		{
			_view = view;
			_nextAnimation = nextAnimation;
		}

		public void OnAnimationEnd(Animation animation)
		{
            _view.StartAnimation(_nextAnimation);
		}

		public void OnAnimationRepeat(Animation animation)
		{
		}

		public void OnAnimationStart(Animation animation)
		{
		}
	}
}
