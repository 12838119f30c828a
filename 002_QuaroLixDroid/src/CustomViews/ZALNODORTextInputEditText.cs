/*
 * Material text input field that shows white text and a white hint, and closes the soft keyboard
 * through the MainActivity on Done, on Back and on losing focus. Each keyboard call passes this
 * view's window token. With a context that is not a MainActivity, those handlers skip it.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Google.Android.Material.TextField;
using QuaroLix.Droid.Main;

namespace QuaroLix.Droid.CustomViews
{
    public class ZALNODORTextInputEditText : TextInputEditText
    {
        public ZALNODORTextInputEditText(Context context) : base(context)
        {
        }

        public ZALNODORTextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ZALNODORTextInputEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ZALNODORTextInputEditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            
            // Colours are set after inflation, so they replace any text or hint colour from the
            // layout.
            SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.zalnodorWhite)));
            SetHintTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.zalnodorWhite)));
        }

        public override void OnEditorAction(ImeAction actionCode)
        {
            // Default Done handling runs after the keyboard is closed.
            if (actionCode == ImeAction.Done)
            {
                (Context as MainActivity)?.CloseKeyboardAndRequestFocus(WindowToken);
            }
            
            base.OnEditorAction(actionCode);
        }

        public override bool OnKeyPreIme(Keycode keyCode, KeyEvent e)
        {
            // Returning true consumes Back before the keyboard or the activity can act on it.
            if (keyCode == Keycode.Back)
            {
                (Context as MainActivity)?.CloseKeyboardAndRequestFocus(WindowToken);
                return true;
            }

            return base.OnKeyPreIme(keyCode, e);
        }

        protected override void OnFocusChanged(bool gainFocus, [GeneratedEnum] FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);

            // Only a loss of focus closes the keyboard; base focus handling has already run.
            if (!gainFocus)
            {
                (Context as MainActivity)?.CloseKeyboardAndRequestFocus(WindowToken);
            }
        }
    }
}
