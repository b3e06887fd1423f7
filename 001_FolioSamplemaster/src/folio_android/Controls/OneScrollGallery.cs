/*
 * A Gallery that ignores flings and only takes over touch gestures that are clearly horizontal,
 * leaving vertical drags to its children.
 */
using System;

using Android.Content;
using Android.Widget;
using Android.Util;
using Android.Views;

namespace folio_android.Controls
{
	public class OneScrollGallery : Gallery
	{
		public OneScrollGallery(Context context) : base(context)
		{
            this.SetClipChildren(true);
		}
	    
		public OneScrollGallery(Context context, IAttributeSet attrs)	: base(context, attrs)
		{
            this.SetClipChildren(true);
		}
	    
		public OneScrollGallery(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
            this.SetClipChildren(true);
		}
	    
		/// <summary>
		/// Returning true without calling the base consumes the fling, so a fast swipe does not run
		/// the Gallery's own fling scroll.
		/// </summary>
		public override bool OnFling(Android.Views.MotionEvent e1, Android.Views.MotionEvent e2, float velocityX, float velocityY)
		{
			return true;
		}

		
		private int slop;
	    private float initialX;
	    private float initialY;

        public override bool OnInterceptTouchEvent(MotionEvent ev)
		{
	        this.slop = 8;
	        switch (ev.Action)
			{
	            case MotionEventActions.Down:
	                // Feeds the down event to the Gallery itself so it knows where the gesture
	                // began; returning false still lets the children receive it.
	                this.OnTouchEvent(ev);
	                this.initialX = ev.GetX();
	                this.initialY = ev.GetY();
	                return false;
	            case MotionEventActions.Move:
	                float diffX = Math.Abs(ev.GetX() - this.initialX);
	                float diffY = Math.Abs(ev.GetY() - this.initialY);
	                // The threshold is 8 pixels: a move of 10 across and 3 down is intercepted,
	                // while 5 across and 20 down is left to the child.
	                if ((diffY > diffX) && (diffY > this.slop))
	                    return false;
	                return (diffX > this.slop);
	        }
	        // Up, cancel and any other actions use the Gallery's default interception.
	        return base.OnInterceptTouchEvent(ev);
	    }
	}
}
