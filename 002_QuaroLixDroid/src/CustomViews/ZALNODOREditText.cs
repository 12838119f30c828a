/*
 * Text field that, when the containing context is the MainActivity, closes the soft keyboard
 * through that activity on Back, on the Done action and on losing focus. After inflation it sets a
 * hint of "-" when the layout gave none, and always colours the hint light pink. Each keyboard
 * call uses this view's window token. With any other context, those handlers skip the call.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using QuaroLix.Droid.Main;

namespace QuaroLix.Droid.CustomViews
{
    public class ZALNODOREditText : EditText
    {
        public ZALNODOREditText(Context context) : base(context)
        {
        }

        public ZALNODOREditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ZALNODOREditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ZALNODOREditText(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ZALNODOREditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            
            // Gives the field a visible placeholder even when the layout sets no hint.
            if (string.IsNullOrEmpty(Hint))
            {
                Hint = "-";
            }
            
            SetHintTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.zalnodorLightPink)));
        }

        public override bool OnKeyPreIme(Keycode keyCode, KeyEvent e)
        {
            // Handled before the keyboard sees the key; returning true consumes Back, so the
            // default IME or activity handling of Back does not run.
            if (keyCode == Keycode.Back)
            {
                (Context as MainActivity)?.CloseKeyboardAndRequestFocus(WindowToken);
                return true;
            }

            return base.OnKeyPreIme(keyCode, e);
        }

        public override void OnEditorAction([GeneratedEnum] ImeAction actionCode)
        {
            if (actionCode == ImeAction.Done)
            {
                (Context as MainActivity)?.CloseKeyboardAndRequestFocus(WindowToken);
            }
            
            // Default Done handling still runs after the keyboard is closed.
            base.OnEditorAction(actionCode);
        }

        protected override void OnFocusChanged(bool gainFocus, [GeneratedEnum] FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            // Base focus handling runs first; only a loss of focus closes the keyboard.
            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);

            if (!gainFocus)
            {
                (Context as MainActivity)?.CloseKeyboardAndRequestFocus(WindowToken);
            }
        }
    }
}
