/*
 * Draws a horizontally centered row of page dots, one square cell per page. The current page is
 * drawn as a larger filled circle that can carry its 1-based number. Cell size starts as the text
 * height plus 6. Unless the parent fixes the size, measurement asks for pages times cell size in
 * width and cell size plus 4 in height. Setting CurrentPage, DotColor, CellSize or DisplayText
 * redraws the view.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace folio_android.Controls
{
    internal class ViewPageIndicator : View
    {
		Context m_context;

		int m_iPages;
		int m_iCurrentPage;

		Paint m_textPaint;
		Paint m_dotPaint;

		int m_textHeight;
		int m_ascent;
		int m_cellSize;

		bool m_bDisplayText;

		public ViewPageIndicator(Context context) : base(context)
		{
			Init(context);
		}

		public ViewPageIndicator(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Init(context);
		}

		public ViewPageIndicator(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Init(context);
		}

		private void Init(Context context)
		{
			m_context = context;

			m_textPaint = new Paint()
			{
				AntiAlias = true,
				TextSize = 12.0f,
			};
			m_textPaint.Color = Color.Black;

			m_dotPaint = new Paint()
			{
				AntiAlias = true,
			};
			m_dotPaint.Color = Color.Gray;

			// Ascent is negative above the baseline, so negating it gives a positive offset used
			// to place text from the cell's top.
			m_ascent = -(int)m_textPaint.Ascent();
			m_textHeight = (int)(m_ascent + m_textPaint.Descent());
			m_cellSize = m_textHeight + 6;

			m_bDisplayText = true;
		}

		#region Properties
		public int Pages
		{
			get
			{
				return m_iPages;
			}

			set
			{
				m_iPages = value;
			}
		}

		public int CurrentPage
		{
			get
			{
				return m_iCurrentPage;
			}

			set
			{
				m_iCurrentPage = value;
				Invalidate();
			}
		}

		public Android.Graphics.Color DotColor
		{
			get
			{
				return m_dotPaint.Color;
			}

			set
			{
				m_dotPaint.Color = value;
				Invalidate();
			}
		}

		public int CellSize
		{
			get
			{
				return m_cellSize;
			}

			set
			{
				m_cellSize = value;
				Invalidate();
			}
		}

		public bool DisplayText
		{
			get
			{
				return m_bDisplayText;
			}

			set
			{
				m_bDisplayText = value;
				Invalidate();
			}
		}
		#endregion

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			SetMeasuredDimension(MeasureWidth(widthMeasureSpec), MeasureHeight(heightMeasureSpec));
		}

		private int MeasureWidth(int iMeasureSpec)
		{
			int result = 0;
			MeasureSpecMode specMode = MeasureSpec.GetMode(iMeasureSpec);
			int specSize = MeasureSpec.GetSize(iMeasureSpec);

			if (specMode == MeasureSpecMode.Exactly)
				result = specSize;
			else
			{
				// Example: 5 pages of 20 px cells ask for 100 px of width, clamped to specSize
				// under AtMost.
				result = m_iPages * m_cellSize;
				if (specMode == MeasureSpecMode.AtMost)
					result = Math.Min(result, specSize);
			}

			return result;
		}

		private int MeasureHeight(int iMeasureSpec)
		{
			int result = 0;
			MeasureSpecMode specMode = MeasureSpec.GetMode(iMeasureSpec);
			int specSize = MeasureSpec.GetSize(iMeasureSpec);

			if (specMode == MeasureSpecMode.Exactly)
				result = specSize;
			else
			{
				result = m_cellSize + 4;
				if (specMode == MeasureSpecMode.AtMost)
					result = Math.Min(result, specSize);
			}

			return result;
		}

		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);

			// With no pages, only the base drawing is done.
			if (m_iPages == 0)
			{
				return;
			}

			int totalCellWidth = m_cellSize * m_iPages;
			// Centers the whole row: a 300 px canvas with 100 px of cells starts at x = 100. A row
			// wider than the canvas starts at a negative x.
			int x = (canvas.Width / 2) - (totalCellWidth / 2);

			for (int i = 0; i < m_iPages; ++i)
			{
				// A CurrentPage outside 0..Pages-1 matches no cell, so no page is highlighted.
				if (i == m_iCurrentPage)
				{
					if (m_bDisplayText)
					{
						string s = (i + 1).ToString();
						Rect bounds = new Rect();
						m_textPaint.GetTextBounds(s, 0, s.Length, bounds);

						// The oval is inset by 1 px at the top-left and 2 px at the bottom-right.
						// The number is centered horizontally by its bounds and vertically by the
						// text height and ascent.
						RectF oval = new RectF(x + 1, 1, x + m_cellSize - 2, m_cellSize - 2);
						canvas.DrawOval(oval, m_dotPaint);
						canvas.DrawText(s, x + ((m_cellSize - bounds.Width()) / 2), ((m_cellSize - m_textHeight) / 2) + m_ascent, m_textPaint);
					}
					else
					{
						// Example: with cellSize 20, dotWidth is 22 and pad is -1, so the oval
						// spans x to x+19 and 0 to 19, filling the cell.
						int dotWidth = m_cellSize + 2;
						int pad = ((m_cellSize - dotWidth) / 2);

						RectF oval = new RectF(x + pad + 1, pad + 1, x + pad + dotWidth - 2, pad + dotWidth - 2);
						canvas.DrawOval(oval, m_dotPaint);
					}
				}
				else
				{
					// Other pages get a 5 px dot centered in the cell. With cellSize 20, pad is 7
					// and the dot covers 7 to 12.
					int dotWidth = 5;
					int pad = (m_cellSize - dotWidth) / 2;
					RectF oval = new RectF(x + pad, pad, x + pad + dotWidth, pad + dotWidth);
					canvas.DrawOval(oval, m_dotPaint);
				}

				x += m_cellSize;
			}
		}
    }
}
