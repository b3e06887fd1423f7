/*
 * Shows the listings of a module's first menu one at a time, advancing every 15 seconds when there
 * is more than one. Each listing appears as a 174 x 174 thumbnail, a name, a description stripped
 * of HTML and a price. Init flattens every group's listings into m_listing, fills the
 * specials_module layout from the first one and starts a System.Timers.Timer. Each tick wraps
 * m_iItemCounter on the timer's thread. It then refills the same views on the UI thread, hiding
 * the image or price when the listing has none. OnDetachedFromWindow stops and disposes the timer.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;

using Cyvetix.Folio;
using Norralor;
using Norralor.Models;

namespace folio_android.Controls
{	
	class SpecialsModule : GenericModule
	{
		private Activity			m_activity;
		
		private int					m_iItemCounter;
		private List<MenuListing>	m_listing;
		private System.Timers.Timer	m_timer;
		
		public SpecialsModule(Activity activity, Cyvetix.Folio.Api.Module module) : base (activity, module) {
			this.Init(activity, module);
		}
		
		private void Init(Activity activity, Cyvetix.Folio.Api.Module module) {
			m_activity = activity;
			
			// With no items nothing is added to the module, not even the layout, and no timer
			// starts.
			if (module.Items.Count == 0)
			{
				return;
			}
            // Only the first item is used, and it must be a Menu or the cast throws.
            Norralor.Models.Menu menu = (Norralor.Models.Menu)module.Items.FirstOrDefault();

			m_listing = new List<MenuListing>();
			foreach (MenuGroup group in menu.Groups)
			{
				foreach (MenuListing item in group.Items)
				{
					m_listing.Add(item);
				}
			}
			
			MenuListing ml = null;
			// A menu with no listings still gets the empty layout added below, but no data and no
			// timer.
			if (m_listing.Count != 0) {
				ml = m_listing[0];
			}
			
            RelativeLayout rl = (RelativeLayout)activity.LayoutInflater.Inflate(Resource.Layout.specials_module, null);
			if (ml != null)
			{
				ImageUrl iu = ml.FindImage(ImageUrlType.Thumbnail);
                if (iu != null)
                {
                    // The thumbnail URL is appended to Globals.ContentPath with backslashes turned
                    // into slashes.
                    string path = Globals.ContentPath + iu.Url.Replace("\\", "/");
                    BitmapFactory.Options options = new BitmapFactory.Options();
                    options.InJustDecodeBounds = true;
                    BitmapFactory.DecodeFile(path, options);
                    // The scale is the integer ratio of image width to screen width, plus one. A
                    // 2000 px image on a 1080 px screen gives 1 + 1 = 2, and a 1000 px image gives
                    // 0 + 1 = 1.
                    int iScale = options.OutWidth / ((MyApp)global::Android.App.Application.Context).ScreenWidth + 1;
					
                    options = new BitmapFactory.Options();
                    options.InSampleSize = iScale;
                    Bitmap bmp1 = BitmapFactory.DecodeFile(path, options);
                    if (bmp1 != null)
                    {
                        // The sampled bitmap is stretched to a fixed 174 x 174 pixels, ignoring
                        // its aspect ratio.
                        Bitmap bmp2 = Bitmap.CreateScaledBitmap(bmp1, 174, 174, false);
                        bmp1.Dispose();
                        bmp1 = null;

                        rl.FindViewById<ImageView>(Resource.Id.imageview).SetImageBitmap(bmp2);
                        bmp2.Dispose();
                    }
                }
                // A TextView runs marquee scrolling only while it is selected.
                rl.FindViewById<TextView>(Resource.Id.ProductTitle).Selected = true;
                rl.FindViewById<TextView>(Resource.Id.ProductTitle).Text = ml.Name;
				// m_iItemCounter is 0 here, so this is ml's description, and it must not be null
				// because Regex.Replace rejects null input. <br> and <br /> become line breaks and
				// all other tags are removed, so "A<br>B <b>C</b>" becomes "A", a line break, then
				// "B C".
				string s = Regex.Replace(m_listing[m_iItemCounter].Description, "<br>", "\r\n");
				s = Regex.Replace(s, "<br />", "\r\n");
				s = Regex.Replace(s, "<.*?>", string.Empty);
                rl.FindViewById<TextView>(Resource.Id.ProductDescription).Text = s;
                // Unlike the timer path, the price is set even when empty, and its visibility is
                // left as the layout has it.
                rl.FindViewById<TextView>(Resource.Id.ProductPrice).Text = ml.PriceForDisplay;
			}
			this.AddView(rl);

            // A single listing needs no timer, so m_timer stays null; OnDetachedFromWindow checks
            // for that.
            if (m_listing.Count > 1)
            {
                m_timer = new System.Timers.Timer(15000);
                // Runs on a thread-pool thread: the counter advances and wraps there, and the
                // views are updated through RunOnUiThread.
                m_timer.Elapsed += delegate(object o, System.Timers.ElapsedEventArgs s)
                {
                    m_iItemCounter++;
                    if (m_iItemCounter > (m_listing.Count - 1))
                    {
                        m_iItemCounter = 0;
                    }

                    m_activity.RunOnUiThread(() =>
                    {
                        if (m_iItemCounter < m_listing.Count)
                        {
                            ImageUrl iu = m_listing[m_iItemCounter].FindImage(ImageUrlType.Thumbnail);
                            if (iu != null)
                            {
                                string path = Globals.ContentPath + iu.Url.Replace("\\", "/");
                                BitmapFactory.Options options = new BitmapFactory.Options();
                                options.InJustDecodeBounds = true;
                                BitmapFactory.DecodeFile(path, options);
                                int iScale = options.OutWidth / ((MyApp)global::Android.App.Application.Context).ScreenWidth + 1;

                                options = new BitmapFactory.Options();
                                options.InSampleSize = iScale;
                                Bitmap bmp1 = BitmapFactory.DecodeFile(path, options);
                                // A listing without a thumbnail, or whose file fails to decode,
                                // hides the image view; it is shown again for the next listing
                                // that has one.
                                if (bmp1 != null)
                                {
                                    Bitmap bmp2 = Bitmap.CreateScaledBitmap(bmp1, 174, 174, false);
                                    bmp1.Dispose();
                                    rl.FindViewById<ImageView>(Resource.Id.imageview).SetImageBitmap(bmp2);
                                    if (rl.FindViewById<ImageView>(Resource.Id.imageview).Visibility != ViewStates.Visible)
                                    {
                                        rl.FindViewById<ImageView>(Resource.Id.imageview).Visibility = ViewStates.Visible;
                                    }
                                    bmp2.Dispose();
                                }
                                else
                                {
                                    rl.FindViewById<ImageView>(Resource.Id.imageview).Visibility = ViewStates.Gone;
                                }
                            }
                            else
                            {
                                rl.FindViewById<ImageView>(Resource.Id.imageview).Visibility = ViewStates.Gone;
                            }

                            rl.FindViewById<TextView>(Resource.Id.ProductTitle).Text = m_listing[m_iItemCounter].Name;
							string s = Regex.Replace(m_listing[m_iItemCounter].Description, "<br>", "\r\n");
							s = Regex.Replace(s, "<br />", "\r\n");
							s = Regex.Replace(s, "<.*?>", string.Empty);
                            rl.FindViewById<TextView>(Resource.Id.ProductDescription).Text = s;

                            // An empty price hides the price view until a later listing has a
                            // price.
                            if (!string.IsNullOrEmpty(m_listing[m_iItemCounter].PriceForDisplay))
                            {
                                rl.FindViewById<TextView>(Resource.Id.ProductPrice).Text = m_listing[m_iItemCounter].PriceForDisplay;
                                if (rl.FindViewById<TextView>(Resource.Id.ProductPrice).Visibility != ViewStates.Visible)
                                {
                                    rl.FindViewById<TextView>(Resource.Id.ProductPrice).Visibility = ViewStates.Visible;
                                }
                            }
                            else
                            {
                                rl.FindViewById<TextView>(Resource.Id.ProductPrice).Visibility = ViewStates.Gone;   
                            }
                        }
                    });
                };
                m_timer.Start();
            }
		}

		/// <summary>
		/// Stops the rotation when the module leaves the window, so no more ticks post work for its
		/// views.
		/// </summary>
		protected override void OnDetachedFromWindow() {
			base.OnDetachedFromWindow();
			if (m_timer != null) {
				m_timer.Stop();
				m_timer.Dispose();
			}
		}
	}
}
