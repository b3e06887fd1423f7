/*
 * A ScrollView that lets its content overscroll vertically by up to 120 density-independent
 * pixels. Every scroll change is reported both through the ScrollEvent event and through the
 * ScrollListener delegate.
 */
using System;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Views;

namespace folio_android.Controls
{
	class OBScrollView : ScrollView
	{
		// Events / Callbacks
		public event EventHandler ScrollEvent;
        public Action<OBScrollView, int, int, int, int> ScrollListener;

		// Members
		private int m_iOverscroll;

		// Constructors
		public OBScrollView(Context context) : base(context)
		{
			this.Init(context);
		}

		public OBScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			this.Init(context);
		}

		public OBScrollView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			this.Init(context);
		}

		private void Init(Context context)
		{
			Display display = context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>().DefaultDisplay;
			DisplayMetrics metrics = new DisplayMetrics();
			display.GetMetrics(metrics);
			// Converts 120 dp to pixels; at density 2.0 the limit is 240 px.
			this.m_iOverscroll = (int)(120 * metrics.Density);
		}

		// Overrides
		protected override bool OverScrollBy(int deltaX, int deltaY, int scrollX, int scrollY, int scrollRangeX, int scrollRangeY, int maxOverScrollX, int maxOverScrollY, bool isTouchEvent)
		{
			// Only the vertical limit is replaced; the horizontal limit passes through unchanged.
			return base.OverScrollBy(deltaX, deltaY, scrollX, scrollY, scrollRangeX, scrollRangeY, maxOverScrollX, this.m_iOverscroll, isTouchEvent);
		}

		protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
		{
			base.OnScrollChanged(l, t, oldl, oldt);

			// The event fires first, then the listener gets the new and old left and top offsets.
			if (this.ScrollEvent != null)
				this.ScrollEvent(this, new EventArgs());

            if (this.ScrollListener != null)
                this.ScrollListener(this, l, t, oldl, oldt);
		}
	}
}
