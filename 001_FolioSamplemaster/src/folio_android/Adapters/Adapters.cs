/*
 * Adapters that feed Android list, spinner and pager widgets. FlyoutAdapter builds the fly-out
 * menu from dashboard metadata and the content shell's sections: a MAIN header, Home, the enabled
 * modules, then an OTHER header with Notifications, Help and Settings. It also paints a red count
 * badge bitmap for Notifications. LocationAdapter sorts locations by distance from a coordinate
 * and maps a picked row back to its index in Globals.Locations.All. PunchcardAdapter shows each
 * punchcard as a page in a WebView, and SetPunchcardItem replaces cards or removes expired ones,
 * finishing the activity when none are left.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Webkit;

using Norralor.Models;
using Norralor;

using Cymetra;
using Cymetra.UI;

using Cyvetix.Folio;

using folio_android.Activities;

namespace folio_android.Adapters
{
	// Fly-out menu adapter for the fly-in and slide-left navigation engine.
	// Provides all the text and images to render/display in the fly-out menu
	public class FlyoutAdapter : BaseAdapter<MyMenuItem>
	{
		/// <summary>
		/// Array snapshot read by Count, the indexer and GetView; it is set only in the
		/// constructors, so calling CreateMenuItems later returns a new list without changing what
		/// the adapter shows.
		/// </summary>
		private MyMenuItem[] items;
		private Android.Content.Context m_context;
		private LayoutInflater li;

		/// <summary>
		/// These display settings are filled only by CreateMenuItems; the constructor that takes a
		/// ready list never calls it, so with that constructor the settings keep their field
		/// initial values.
		/// </summary>
		private bool m_bShowIcon = true, m_bShowArrow = true;
		private Cymetra.UI.Color m_backgroundColor;
		private Cymetra.UI.Color m_textColor;
		private Cymetra.UI.Color m_iconColor;
		private int m_iTextSize;

		public FlyoutAdapter(Android.Content.Context context, List<MyMenuItem> items)
			: base()
		{
			m_context = context;
			this.items = items.ToArray();
			// Inflater fetched once here and reused by GetView for every new row.
			li = (LayoutInflater)context.GetSystemService(Android.Content.Context.LayoutInflaterService);
		}

		public FlyoutAdapter(Android.Content.Context context)
			: base()
		{
			m_context = context;
			li = (LayoutInflater)context.GetSystemService(Android.Content.Context.LayoutInflaterService);

			// CreateMenuItems also loads the colors, text size and icon/arrow flags, so it must
			// run before GetView renders anything.
			items = CreateMenuItems().ToArray();
		}

		// Create a new menu item list based on the current content.
		public List<MyMenuItem> CreateMenuItems()
		{
			// Each setting falls back to a default when its metadata key is absent; for example, a
			// missing "flyout-textsize" gives 18, applied as sp in GetView.
			m_bShowIcon = Norralor.Globals.Dashboard.Metadata.GetAsBool("flyout-showicon", true);
			m_bShowArrow = Norralor.Globals.Dashboard.Metadata.GetAsBool("flyout-showarrow", true);

			m_backgroundColor = Norralor.Globals.Dashboard.Metadata.GetAsColor("flyout-background", Cymetra.UI.Color.FromRGB(30, 30, 30));
			m_textColor = Norralor.Globals.Dashboard.Metadata.GetAsColor("flyout-text", Cymetra.UI.Color.FromRGB(255, 255, 255));
			m_iconColor = Norralor.Globals.Dashboard.Metadata.GetAsColor("flyout-selectedbkgnd", Cymetra.UI.Color.FromRGB(0, 0, 0));

			m_iTextSize = Norralor.Globals.Dashboard.Metadata.GetAsInt("flyout-textsize", 18);

			// Create our list of menu items
			List<MyMenuItem> items = new List<MyMenuItem>();
			MyMenuItem menuitem;

			// Create our header

			menuitem = new MyMenuItem();
			// Header rows are drawn bold, with no image and no arrow, by GetView.
			menuitem.IsHeader = true;
			menuitem.Title = "MAIN";
			items.Add(menuitem);

			// Add Home always

			menuitem = new MyMenuItem();
			menuitem.Title = "Home";
			// Home is not a module row (IsModule stays false), so GetView shows this Title.
			menuitem.ImageId = Resource.Drawable.explore;
			items.Add(menuitem);

			// Add the modules from the content engine.

			List<Cyvetix.Folio.Api.Section> sections = Cyvetix.Folio.AppManager.Content.Shell.Sections.OrderBy(o => o.Order).ToList();

			MData.Utils.DebugOut("FlyAdapter:CreateMenuItems() - Start parsing at " + DateTime.Now.ToString());

			foreach (var s in sections)
			{
				foreach (var module in s.Modules)
				{
					// A module without an "enabled" option defaults to false and is left out of
					// the menu.
					if (module.Options.GetAsBool("enabled", false))
					{
						// Module location check
						if (Norralor.Globals.Locations.Current != null)
						{
							if (module.Type.Equals("va-url") || module.Type.Equals("va-html"))
							{
								// Looks for the "urlmodule" element first and falls back to
								// "htmlmodule"; if neither exists, the module is not filtered.
								var xModule = module.XmlNode.Element("urlmodule");
								if (xModule == null)
									xModule = module.XmlNode.Element("htmlmodule");

								if (xModule != null)
								{
									var xAttLocation = xModule.Attribute("location");
									if (xAttLocation != null)
									{
										string sLocation = xAttLocation.Value;

										// A missing or empty "location" attribute means the module
										// is shown for every location.
										if (!string.IsNullOrEmpty(sLocation))
										{
											// For a comma list the module is kept when any split
											// entry exactly equals the current Id; with "12,34"
											// and current "34" it is kept, and with "12, 34" the
											// entry " 34" keeps its space and does not match. A
											// single value must equal the Id exactly.
											if (sLocation.IndexOf(',') != -1)
											{
												if (sLocation.Split(',').Where(n => n.Equals(Norralor.Globals.Locations.Current.Id)).FirstOrDefault() == null)
													continue;
											}
											else if (!sLocation.Equals(Norralor.Globals.Locations.Current.Id))
												continue;
										}
									}
								}
							}
						}
						// END Location Check

						if (string.IsNullOrEmpty(module.Title) == false)
						{
							// Only modules with a nonempty Title reach this point; the rest are
							// skipped even when enabled.
							menuitem = new MyMenuItem();
							menuitem.IsModule = true;
							menuitem.module = module;

							// Type-to-icon mapping; a type not listed leaves ImageId at 0, and
							// GetView then shows an invisible blank image for it.
							if (module.Type.Equals("va-menu")) menuitem.ImageId = Resource.Drawable.restaurant;
							if (module.Type.Equals("va-events")) menuitem.ImageId = Resource.Drawable.events;
							if (module.Type.Equals("va-locations")) menuitem.ImageId = Resource.Drawable.location2;
							if (module.Type.Equals("va-specials")) menuitem.ImageId = Resource.Drawable.offer;
							if (module.Type.Equals("va-coupons")) menuitem.ImageId = Resource.Drawable.coupons;
							if (module.Type.Equals("va-punchcards")) menuitem.ImageId = Resource.Drawable.punchcards;
							if (module.Type.Equals("va-images")) menuitem.ImageId = Resource.Drawable.images;
							if (module.Type.Equals("va-lists")) menuitem.ImageId = Resource.Drawable.lists;
							if (module.Type.Equals("va-html")) menuitem.ImageId = Resource.Drawable.info;
							if (module.Type.Equals("va-url")) menuitem.ImageId = Resource.Drawable.info;
							if (module.Type.Equals("va-products")) menuitem.ImageId = Resource.Drawable.coupons;
							if (module.Type.Equals("va-services")) menuitem.ImageId = Resource.Drawable.coupons;

							items.Add(menuitem);
						}
					}
				}
			}

			// Add the "native" items
			menuitem = new MyMenuItem();
			// Second header, separating the modules from the fixed items that follow.
			menuitem.IsHeader = true;
			menuitem.Title = "OTHER";
			items.Add(menuitem);

			menuitem = new MyMenuItem();
			menuitem.Title = "Notifications";

			// A badge is drawn only for a positive count; zero or less leaves bmp null, so the row
			// gets the blank placeholder.
			int iNotificationCount = ((MyApp)m_context.ApplicationContext).iLastNotificationCount;
			if (iNotificationCount > 0)
			{
				// Counts of 100 or more show as "99"; for example, 7 shows "7" and 150 shows "99".
				string sNum = "99";
				if (iNotificationCount < 100)
					sNum = iNotificationCount.ToString();

				// Badge side is 24 dp converted to pixels; at density 2.0 it is a 48 by 48 pixel
				// bitmap.
				int iSize = (int)(24 * ((MyApp)m_context.ApplicationContext).m_metrics.Density);

				Bitmap bmp = Bitmap.CreateBitmap(iSize, iSize, Bitmap.Config.Argb8888);
				Canvas cnv = new Canvas(bmp);

				Paint paint = new Paint();
				paint.Color = Android.Graphics.Color.Red;
				// The circle's radius is half the side, so the red disc fills the bitmap edge to
				// edge.
				cnv.DrawCircle(iSize / 2, iSize / 2, iSize / 2, paint);

				paint.Color = Android.Graphics.Color.White;
				paint.AntiAlias = true;
				paint.SetStyle(Paint.Style.FillAndStroke);
				paint.StrokeWidth = 1;
				// Text is 16 dp high with its baseline at 18 dp. It is centered horizontally by
				// (iSize - width) / 2; for example, a 48 px badge with 20 px of text starts at x =
				// 14.
				paint.TextSize = (int)(16 * ((MyApp)m_context.ApplicationContext).m_metrics.Density);

				float fWidth = paint.MeasureText(sNum);
				cnv.DrawText(sNum, (iSize - (int)fWidth) / 2, 18 * ((MyApp)m_context.ApplicationContext).m_metrics.Density, paint);

				if (menuitem.bmp != null)
				{
					menuitem.bmp.Recycle();
					menuitem.bmp.Dispose();
				}

				// Notifications has no ImageId, so GetView takes its bitmap branch and shows this
				// badge.
				menuitem.bmp = bmp;
				bmp = null;
			}
			else
				menuitem.bmp = null;

			items.Add(menuitem);

			// Help and Settings carry no ImageId and no bitmap, so they render with the blank,
			// invisible icon slot.
			menuitem = new MyMenuItem();
			menuitem.Title = "Help";
			items.Add(menuitem);

			menuitem = new MyMenuItem();
			menuitem.Title = "Settings";
			items.Add(menuitem);

			MData.Utils.DebugOut("FlyoutAdapter:CreateMenuItems() - Parsing ended at " + DateTime.Now.ToString());

			return items;
		}

		/// <summary>
		/// Row id is just the position; ids are not stable across rebuilds.
		/// </summary>
		public override long GetItemId(int position)
		{
			return position;
		}

		public override MyMenuItem this[int position]
		{
			get { return items[position]; }
		}

		public override int Count
		{
			get { return items.Length; }
		}

		/// <summary>
		/// convertView may be a recycled row with the previous item's state, so every branch sets
		/// the image and arrow visibility, and colors and text are reapplied on each call.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view = convertView;
			if (view == null)
			{
				view = li.Inflate(Resource.Layout.FlyoutListItemLayout, null);
			}

			view.SetBackgroundColor((Android.Graphics.Color)m_backgroundColor);
			view.FindViewById<TextView>(Resource.Id.ItemTitle).SetTextColor((Android.Graphics.Color)m_textColor);

			if (items[position].IsHeader)
			{
				view.FindViewById(Resource.Id.ItemImage).Visibility = ViewStates.Gone;
				view.FindViewById(Resource.Id.ItemArrow).Visibility = ViewStates.Gone;

				view.FindViewById<TextView>(Resource.Id.ItemTitle).Text = items[position].Title;
				view.FindViewById<TextView>(Resource.Id.ItemTitle).SetTypeface(null, TypefaceStyle.Bold);
				view.FindViewById<TextView>(Resource.Id.ItemTitle).SetTextSize(ComplexUnitType.Sp, m_iTextSize);
			}
			else
			{
				// Override this to turn off the flyout arrows
				if (!m_bShowArrow)
				{
					// The arrow is hidden when "flyout-showarrow" is false; otherwise the white
					// arrow drawable is set each time.
					view.FindViewById(Resource.Id.ItemArrow).Visibility = ViewStates.Gone;
				}
				else
				{
					Drawable di = view.Resources.GetDrawable(Resource.Drawable.arrow_white);
					view.FindViewById<ImageView>(Resource.Id.ItemArrow).SetImageDrawable(di);
					view.FindViewById(Resource.Id.ItemArrow).Visibility = ViewStates.Visible;
				}

				// Module rows read the title from the module itself rather than from the menu
				// item.
				if (items[position].IsModule)
				{
					view.FindViewById<TextView>(Resource.Id.ItemTitle).Text = items[position].module.Title;
				}
				else
				{
					view.FindViewById<TextView>(Resource.Id.ItemTitle).Text = items[position].Title;
				}

				view.FindViewById<TextView>(Resource.Id.ItemTitle).SetTypeface(null, TypefaceStyle.Normal);
				view.FindViewById<TextView>(Resource.Id.ItemTitle).SetTextSize(ComplexUnitType.Sp, m_iTextSize);

				// Check to see if our item has a Icon to display
				if (items[position].ImageId != 0)
				{
					// Icon rows: the drawable is shown, or the view is made Invisible when icons
					// are off, keeping the icon's space so titles stay aligned.
					view.FindViewById(Resource.Id.ItemImage).Visibility = ViewStates.Visible;
					// Override this to turn off the flyout icon images
					if (m_bShowIcon)
					{
						// Set the image source for the row

						Drawable d = view.Resources.GetDrawable(items[position].ImageId);
						view.FindViewById<ImageView>(Resource.Id.ItemImage).SetImageDrawable(d);
					}
					else
					{
						// Turn off the images, but preserve the space and margins taken for the icon

						view.FindViewById<ImageView>(Resource.Id.ItemImage).Visibility = ViewStates.Invisible;
					}
				}
				else if (items[position].bmp == null)
				{
					// Without an icon or a badge the slot stays Invisible with a blank image, so a
					// recycled view does not keep an old picture.
					view.FindViewById(Resource.Id.ItemImage).Visibility = ViewStates.Invisible;
					view.FindViewById<ImageView>(Resource.Id.ItemImage).SetImageResource(Resource.Drawable.blank);
				}
				else
				{
					// Badge bitmap branch; it obeys the same show-icon setting as drawable icons.
					if (m_bShowIcon)
					{
						view.FindViewById<ImageView>(Resource.Id.ItemImage).SetImageBitmap(items[position].bmp);
						view.FindViewById(Resource.Id.ItemImage).Visibility = ViewStates.Visible;
					}
					else
					{
						// Turn off the images, but preserve the space and margins taken for the icon

						view.FindViewById(Resource.Id.ItemImage).Visibility = ViewStates.Invisible;
					}
				}
			}

			return view;
		}
	}

	// Location picker adapter for AB-Datalisting Activity.
	// Responsible for taking input location object lists and then providing the rendered text for the spinner widget.
	public class LocationAdapter : BaseAdapter<Norralor.Models.Location>
	{
		/// <summary>
		/// Sorted copy of the caller's list; Distance values are written onto the Location objects
		/// themselves.
		/// </summary>
		private Norralor.Models.Location[] m_locations;
		private Context m_context;
		private double m_dLatitude, m_dLongitude;

		public LocationAdapter(Context context, List<Norralor.Models.Location> locations) : base()
		{
			m_context = context;
			m_locations = locations.ToArray();
		}

		public LocationAdapter(Context context, List<Norralor.Models.Location> locations, double dLatitude, double dLongitude)
			: base()
		{
			m_context = context;
			m_locations = locations.ToArray();
			m_dLatitude = dLatitude;
			m_dLongitude = dLongitude;

			// A zero in either coordinate skips distance calculation and sorting, so the input
			// order is kept.
			if (dLatitude != 0 && dLongitude != 0)
			{
				foreach (var li in locations)
				{
					// Locations at 0,0 get Distance -1, which sorts ahead of real distances and
					// hides the distance text in GetView.
					if (li.Lat == 0 && li.Lng == 0)
						li.Distance = -1;
					else
						li.Distance = Math.Abs(Norralor.LLocation.GetDistance(dLatitude, dLongitude, li.Lat, li.Lng));
				}

				// Sorted by distance and then by Title; for example, two locations at 1.5 are
				// ordered alphabetically.
				m_locations = m_locations.OrderBy(o => o.Distance).ThenBy(o => o.Title).ToArray();
			}
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override Norralor.Models.Location this[int position]
		{
			get { return m_locations[position] ;}
		}

		public override int Count
		{
			get { return m_locations.Length;}
		}

		/// <summary>
		/// Maps a row in this sorted list back to its index in Globals.Locations.All by matching
		/// Id; if position 0 holds the location stored at All[3], it returns 3. It returns -1 when
		/// no Id matches.
		/// </summary>
		public int GetDataLocationOffset(int iSelectedOffset)
		{
			// No support for filters yet

			string sItemID = m_locations[iSelectedOffset].Id;
			int iIndex = 0;
			foreach (var li in Norralor.Globals.Locations.All)
			{
				if (li.Id.Equals(sItemID))
					return iIndex;
				iIndex++;
			}
			return -1;
		}

		/// <summary>
		/// Re-sorts for a new position and calls NotifyDataSetChanged so the widget redraws; a zero
		/// in either coordinate leaves everything unchanged.
		/// </summary>
		public void SetLocation(double dLatitude, double dLongitude)
		{
			if (dLatitude != 0 && dLongitude != 0)
			{
				foreach (var li in m_locations)
				{
					if (li.Lat == 0 && li.Lng == 0)
						li.Distance = -1;
					else
						li.Distance = Norralor.LLocation.GetDistance(dLatitude, dLongitude, li.Lat, li.Lng);
				}

				m_locations = m_locations.OrderBy(o => o.Distance).ThenBy(o => o.Title).ToArray();
				this.NotifyDataSetChanged();
			}
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view = convertView;
			if (view == null)
			{
				view = ((LayoutInflater)m_context.GetSystemService(Android.Content.Context.LayoutInflaterService)).Inflate(Resource.Layout.LocationPickerItemLayout, null);
			}

			// Converts "<br />" in titles into real line breaks.
			view.FindViewById<TextView>(Resource.Id.ItemTitle).Text = m_locations[position].Title.Replace("<br />", "\r\n");

			// HideLocation suppresses the address lines and the distance entirely.
			if (!m_locations[position].HideLocation)
			{
				view.FindViewById(Resource.Id.ItemDesc).Visibility = ViewStates.Visible;
				view.FindViewById(Resource.Id.ItemDesc2).Visibility = ViewStates.Visible;
				view.FindViewById(Resource.Id.ItemDistance).Visibility = ViewStates.Visible;
				view.FindViewById<TextView>(Resource.Id.ItemDesc).Text = m_locations[position].Info.Address.Address1;
				view.FindViewById<TextView>(Resource.Id.ItemDesc2).Text = m_locations[position].Info.Address.CityStateZip;

				if (m_locations[position].Distance != -1)
				{
					// Shown with one decimal place; for example, 3.07 shows "Distance: 3.1 mi.".
					view.FindViewById<TextView>(Resource.Id.ItemDistance).Text = "Distance: " + m_locations[position].Distance.ToString("F1") + " mi.";
					view.FindViewById<TextView>(Resource.Id.ItemDistance).Visibility = ViewStates.Visible;
				}
				else
					view.FindViewById<TextView>(Resource.Id.ItemDistance).Visibility = ViewStates.Gone;
			}
			else
			{
				view.FindViewById(Resource.Id.ItemDesc).Visibility = ViewStates.Gone;
				view.FindViewById(Resource.Id.ItemDesc2).Visibility = ViewStates.Gone;
				view.FindViewById(Resource.Id.ItemDistance).Visibility = ViewStates.Gone;
			}	

			return view;
		}
	}

	// Punchcard listing adapter to be used in punchcardlisting manage.
	// Responsible for listing punchcard names in the directory structure
	// which represent current unexpired punchcards. Also holds reference
	// to proper punchcard object instances and is used within the punchcard swipe activity.
	public class PunchcardAdapter : BaseAdapter<Norralor.Models.Punchcard>
	{
		/// <summary>
		/// Cards in display order; a null entry renders an empty page in GetView.
		/// </summary>
		private Norralor.Models.Punchcard[] m_items;
		private Activity m_context;
		private LayoutInflater m_li;

		public int CurrentPosition;

		public PunchcardAdapter(Activity context, List<Norralor.Models.Punchcard> items)
		{
			m_context = context;
			m_items = items.ToArray();
			m_li = (LayoutInflater)m_context.GetSystemService(Android.Content.Context.LayoutInflaterService);
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override int Count
		{
			get { return m_items.Length;}
		}

		public override Norralor.Models.Punchcard this[int position]
		{
			get { return m_items[position]; }
		}

		/// <summary>
		/// An out-of-range position is ignored. A null card removes that entry, for example going
		/// from 3 cards to 2; any other card replaces the entry in place. NotifyDataSetChanged runs
		/// in both cases.
		/// </summary>
		public void SetPunchcardItem(int iPosition, Norralor.Models.Punchcard card)
		{
			if (iPosition < 0 || iPosition > m_items.Length-1)
				return;

			// If we are setting the position to null, it means the card has expired and we need to
			// remove it from our list
			if (card == null)
			{
				// Kill the item
				List<Norralor.Models.Punchcard> lCards = m_items.ToList<Norralor.Models.Punchcard>();
				lCards.RemoveAt(iPosition);

				// When the last card is removed the hosting activity is finished, but the empty
				// array is still stored and the change still notified.
				if (lCards.Count == 0)
					m_context.Finish();

				m_items = lCards.ToArray();
			}
			else // Just set position to new instance (for redeeming)
				m_items[iPosition] = card;

			this.NotifyDataSetChanged();
		}

		public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
		{
			View view = convertView;

			if (view == null)
			{
				// WebView settings are applied only when a row is first inflated; recycled rows
				// keep them.
				view = m_li.Inflate(Resource.Layout.PunchcardPage, null);
				WebView wv = view.FindViewById<WebView>(Resource.Id.webView);

				// Setup component properties

				wv.Settings.JavaScriptEnabled = true;
				wv.Settings.SetSupportZoom(false);
				// Forces software rendering on the page view.
				view.SetLayerType(LayerType.Software, null);
				wv.SetWebChromeClient(new PunchcardWebChromeClient());
			}

			// A fresh view client is set on every call so a recycled page is bound to the card at
			// this position.
			view.FindViewById<WebView>(Resource.Id.webView).SetWebViewClient(new PunchcardWebViewClient(m_context, m_items[position]));

			// Get folder to render (if it is a punch HTML, if it is reward HTML)

			string sHTML = null;
			if (m_items[position] != null)
			{
				// Page choice: open cards load holes.html, and redeemable or complete cards load
				// reward.html. Any other state leaves sHTML null and gets a blank page.
				if (m_items[position].IsOpen)
				{
					// Normal, open and not complete punchcard
					sHTML = m_items[position].Folder + "/holes.html";
				}
				else if (m_items[position].IsRedeemable || m_items[position].IsComplete)
				{
					// Punchcard is redeemable, means the card is filled
					sHTML = m_items[position].Folder + "/reward.html";
				}

				// Now see if that HTML exists.
				if (!string.IsNullOrEmpty(sHTML))
				{
					view.FindViewById<WebView>(Resource.Id.webView).LoadUrl("file://" + sHTML);
				}
				else
				{
					// We expired or fatal somehow
					view.FindViewById<WebView>(Resource.Id.webView).LoadDataWithBaseURL(null, "<html><body></body></html>", "text/html", "UTF-8", null);
				}
			}
			else
			{
				// Probably a fatal error
				view.FindViewById<WebView>(Resource.Id.webView).LoadDataWithBaseURL(null, "<html><body></body></html>", "text/html", "UTF-8", null);
			}

			return view;
		}
	}

	/// <summary>
	/// Chrome client with no overrides, set on each newly inflated punchcard WebView.
	/// </summary>
	public class PunchcardWebChromeClient : WebChromeClient
	{
		public PunchcardWebChromeClient() : base() { }
	}
}
