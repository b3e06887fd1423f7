// Stand-in for Android.Widget (no Android SDK here): plain views that keep what is set and raise their events.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum ToastLength
	{
		Short = 0,
		Long = 1,
	}

	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1,
	}

	public enum LayoutRules
	{
		Above = 2,
		Below = 3,
		AlignParentTop = 10,
		AlignParentBottom = 12,
		CenterVertical = 15,
	}

	public enum StretchMode
	{
		StretchColumnWidth = 2,
	}

	public enum ScrollState
	{
		Idle = 0,
		TouchScrollState = 1,
	}

	public class Toast : Java.Lang.Object
	{
		// Every toast shown, oldest first, so that the host can tell what was shown.
		public static readonly List<Toast> Shown = new List<Toast>();

		public string Text { get; private set; }
		public ToastLength Duration { get; private set; }

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			return new Toast { Text = text, Duration = duration };
		}

		public void Show()
		{
			Shown.Add(this);
		}
	}

	public class TextView : View
	{
		string m_text = "";
		Java.Lang.ICharSequence m_formatted;

		public TextView(Context context) : base(context)
		{
		}

		public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public TextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		public string Text
		{
			get { return m_formatted != null ? m_formatted.ToString() : m_text; }
			set
			{
				m_text = value ?? "";
				m_formatted = null;
			}
		}

		public Java.Lang.ICharSequence TextFormatted
		{
			get { return m_formatted ?? new SpannableString(m_text); }
			set
			{
				m_formatted = value;
				m_text = value == null ? "" : value.ToString();
			}
		}

		public Color TextColor { get; private set; } = Color.Black;
		public float TextSize { get; set; } = 14f;
		public Typeface Typeface { get; set; }
		public GravityFlags Gravity { get; set; }
		public TextUtils.TruncateAt Ellipsize { get; set; }
		public int MaxLines { get; private set; } = int.MaxValue;

		/// <summary>
		/// The buffer type is ignored and the text is kept as given, unlike Android, which copies
		/// it into a spannable for BufferType.Spannable.
		/// </summary>
		public void SetText(Java.Lang.ICharSequence text, BufferType type)
		{
			TextFormatted = text;
		}

		public void SetTextColor(Color color)
		{
			TextColor = color;
		}

		/// <summary>
		/// The unit is ignored and the size is kept as given, unlike Android, which converts it to
		/// pixels by that unit so that TextSize reads in pixels.
		/// </summary>
		public void SetTextSize(ComplexUnitType unit, float size)
		{
			TextSize = size;
		}

		public void SetTypeface(Typeface tf, TypefaceStyle style)
		{
			Typeface = Typeface.Create(tf, style);
		}

		public void SetSingleLine(bool singleLine)
		{
			MaxLines = singleLine ? 1 : int.MaxValue;
		}

		public void SetMaxLines(int maxLines)
		{
			MaxLines = maxLines;
		}

		public void SetLines(int lines)
		{
			MaxLines = lines;
		}

		public enum BufferType
		{
			Normal = 0,
			Spannable = 1,
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
		}

		public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
		}

		public Button(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class CheckBox : Button
	{
		public CheckBox(Context context) : base(context)
		{
		}

		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public bool Checked { get; set; }

		public override bool PerformClick()
		{
			Checked = !Checked;
			return base.PerformClick();
		}
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context)
		{
		}

		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		// What image was set last: a resource id, a bitmap or a drawable (the other two are then cleared).
		public int ImageResourceId { get; private set; }
		public Bitmap ImageBitmap { get; private set; }
		public Drawable Drawable { get; private set; }
		public ScaleType ImageScaleType { get; private set; }
		public Color? ColorFilter { get; private set; }
		public int ImageAlpha { get; private set; } = 255;

		public void SetImageResource(int resId)
		{
			ImageResourceId = resId;
			ImageBitmap = null;
			Drawable = null;
		}

		public void SetImageBitmap(Bitmap bm)
		{
			ImageResourceId = 0;
			ImageBitmap = bm;
			Drawable = null;
		}

		public void SetImageDrawable(Drawable drawable)
		{
			ImageResourceId = 0;
			ImageBitmap = null;
			Drawable = drawable;
		}

		public void SetScaleType(ScaleType scaleType)
		{
			ImageScaleType = scaleType;
		}

		public void SetColorFilter(Color color)
		{
			ColorFilter = color;
		}

		public void SetAlpha(int alpha)
		{
			ImageAlpha = alpha;
		}

		public enum ScaleType
		{
			FitCenter = 0,
			CenterCrop = 1,
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context)
		{
		}

		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context)
		{
		}

		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public int Max { get; set; } = 100;
		public int Progress { get; set; }
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}

		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public FrameLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context)
		{
		}

		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ScrollView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}

		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public LinearLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		public Orientation Orientation { get; set; }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context)
		{
		}

		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public RelativeLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		public GravityFlags Gravity { get; private set; }

		public void SetGravity(GravityFlags gravity)
		{
			Gravity = gravity;
		}

		public new class LayoutParams : MarginLayoutParams
		{
			// As Android: one slot per rule, holding the anchor view id or -1 (true) for the parent rules.
			readonly int[] m_rules = new int[22];

			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public void AddRule(LayoutRules verb)
			{
				m_rules[(int)verb] = -1;
			}

			public void AddRule(LayoutRules verb, int anchor)
			{
				m_rules[(int)verb] = anchor;
			}

			public int[] GetRules()
			{
				return m_rules;
			}
		}
	}

	public class AbsoluteLayout : ViewGroup
	{
		public AbsoluteLayout(Context context) : base(context)
		{
		}

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height, int x, int y) : base(width, height)
			{
				X = x;
				Y = y;
			}

			public int X { get; set; }
			public int Y { get; set; }
		}
	}

	public interface IListAdapter
	{
		int Count { get; }
		object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		public abstract int Count { get; }
		public abstract object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);

		// Adapter views that lay out their rows (the gallery) hear of it; the others ask their adapter for rows when read.
		internal event Action Changed;

		public void NotifyDataSetChanged()
		{
			if (Changed != null)
			{
				Changed();
			}
		}
	}

	/// <summary>The adapter Android gives an adapter view whose layout sets android:entries: one text row per item.</summary>
	sealed class EntriesAdapter : BaseAdapter
	{
		readonly string[] m_items;

		public EntriesAdapter(string[] items)
		{
			m_items = items;
		}

		public override int Count
		{
			get { return m_items.Length; }
		}

		public override object GetItem(int position)
		{
			return m_items[position];
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		/// <summary>
		/// convertView is ignored and a new row is made each time, unlike Android's array adapter,
		/// which reuses the view it is given.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			TextView view = new TextView(parent.Context);
			view.Text = m_items[position];
			return view;
		}
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }

		public override object GetItem(int position)
		{
			return this[position];
		}
	}

	public abstract class AdapterView : ViewGroup
	{
		public AdapterView(Context context) : base(context)
		{
		}

		public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public AdapterView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		public virtual IListAdapter Adapter { get; set; }
		public IOnItemClickListener OnItemClickListener { get; set; }
		public int SelectedItemPosition { get; internal set; }
		/// <summary>
		/// Never set here, so it stays 0 and SelectedView is the child at the selected position; on
		/// Android it follows scrolling.
		/// </summary>
		public int FirstVisiblePosition { get; private set; }

		public int Count
		{
			get { return Adapter != null ? Adapter.Count : 0; }
		}

		public object SelectedItem
		{
			get { return Adapter != null && SelectedItemPosition >= 0 && SelectedItemPosition < Adapter.Count ? Adapter.GetItem(SelectedItemPosition) : null; }
		}

		public View SelectedView
		{
			get { return GetChildAt(SelectedItemPosition - FirstVisiblePosition); }
		}

		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		public virtual void SetSelection(int position)
		{
			bool changed = position != SelectedItemPosition;
			SelectedItemPosition = position;
			if (changed)
			{
				FireItemSelected();
			}
		}

		internal void FireItemSelected()
		{
			if (ItemSelected != null)
			{
				ItemSelected(this, new ItemSelectedEventArgs(this, SelectedView, SelectedItemPosition, Adapter != null ? Adapter.GetItemId(SelectedItemPosition) : SelectedItemPosition));
			}
		}

		public bool PerformItemClick(View view, int position, long id)
		{
			if (ItemClick == null && OnItemClickListener == null)
			{
				return false;
			}
			if (ItemClick != null)
			{
				ItemClick(this, new ItemClickEventArgs(this, view, position, id));
			}
			if (OnItemClickListener != null)
			{
				OnItemClickListener.OnItemClick(this, view, position, id);
			}
			return true;
		}

		// Android raises this from a long press; the stand-in lets the host do it.
		public bool PerformItemLongClick(View view, int position, long id)
		{
			if (ItemLongClick == null)
			{
				return false;
			}
			var args = new ItemLongClickEventArgs(true, this, view, position, id);
			ItemLongClick(this, args);
			return args.Handled;
		}

		public interface IOnItemClickListener
		{
			void OnItemClick(AdapterView parent, View view, int position, long id);
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; private set; }
			public View View { get; private set; }
			public int Position { get; private set; }
			public long Id { get; private set; }
		}

		public class ItemLongClickEventArgs : ItemClickEventArgs
		{
			public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
			{
				Handled = handled;
			}

			public bool Handled { get; set; }
		}

		public class ItemSelectedEventArgs : ItemClickEventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
			{
			}
		}
	}

	public abstract class AbsListView : AdapterView
	{
		public AbsListView(Context context) : base(context)
		{
		}

		public AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public AbsListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		public Color CacheColorHint { get; set; }

		/// <summary>
		/// Never raised by this stub, unlike Android, which raises it as scrolling starts and
		/// stops.
		/// </summary>
		public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

		// Rows are asked from the adapter when read, so there is nothing to redraw.
		public void InvalidateViews()
		{
		}

		/// <summary>
		/// Android gives the position of the item at the point, or -1 when there is none, instead
		/// of throwing.
		/// </summary>
		public int PointToPosition(int x, int y)
		{
			throw new NotImplementedException("The stand-in lays nothing out, so it has no positions to hit.");
		}

		public interface IRecyclerListener
		{
			void OnMovedToScrapHeap(View view);
		}

		public class ScrollStateChangedEventArgs : EventArgs
		{
			public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState)
			{
				View = view;
				ScrollState = scrollState;
			}

			public AbsListView View { get; private set; }
			public ScrollState ScrollState { get; private set; }
		}

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}
		}
	}

	public class ListView : AbsListView
	{
		public ListView(Context context) : base(context)
		{
		}

		public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		public int DividerHeight { get; set; }
	}

	public class GridView : AbsListView
	{
		public GridView(Context context) : base(context)
		{
		}

		public GridView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public GridView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		public int NumColumns { get; private set; } = 1;
		public StretchMode StretchMode { get; set; }
		public GravityFlags Gravity { get; private set; }

		public void SetNumColumns(int numColumns)
		{
			NumColumns = numColumns;
		}

		/// <summary>
		/// Spacing is ignored in this stub; Android keeps it between rows.
		/// </summary>
		public void SetVerticalSpacing(int spacing)
		{
		}

		/// <summary>
		/// Likewise ignored; Android keeps it between columns.
		/// </summary>
		public void SetHorizontalSpacing(int spacing)
		{
		}

		public void SetGravity(GravityFlags gravity)
		{
			Gravity = gravity;
		}
	}

	public abstract class AbsSpinner : AdapterView
	{
		public AbsSpinner(Context context) : base(context)
		{
		}

		public AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public AbsSpinner(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		// As Android: a new adapter's first item is selected, and ItemSelected fires once it is laid out (after the current work).
		public override IListAdapter Adapter
		{
			get { return base.Adapter; }
			set
			{
				base.Adapter = value;
				SelectedItemPosition = value != null && value.Count > 0 ? 0 : -1;
				if (SelectedItemPosition == 0)
				{
					Host.Post(() =>
					{
						if (Adapter == value)
						{
							FireItemSelected();
						}
					});
				}
			}
		}
	}

	public class Spinner : AbsSpinner
	{
		public Spinner(Context context) : base(context)
		{
		}

		public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class Gallery : AbsSpinner
	{
		public Gallery(Context context) : base(context)
		{
		}

		public Gallery(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public Gallery(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
		}

		// As Android's gallery: the items' views are laid out as its children (the selected one is SelectedView), again when the adapter's data change.
		public override IListAdapter Adapter
		{
			get { return base.Adapter; }
			set
			{
				if (base.Adapter is BaseAdapter old)
				{
					old.Changed -= LayOut;
				}
				RemoveAllViews();
				base.Adapter = value;
				if (value is BaseAdapter adapter)
				{
					adapter.Changed += LayOut;
				}
				LayOut();
			}
		}

		// Each item's view, given the one laid out before at its position to reuse.
		void LayOut()
		{
			List<View> before = new List<View>();
			for (int i = 0; i < ChildCount; i++)
			{
				before.Add(GetChildAt(i));
			}
			RemoveAllViews();
			for (int i = 0; Adapter != null && i < Adapter.Count; i++)
			{
				AddView(Adapter.GetView(i, i < before.Count ? before[i] : null, this));
			}
		}

		/// <summary>
		/// Ignored here; Android keeps it between the gallery's items.
		/// </summary>
		public void SetSpacing(int spacing)
		{
		}

		/// <summary>
		/// Returns true without moving anything, unlike Android's gallery, which flings its items
		/// by the velocity.
		/// </summary>
		public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			return true;
		}
	}
}
