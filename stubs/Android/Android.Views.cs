// Stand-in for Android.Views (no Android SDK here): plain views that keep what is set and raise their events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3,
	}

	[Flags]
	public enum SystemUiFlags
	{
		Visible = 0,
		HideNavigation = 0x2,
		Fullscreen = 0x4,
		LayoutHideNavigation = 0x200,
		LayoutFullscreen = 0x400,
		ImmersiveSticky = 0x1000,
	}

	// A struct (not an enum) so that both SystemUiFlags and a cast int can be assigned to View.SystemUiVisibility.
	public struct StatusBarVisibility
	{
		public int Value;

		public static explicit operator StatusBarVisibility(int value)
		{
			return new StatusBarVisibility { Value = value };
		}

		public static implicit operator StatusBarVisibility(SystemUiFlags flags)
		{
			return new StatusBarVisibility { Value = (int)flags };
		}
	}

	[Flags]
	public enum WindowManagerFlags
	{
		KeepScreenOn = 0x80,
		HardwareAccelerated = 0x1000000,
	}

	public enum WindowFeatures
	{
		NoTitle = 1,
	}

	public enum LayerType
	{
		None = 0,
		Software = 1,
		Hardware = 2,
	}

	[Flags]
	public enum GravityFlags
	{
		Top = 0x30,
		Center = 0x11,
	}

	public enum MeasureSpecMode
	{
		Unspecified = 0,
		Exactly = 0x40000000,
		AtMost = unchecked((int)0x80000000),
	}

	public class MotionEvent : Java.Lang.Object
	{
		public MotionEventActions Action { get; set; }
		public float RawX { get; set; }
		public float RawY { get; set; }
		float m_x, m_y;

		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
		{
			// Only the action and the position are kept. The times and meta state are dropped, and
			// the raw position equals the position. In Android, GetX and GetY are relative to the
			// view that receives the event, while RawX and RawY are relative to the screen.
			return new MotionEvent { Action = action, m_x = x, m_y = y, RawX = x, RawY = y };
		}

		public float GetX()
		{
			return m_x;
		}

		public float GetY()
		{
			return m_y;
		}
	}

	public class View : Java.Lang.Object
	{
		public View(Context context)
		{
			Context = context;
		}

		public View(Context context, IAttributeSet attrs) : this(context)
		{
		}

		public View(Context context, IAttributeSet attrs, int defStyle) : this(context)
		{
		}

		public Context Context { get; private set; }
		public Android.Content.Res.Resources Resources { get { return Context.Resources; } }
		public virtual int Id { get; set; }
		public virtual object Tag { get; set; }
		public virtual ViewStates Visibility { get; set; }
		public virtual bool Enabled { get; set; } = true;
		public virtual bool Clickable { get; set; }
		public virtual bool LongClickable { get; set; }
		public virtual bool Focusable { get; set; }
		public virtual bool FocusableInTouchMode { get; set; }
		public virtual bool Selected { get; set; }
		public virtual bool VerticalScrollBarEnabled { get; set; } = true;
		public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
		public ViewGroup Parent { get; internal set; }
		public Drawable Background { get; private set; }
		public LayerType LayerType { get; private set; }
		public StatusBarVisibility SystemUiVisibility { get; set; }
		public Animation Animation { get; set; }
		public int ScrollX { get; private set; }
		public int ScrollY { get; private set; }
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }
		public Java.Lang.Object WindowToken { get; } = new Java.Lang.Object();
		public bool HasFocus { get; private set; }

		public event EventHandler Click;
		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler<FocusChangeEventArgs> FocusChange;

		IOnTouchListener m_touchListener;

		public void SetOnTouchListener(IOnTouchListener listener)
		{
			m_touchListener = listener;
		}

		public virtual bool PerformClick()
		{
			if (Click == null)
			{
				return false;
			}
			Click(this, EventArgs.Empty);
			return true;
		}

		// As Android: the touch listener and Touch handlers first, then OnTouchEvent.
		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			if (m_touchListener != null && m_touchListener.OnTouch(this, e))
			{
				return true;
			}
			if (Touch != null)
			{
				var args = new TouchEventArgs(true, e);
				Touch(this, args);
				if (args.Handled)
				{
					return true;
				}
			}
			return OnTouchEvent(e);
		}

		public virtual bool OnTouchEvent(MotionEvent e)
		{
			// A clickable view clicks here on any Up, even when disabled or with no earlier Down
			// in it. Android clicks only for a press that began in an enabled view, and a disabled
			// clickable view consumes the event without clicking.
			if (e.Action == MotionEventActions.Up && Clickable)
			{
				return PerformClick();
			}
			return Clickable;
		}

		public bool Post(Action action)
		{
			Host.Post(action);
			return true;
		}

		/// <summary>
		/// Focus is given whatever Focusable and Visibility are, no other view loses focus, and the
		/// result is always true. Android gives focus only to a focusable, visible view and returns
		/// whether it took it.
		/// </summary>
		public bool RequestFocus()
		{
			if (!HasFocus)
			{
				HasFocus = true;
				if (FocusChange != null)
				{
					FocusChange(this, new FocusChangeEventArgs(true));
				}
			}
			return true;
		}

		public virtual void SetBackgroundColor(Color color)
		{
			Background = new ColorDrawable(color);
		}

		public void SetBackgroundDrawable(Drawable drawable)
		{
			Background = drawable;
		}

		public void SetLayerType(LayerType layerType, Paint paint)
		{
			LayerType = layerType;
		}

		public void StartAnimation(Animation animation)
		{
			Animation = animation;
			animation.Play();
		}

		/// <summary>As Android: the view left its window (taken out of a window's views, or its activity destroyed).</summary>
		protected virtual void OnDetachedFromWindow()
		{
		}

		internal virtual void DispatchDetachedFromWindow()
		{
			OnDetachedFromWindow();
		}

		// A window's decor view, the root of the views it shows.
		internal bool IsDecor;

		internal bool InWindow
		{
			get { return Parent != null ? Parent.InWindow : IsDecor; }
		}

		public void BringToFront()
		{
			if (Parent != null)
			{
				Parent.BringChildToFront(this);
			}
		}

		public void ScrollBy(int x, int y)
		{
			ScrollTo(ScrollX + x, ScrollY + y);
		}

		public void ScrollTo(int x, int y)
		{
			int oldX = ScrollX, oldY = ScrollY;
			ScrollX = x;
			ScrollY = y;
			if (oldX != x || oldY != y)
			{
				OnScrollChanged(x, y, oldX, oldY);
			}
		}

		protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt)
		{
		}

		// As Android: scrolls by the delta within the range plus the allowed over-scroll; true when the scroll was cut there.
		protected virtual bool OverScrollBy(int deltaX, int deltaY, int scrollX, int scrollY, int scrollRangeX, int scrollRangeY, int maxOverScrollX, int maxOverScrollY, bool isTouchEvent)
		{
			int x = Math.Max(-maxOverScrollX, Math.Min(scrollX + deltaX, scrollRangeX + maxOverScrollX));
			int y = Math.Max(-maxOverScrollY, Math.Min(scrollY + deltaY, scrollRangeY + maxOverScrollY));
			ScrollTo(x, y);
			return x != scrollX + deltaX || y != scrollY + deltaY;
		}

		// Nothing is drawn or measured by the stand-in: these only keep the Android call shapes.
		public void Invalidate()
		{
		}

		public void Layout(int l, int t, int r, int b)
		{
		}

		public void SetPadding(int left, int top, int right, int bottom)
		{
		}

		public void SetFadingEdgeLength(int length)
		{
		}

		protected virtual void OnDraw(Canvas canvas)
		{
		}

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			// The spec's size is taken in every mode. Android's default gives the suggested
			// minimum size for an Unspecified spec.
			SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
		}

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			MeasuredWidth = measuredWidth;
			MeasuredHeight = measuredHeight;
		}

		public View FindViewById(int id)
		{
			return FindViewTraversal(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewTraversal(id);
		}

		protected internal virtual View FindViewTraversal(int id)
		{
			// A view whose Id was never set has 0 here, so FindViewById(0) can find it. In Android
			// an unset id is -1 (NO_ID), and looking that up gives null.
			return Id == id ? this : null;
		}

		public static class MeasureSpec
		{
			public static MeasureSpecMode GetMode(int measureSpec)
			{
				return (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
			}

			public static int GetSize(int measureSpec)
			{
				return measureSpec & 0x3FFFFFFF;
			}
		}

		public interface IOnTouchListener
		{
			bool OnTouch(View v, MotionEvent e);
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e)
			{
				Handled = handled;
				Event = e;
			}

			public bool Handled { get; set; }
			public MotionEvent Event { get; private set; }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus)
			{
				HasFocus = hasFocus;
			}

			public bool HasFocus { get; private set; }
		}
	}

	public class ViewGroup : View
	{
		readonly List<View> m_children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ViewGroup(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		public int ChildCount { get { return m_children.Count; } }

		public View GetChildAt(int index)
		{
			return index >= 0 && index < m_children.Count ? m_children[index] : null;
		}

		public virtual void AddView(View child)
		{
			AddView(child, -1);
		}

		public virtual void AddView(View child, int index)
		{
			if (child.Parent != null)
			{
				throw new InvalidOperationException("The specified child already has a parent.");
			}
			child.Parent = this;
			m_children.Insert(index < 0 ? m_children.Count : index, child);
		}

		public virtual void AddView(View child, LayoutParams lp)
		{
			child.LayoutParameters = lp;
			AddView(child);
		}

		public virtual void RemoveView(View child)
		{
			if (m_children.Remove(child))
			{
				child.Parent = null;
				if (InWindow)
				{
					child.DispatchDetachedFromWindow();
				}
			}
		}

		public virtual void RemoveAllViews()
		{
			bool inWindow = InWindow;
			foreach (View child in m_children)
			{
				child.Parent = null;
				if (inWindow)
				{
					child.DispatchDetachedFromWindow();
				}
			}
			m_children.Clear();
		}

		internal override void DispatchDetachedFromWindow()
		{
			foreach (View child in m_children)
			{
				child.DispatchDetachedFromWindow();
			}
			base.DispatchDetachedFromWindow();
		}

		public void BringChildToFront(View child)
		{
			if (m_children.Remove(child))
			{
				m_children.Add(child);
			}
		}

		public void SetClipChildren(bool clipChildren)
		{
		}

		public virtual bool OnInterceptTouchEvent(MotionEvent ev)
		{
			return false;
		}

		protected internal override View FindViewTraversal(int id)
		{
			if (Id == id)
			{
				return this;
			}
			foreach (View child in m_children)
			{
				View found = child.FindViewTraversal(id);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int FillParent = -1;
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height)
			{
			}

			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }
		}
	}

	public class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams() : base(MatchParent, MatchParent)
		{
		}
	}

	/// <summary>Builds views from the app's layout files (Resources/layout/NAME.xml, NAME from the app's Resource.Layout).</summary>
	public class LayoutInflater : Java.Lang.Object
	{
		internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

		public LayoutInflater(Context context)
		{
			Context = context;
		}

		public Context Context { get; private set; }

		/// <summary>As Android: with a root the view is added to it and the root returned, else the view.</summary>
		public View Inflate(int resource, ViewGroup root)
		{
			string name = Android.Content.Res.Resources.NameOf("Layout", resource);
			if (name == null)
			{
				throw new KeyNotFoundException("No layout resource 0x" + resource.ToString("x8"));
			}
			View view = Create(XDocument.Load(Path.Combine(Context.AppPath, "Resources", "layout", name + ".xml")).Root, null);
			if (root == null)
			{
				return view;
			}
			// Android also gives the inflated view layout params that the root makes from the
			// element's layout attributes. Here its LayoutParameters stay unset.
			root.AddView(view);
			return root;
		}

		// As Android: the element names a view class (short names in android.widget, android.view, android.webkit); it is made with
		// its (Context, IAttributeSet) constructor, its children added with layout params of the parent's kind.
		View Create(XElement element, ViewGroup parent)
		{
			string typeName = element.Name.LocalName;
			Assembly stub = typeof(View).Assembly;
			Type type = typeName.Contains('.') ? Host.AppAssembly.GetType(typeName) ?? stub.GetType(typeName)
				: stub.GetType("Android.Widget." + typeName) ?? stub.GetType("Android.Views." + typeName) ?? stub.GetType("Android.Webkit." + typeName);
			if (type == null)
			{
				throw new InvalidOperationException("Error inflating class " + typeName);
			}
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			ConstructorInfo withAttributes = type.GetConstructor(all, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
			View view = (View)(withAttributes != null
				? withAttributes.Invoke(BindingFlags.DoNotWrapExceptions, null, new object[] { Context, new LayoutAttributes(element) }, null)
				: type.GetConstructor(all, null, new[] { typeof(Context) }, null).Invoke(BindingFlags.DoNotWrapExceptions, null, new object[] { Context }, null));

			string id = Attribute(element, "id");
			if (id != null)
			{
				view.Id = Android.Content.Res.Resources.ValueOf("Id", id.Substring(id.IndexOf('/') + 1));
			}
			string visibility = Attribute(element, "visibility");
			if (visibility != null)
			{
				view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			}
			string text = Attribute(element, "text");
			if (text != null)
			{
				((Android.Widget.TextView)view).Text = text.StartsWith("@string/")
					? Context.Resources.GetString(Android.Content.Res.Resources.ValueOf("String", text.Substring(8))) : text;
			}
			string src = Attribute(element, "src");
			if (src != null)
			{
				((Android.Widget.ImageView)view).SetImageResource(Android.Content.Res.Resources.ValueOf("Drawable", src.Substring(src.IndexOf('/') + 1)));
			}
			string entries = Attribute(element, "entries");
			if (entries != null)
			{
				((Android.Widget.AdapterView)view).Adapter = new Android.Widget.EntriesAdapter(StringArray(entries.Substring(entries.IndexOf('/') + 1)));
			}

			if (parent != null)
			{
				// Only the three named sizes are read, so a dimension such as a dp value throws
				// here, where Android accepts it.
				int width = Dimension(Attribute(element, "layout_width")), height = Dimension(Attribute(element, "layout_height"));
				// Margins, gravity, weight and relative rules in the element are not read into
				// these params, as Android would read them.
				parent.AddView(view, parent is Android.Widget.RelativeLayout ? new Android.Widget.RelativeLayout.LayoutParams(width, height)
					: parent is Android.Widget.LinearLayout ? new Android.Widget.LinearLayout.LayoutParams(width, height)
					: new ViewGroup.MarginLayoutParams(width, height));
			}
			foreach (XElement child in element.Elements())
			{
				Create(child, (ViewGroup)view);
			}
			return view;
		}

		static string Attribute(XElement element, string name)
		{
			return (string)element.Attribute(AndroidNs + name);
		}

		static int Dimension(string value)
		{
			switch (value)
			{
				case "match_parent":
				case "fill_parent":
					return ViewGroup.LayoutParams.MatchParent;
				case "wrap_content":
					return ViewGroup.LayoutParams.WrapContent;
				default:
					throw new NotImplementedException("Layout size " + value);
			}
		}

		// The items of a <string-array> in the app's Resources/values files.
		static string[] StringArray(string name)
		{
			return Directory.GetFiles(Path.Combine(Context.AppPath, "Resources", "values"), "*.xml")
				.SelectMany(file => XDocument.Load(file).Root.Elements("string-array"))
				.First(array => (string)array.Attribute("name") == name)
				.Elements("item").Select(item => item.Value).ToArray();
		}
	}

	/// <summary>The attributes of a view's element in a layout file, as its constructor receives them.</summary>
	sealed class LayoutAttributes : IAttributeSet
	{
		public LayoutAttributes(XElement element)
		{
			Element = element;
		}

		public XElement Element { get; private set; }
	}

	public class Window : Java.Lang.Object
	{
		public Window(Context context)
		{
			Context = context;
			DecorView = new Android.Widget.FrameLayout(context) { IsDecor = true };
		}

		public Context Context { get; private set; }
		public View DecorView { get; private set; }
		public WindowManagerFlags Flags { get; private set; }
		public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
		public int BackgroundDrawableResource { get; private set; }

		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
		{
			Flags = (Flags & ~mask) | (flags & mask);
		}

		public void SetBackgroundDrawableResource(int resId)
		{
			BackgroundDrawableResource = resId;
		}
	}

	public interface IWindowManager
	{
		Display DefaultDisplay { get; }
	}

	public class Display : Java.Lang.Object
	{
		public Display(int width, int height, float density)
		{
			Width = width;
			Height = height;
			Density = density;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
		public float Density { get; private set; }

		public void GetMetrics(DisplayMetrics outMetrics)
		{
			outMetrics.WidthPixels = Width;
			outMetrics.HeightPixels = Height;
			outMetrics.Density = Density;
		}

		public void GetSize(Point outSize)
		{
			outSize.X = Width;
			outSize.Y = Height;
		}
	}

	public interface IMenu
	{
		IMenuItem Add(int groupId, int itemId, int order, string title);
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		IMenuItem SetIcon(int iconRes);
	}

	/// <summary>The options menu the host fills through the activity's OnCreateOptionsMenu.</summary>
	sealed class OptionsMenu : Java.Lang.Object, IMenu
	{
		public readonly List<OptionsMenuItem> Items = new List<OptionsMenuItem>();

		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			OptionsMenuItem item = new OptionsMenuItem { ItemId = itemId, Order = order, Title = title };
			Items.Add(item);
			return item;
		}
	}

	sealed class OptionsMenuItem : Java.Lang.Object, IMenuItem
	{
		public int ItemId { get; set; }
		public int Order { get; set; }
		public string Title { get; set; }
		public int IconId { get; private set; }

		public IMenuItem SetIcon(int iconRes)
		{
			IconId = iconRes;
			return this;
		}
	}

	public class GestureDetector : Java.Lang.Object
	{
		readonly IOnGestureListener m_listener;

		public GestureDetector(Context context, IOnGestureListener listener)
		{
			m_listener = listener;
		}

		// Gesture recognition (fling, long press) is not modelled: only down and single tap up are passed on.
		public bool OnTouchEvent(MotionEvent e)
		{
			if (e.Action == MotionEventActions.Down)
			{
				return m_listener.OnDown(e);
			}
			if (e.Action == MotionEventActions.Up)
			{
				return m_listener.OnSingleTapUp(e);
			}
			return false;
		}

		public interface IOnGestureListener
		{
			bool OnDown(MotionEvent e);
			bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
			void OnLongPress(MotionEvent e);
			bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
			void OnShowPress(MotionEvent e);
			bool OnSingleTapUp(MotionEvent e);
		}
	}
}
