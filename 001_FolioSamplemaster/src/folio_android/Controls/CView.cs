/*
 * A transparent view that takes every touch and passes it to the wrapped WebView only while YPos
 * is zero or negative.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Webkit;
using Android.OS;
using Android.Views;
using Java.Interop;
using Java.Lang;
using Android.App;
using Android.Content.PM;
using Cymetra;

namespace folio_android.Controls
{
  public class CView : View, View.IOnTouchListener
  {
    public int YPos;
    public WebView m_webView;
    public CView(Context context, WebView webView) : base(context)
    {
      m_webView = webView;
      SetOnTouchListener(this);
    }

    public bool OnTouch(View v, MotionEvent e)
    {
      // Returning true marks every event handled, so while YPos is positive the touches reach
      // neither this view's parent nor the WebView.
      if (this.YPos <= 0)
      {
        m_webView.OnTouchEvent(e);
      }
      return true;
    }
  }
}
