/*
 * A WebView that reports a tap as WVClick and passes every other touch to normal WebView handling.
 * A tap is a down and an up whose positions differ by at most 8 density-scaled pixels on each
 * axis.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Cymetra;
using Java.Lang;

using Norralor;

namespace folio_android.Controls
{
    public class TouchHandleWebView:WebView
	{
		Context m_context;
		float m_fDownX;
		float m_fDownY;

		public TouchHandleWebView(Context context) : base(context) {
			Init (context);
		}
		public TouchHandleWebView(Context context, IAttributeSet attrs) : base(context, attrs) {
			Init (context);
		}
		public TouchHandleWebView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {
			Init (context);
		}
		
		private void Init(Context context)
		{
			m_context = context;
		}
		
		public override bool OnTouchEvent (MotionEvent e)
		{
			switch (e.Action) {
				case MotionEventActions.Down:
					m_fDownX = e.GetX ();
					m_fDownY = e.GetY ();
					break;
				case MotionEventActions.Up:
					// Example: at density 2.0 the slop is 16 px.
					float slop = 8.0f * ((MyApp)m_context.ApplicationContext).m_metrics.Density;
					if (System.Math.Abs (e.GetX () - m_fDownX) <= slop && System.Math.Abs(e.GetY () - m_fDownY) <= slop) {
						if (WVClick != null) {
							WVClick (this, new EventArgs ());
						}
						// A tap's Up returns false without reaching base.OnTouchEvent, so the
						// WebView itself does not process that release.
						return false;
					}
						
					break;
			}

			// we're getting the raw events, so obey touch mode or scrollling gets wigged				
			return base.OnTouchEvent (e);
		}
					
		public event EventHandler<EventArgs> WVClick;
	}
}
