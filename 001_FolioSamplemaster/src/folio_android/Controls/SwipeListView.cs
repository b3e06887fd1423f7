/*
 * A ListView that detects horizontal swipes, taps and long presses itself and lets one row at a
 * time slide open to the left. DispatchTouchEvent feeds every touch to a GestureDetector before
 * normal list handling. The nested GestureListener classifies each gesture and raises events that
 * Init maps to list positions. A left swipe calls HandleSwipe, which closes any open row, records
 * the new one and animates its inbox_item_container left; SwipeAnimationListener then sets its
 * final margin. A tap on another row, or any touch-scroll of the list, closes the open row through
 * HideLastPosition.
 */
using System;

using Android.Content;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Util;

using Cymetra;
using Norralor;

namespace folio_android.Controls
{
    public class SwipeListView : ListView, AbsListView.IRecyclerListener
    {
		private GestureListener m_gestureListener;
		private GestureDetector m_gestureDetector;
		
		private Context m_context;
		public event Action<int> ClickEvent;
		public event Action<int> LongClickEvent;
		
    	/// <summary>
    	/// Holds the open row's child index (adapter position minus FirstVisiblePosition), not its
    	/// adapter position; -1 means no row is open.
    	/// </summary>
    	private int m_iOpenPosition = -1;
		#region Constructors
		public SwipeListView(Context context) : base (context) {
				Init (context);
			}
        	public SwipeListView(Context context, IAttributeSet attrs) : base(context, attrs) {
				Init (context);
			}
			public SwipeListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {
				Init (context);
			}
		#endregion
		
		
		private void Init(Context context)
		{
			Log.Debug ("Vanity", "SwipeListView:Init() called");
			
			m_context = context;
			
			m_gestureListener = new GestureListener ();
			m_gestureListener.LeftEvent += delegate (MotionEvent first, MotionEvent second) {
				Log.Debug ("Vanity", "m_gestureListener:LeftEvent called");
				
				// Uses the end point of the fling, so the row under the finger when it lifts is
				// the one that opens.
				int position = PointToPosition ((int)second.GetX (), (int)second.GetY ());
				HandleSwipe (position, true);
			};
			m_gestureListener.ClickEvent += delegate (MotionEvent e) {
				int position = PointToPosition ((int)e.GetX (), (int)e.GetY ());
				Log.Debug ("Vanity", "m_gestureListener.ClickEvent(), position=" + position.ToString ());
				
				// clicked on another row while one is open -- close the open one
				if (m_iOpenPosition > -1 && position - FirstVisiblePosition != m_iOpenPosition) {
					Log.Debug ("Vanity", "position already open, closing last one");

					HideLastPosition ();
				}
				
				// Subscribers get the adapter position from PointToPosition, which is -1 when the
				// tap is not on a row.
				if (ClickEvent != null) {
					Log.Debug ("Vanity", "Calling ClickEvent() with position");
					ClickEvent (position);
				}
			};
			m_gestureListener.LongClickEvent += delegate (MotionEvent e) {
				int position = PointToPosition ((int)e.GetX (), (int)e.GetY ());
				Log.Debug ("Vanity", "m_gestureListener.LongClickEvent(), position=" + position.ToString ());
				
				if (LongClickEvent != null) {
					Log.Debug ("Vanity", "Calling LongClickEvent() with position");
					LongClickEvent (position);
				}
			};
			m_gestureDetector = new GestureDetector (m_context, m_gestureListener);

			// Child indexes shift once the list scrolls, so the stored open index would point at
			// the wrong row; the row is closed as soon as the user drags.
			this.ScrollStateChanged += delegate(object sender, ScrollStateChangedEventArgs e) {
				if (e.ScrollState == ScrollState.TouchScrollState)
				{
					// the list was dragged by user      
					HideLastPosition ();     
				}  
			};
		}

		private class SwipeAnimationListener: Java.Lang.Object, Animation.IAnimationListener {
			private View _v;
			private Context _c;

			public SwipeAnimationListener (Context context, View view)
			{
				_c = context;
				_v = view;
			}

			public void OnAnimationStart (Animation animation)
			{
				
			}
			
			public void OnAnimationRepeat (Animation animation)
			{
				
			}
			
			/// <summary>
			/// After the slide, the view is laid out at full screen width with a negative left
			/// margin of width/3.33, which holds it in the slid position. Example: 1080 px wide
			/// gives 1080/3.33 ≈ 324.3, truncated to a margin of -324.
			/// </summary>
			public void OnAnimationEnd (Animation animation)
			{
				// adjust widths so user can't swipe too much
				if (_v != null) {
					Android.Util.DisplayMetrics metrics = _c.Resources.DisplayMetrics;

					RelativeLayout.LayoutParams rlp = (RelativeLayout.LayoutParams)_v.LayoutParameters;
					rlp.Width = metrics.WidthPixels;
					rlp.LeftMargin = 0 - (int)(metrics.WidthPixels / 3.33);
					_v.LayoutParameters = rlp;
				}
			}
		}

        public void OnMovedToScrapHeap(View v)
        {
            System.Diagnostics.Debug.WriteLine("OnMovedToScrapHeap");

        }

        #region Properties
        public int OpenPosition {
			get {
				return m_iOpenPosition;
			}
		}
		
		public void HideOpenPosition()
		{
			HideLastPosition ();
		}
		#endregion
		

		/// <summary>
		/// Closes the row by setting the container's left margin back to 0. The index is cleared
		/// even when GetChildAt returns null because the row is no longer among the visible
		/// children.
		/// </summary>
		private void HideLastPosition()
		{
			if (m_iOpenPosition > -1) {
				View lastView = this.GetChildAt (m_iOpenPosition);

				if (lastView != null) {
					RelativeLayout.LayoutParams rlp = (RelativeLayout.LayoutParams)lastView.FindViewById (Cymetra.Resource.Id.inbox_item_container).LayoutParameters;
					rlp.LeftMargin = 0;
					lastView.FindViewById (Cymetra.Resource.Id.inbox_item_container).LayoutParameters = rlp;
				
					m_iOpenPosition = -1;
				}
				else {			
					m_iOpenPosition = -1;
				}
			}
		}
		
        public override bool DispatchTouchEvent(MotionEvent ev)
        {
			// The detector sees every event, even ones a child will consume. The event is still
			// dispatched normally, so scrolling and child clicks keep working.
			m_gestureDetector.OnTouchEvent (ev);
			return base.DispatchTouchEvent(ev);
        }
        
        private void HandleSwipe(int iPosition, bool bLeftSwipe)
        {
			// Converts the adapter position to a child index. The cast requires every row root to
			// be a RelativeLayout.
			RelativeLayout rl = (RelativeLayout)GetChildAt ((iPosition - FirstVisiblePosition));
			
			Log.Debug ("Vanity", "HandleSwipe() called, position=" + iPosition.ToString ());

			// The previous row is closed before m_iOpenPosition is overwritten, which keeps at
			// most one row open.
			HideLastPosition ();

			m_iOpenPosition = iPosition - FirstVisiblePosition;
			
			Log.Debug ("Vanity", "Loading animation");
			Animation animation = AnimationUtils.LoadAnimation (m_context, Cymetra.Resource.Animation.slide_left);
			
			Log.Debug ("Vanity", "Setting animation listener");
			animation.SetAnimationListener (new SwipeAnimationListener (m_context, rl.FindViewById (Cymetra.Resource.Id.inbox_item_container))); 
			
			Log.Debug ("Vanity", "Starting animation");
			rl.Tag = 1;
			rl.FindViewById (Cymetra.Resource.Id.inbox_item_container).StartAnimation (animation);
        }

		private class GestureListener: Java.Lang.Object, GestureDetector.IOnGestureListener
		{
			/// <summary>
			/// These thresholds are raw pixels and are not scaled by density.
			/// </summary>
			private static int SWIPE_MAX_OFF_PATH = 250;
			private static int SWIPE_MIN_DISTANCE = 40;
			private static int SWIPE_THRESHOLD_VELOCITY = 80;
			
			private static int SLOP_FACTOR = 8;
			
			int m_iLastX = -1;
			int m_iLastY = -1;
			
			public GestureListener() : base() {}
			
			public event Action<MotionEvent> ClickEvent;
			public event Action<MotionEvent> LongClickEvent;
			
			public event Action<MotionEvent, MotionEvent> LeftEvent;
			public event Action<MotionEvent, MotionEvent> RightEvent;
			
			#region Implement Interface
			public bool OnFling (MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
			{
				try {
					// A fling that drifts more than 250 px vertically counts as scrolling and is
					// ignored.
					if (Math.Abs (e1.GetY () - e2.GetY ()) > SWIPE_MAX_OFF_PATH) {
						return false;
					}
					// A left swipe needs the start X to exceed the end X by more than 40 px with
					// horizontal speed above 80. Example: moving from 300 to 200 covers 100 px, so
					// with enough speed LeftEvent fires.
					if (e1.GetX () - e2.GetX () > SWIPE_MIN_DISTANCE && Math.Abs (velocityX) > SWIPE_THRESHOLD_VELOCITY) {
						// left swipe
						if (LeftEvent != null) {
							LeftEvent (e1, e2);
						}
					}
					else if (e2.GetX () - e1.GetX () > SWIPE_MIN_DISTANCE && Math.Abs (velocityX) > SWIPE_THRESHOLD_VELOCITY)  {
						// right swipe
						if (RightEvent != null) {
							RightEvent (e1, e2);
						}
					}
				}
				catch (Exception e) {
					// do nothing
				}
				
				// Returns true for every fling, including those that raise no event.
				return true;
			}

			public bool OnDown (MotionEvent e)
			{
				// Records the press point that OnLongPress and OnSingleTapUp compare against.
				m_iLastX = (int)e.GetX ();
				m_iLastY = (int)e.GetY ();
				
				return true;
			}

			public void OnLongPress (MotionEvent e)
			{
				// Fires only when the finger is less than 8 px from the down point on both axes.
				// Example: down at (100,50) and event at (105,52) passes, but (110,50) does not.
				if (Math.Abs (m_iLastX - (int)e.GetX ()) < SLOP_FACTOR && Math.Abs (m_iLastY - (int)e.GetY ()) < SLOP_FACTOR) {
					if (LongClickEvent != null) {
						LongClickEvent (e);
					}
				}
			}

			public bool OnScroll (MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
			{
				return true;
			}

			public void OnShowPress (MotionEvent e)
			{}

			public bool OnSingleTapUp (MotionEvent e)
			{
				if (Math.Abs (m_iLastX - (int)e.GetX ()) < SLOP_FACTOR && Math.Abs (m_iLastY - (int)e.GetY ()) < SLOP_FACTOR) {
					// human touch
					
					if (ClickEvent != null) {
						ClickEvent (e);
					}
				}
				
				return true;
			}
			#endregion
		}
    }
}
