/*
 * Seek bar with a helper that limits its progress against a second bar, so the two progress values
 * together never exceed the other bar's Max.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace QuaroLix.Droid.CustomViews
{
    public class ZALNODORSeekBar : SeekBar
    {
        public ZALNODORSeekBar(Context context) : base(context)
        {
        }

        public ZALNODORSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ZALNODORSeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ZALNODORSeekBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ZALNODORSeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public void Limit(ZALNODORSeekBar inRelationWith)
        {
            // Room left on the other bar. For example, with Max 100 and Progress 30, this bar is
            // capped at 70.
            var maxValue = inRelationWith.Max - inRelationWith.Progress;
            // Only lowers progress; a value at or under the cap is kept.
            Progress = Progress > maxValue ? maxValue : Progress;
        }
    }
}
