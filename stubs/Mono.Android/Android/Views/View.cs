// Stand-in for Mono.Android's Android.Views.View and its touch and click: a finger tap is a Down
// and an Up dispatched to the view; an Up that no touch listener consumed performs a click.
using System;
using Android.Content;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        IOnTouchListener touchListener;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public Android.Graphics.Drawables.Drawable Background { get; set; }

        public event EventHandler Click;

        /// <summary>
        /// This stub drops the padding, whereas Android's View stores it.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void SetOnTouchListener(IOnTouchListener listener) => touchListener = listener;

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (touchListener != null && touchListener.OnTouch(this, e))
                return true;
            // In this stub, any Up that no listener consumed performs a click. There is no check
            // that the view is clickable or that it received the Down, both of which Android's
            // touch handling requires.
            if (e.Action == MotionEventActions.Up)
                PerformClick();
            return true;
        }

        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>The whole tap: Down then Up, as a finger does.</summary>
        public void Tap()
        {
            DispatchTouchEvent(new MotionEvent(MotionEventActions.Down));
            DispatchTouchEvent(new MotionEvent(MotionEventActions.Up));
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }
    }

    public enum MotionEventActions { Down = 0, Up = 1 }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action) { Action = action; }
        public MotionEventActions Action { get; }
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public static Color Transparent => default;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Android.Graphics.Color color) { }
    }
}
