/*
 * Seek bar drawn and touched in mirror image, so its track runs right to left. Drawing is flipped
 * horizontally about the view's centre. Each touch's x position is mirrored the same way before
 * the base class handles it, keeping touches and the drawn thumb in line.
 */
#region

using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

#endregion

namespace QuaroLix.Droid.CustomViews
{
    public class ZALNODORReverseSeekBar : ZALNODORSeekBar
    {
        public ZALNODORReverseSeekBar(Context context) : base(context)
        {
        }

        public ZALNODORReverseSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ZALNODORReverseSeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs,
            defStyleAttr)
        {
        }

        public ZALNODORReverseSeekBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context,
            attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ZALNODORReverseSeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void OnDraw(Canvas canvas)
        {
            // The centre of the view is the pivot, so the flip keeps the bar in place.
            var px = Width / 2f;
            var py = Height / 2f;
            canvas.Scale(-1, 1, px, py);
            base.OnDraw(canvas);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Mirrors x to match the flipped drawing. For example, with a width of 200, a touch at
            // x 50 is handled as x 150.
            e.SetLocation(Width - e.GetX(), e.GetY());
            return base.OnTouchEvent(e);
        }
    }
}
