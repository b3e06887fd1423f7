/*
 * Shows a module's images as a slideshow, with each image's description as a caption at the
 * bottom. When there is more than one image, it crossfades to the next one every 8 seconds. Init
 * reads the typed image items, builds two stacked ImageViews and a caption TextView, loads the
 * first thumbnail through LoadImage and starts a System.Timers.Timer. Each tick advances the
 * shared index m_iCurrentImage on the timer's thread. It then loads the next image on the UI
 * thread into whichever view is hidden and animates the swap. OnDetachedFromWindow stops and
 * disposes the timer.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Webkit;
using Android.Widget;
using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Norralor;

namespace folio_android.Controls
{
	class PictureModule : GenericModule
	{
		private Activity			m_activity;
		
		private ImageView			m_iv;
		private ImageView			m_iv2;
		private TextView			m_tv;

		/// <summary>
		/// Index into m_items of the image being shown; the timer handler writes it and the
		/// animation handlers read it later.
		/// </summary>
		private int					m_iCurrentImage;
		private List<Norralor.Models.Image>			m_items;
		private System.Timers.Timer			m_timer;
		
		public PictureModule(Activity activity, Cyvetix.Folio.Api.Module module) : base (activity, module) {
			this.Init(activity, module);
		}

		/// <summary>
		/// Returns false only when the file is missing; a failed decode still returns true and
		/// leaves the view unchanged.
		/// </summary>
		public bool LoadImage(string sImagePath, ImageView iv) {
            if (!File.Exists(sImagePath))
            {
                return false;
            }

			BitmapFactory.Options options = new BitmapFactory.Options();
			// The first decode reads only the image size, not the pixels, so the sample size can
			// be chosen before the real decode.
			options.InJustDecodeBounds = true;
			BitmapFactory.DecodeFile(sImagePath, options);
			float multi = (float)options.OutWidth / (float)((MyApp)m_activity.Application).ScreenWidth;
			options = new BitmapFactory.Options();
			// The sample size is the ratio of image width to screen width plus one, rounded: a
			// 2160 px wide image on a 1080 px screen gives 2 + 1 = 3.
			options.InSampleSize = (int)Math.Round(multi + 1);
			Bitmap bmp = BitmapFactory.DecodeFile(sImagePath, options);
			if (bmp != null) {
				iv.SetImageBitmap(bmp);
				bmp.Dispose();
				bmp = null;
			}
			// A full collection is forced after every load, including the load on each timer tick.
			System.GC.Collect();

			return true;
		}

        private void Init(Activity activity, Cyvetix.Folio.Api.Module module)
        {
            m_activity = activity;
            // With no items the module stays empty: no views are added and no timer starts.
            m_items = module.GetTypedItems2<Norralor.Models.Image>();
            if (m_items.Count == 0)
            {
                return;
            }

            m_iv = new ImageView(activity);
            m_iv.Id = 1;
            RelativeLayout.LayoutParams rllp =
                new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.FillParent,
                                                RelativeLayout.LayoutParams.FillParent);
            rllp.AddRule(LayoutRules.AlignParentTop);

            // The margins are 4 dp above and 8 dp below, converted with the display density.
            rllp.TopMargin = (int)(4 * ((MyApp)global::Android.App.Application.Context).m_metrics.Density);
            rllp.BottomMargin = rllp.TopMargin * 2;

            m_iv.LayoutParameters = rllp;
            m_iv.SetScaleType(ImageView.ScaleType.CenterCrop);

            // The second view gets the same layout so the two overlap exactly; it starts Gone and
            // receives the next image on alternate ticks.
            m_iv2 = new ImageView(activity);
            m_iv2.Id = 2;
            rllp =
                new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.FillParent,
                                                RelativeLayout.LayoutParams.FillParent);
            rllp.AddRule(LayoutRules.AlignParentTop);

            rllp.TopMargin = (int)(4 * ((MyApp)global::Android.App.Application.Context).m_metrics.Density);
            rllp.BottomMargin = rllp.TopMargin * 2;

            m_iv2.LayoutParameters = rllp;
            m_iv2.SetScaleType(ImageView.ScaleType.CenterCrop);
            m_iv2.Visibility = ViewStates.Gone;

            // m_items has at least one entry here, so FirstOrDefault does not return null.
            LoadImage(m_items.FirstOrDefault().ThumbPath, m_iv);

            this.AddView(m_iv);
            this.AddView(m_iv2);

            m_tv = new TextView(activity);
            m_tv.Id = 3;
            rllp =
                new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.FillParent,
                                                RelativeLayout.LayoutParams.WrapContent);
            rllp.AddRule(LayoutRules.AlignParentBottom);
            m_tv.LayoutParameters = rllp;
            // An alpha of 128 out of 255 gives a half-transparent black strip behind the caption.
            m_tv.SetBackgroundColor(Color.Argb(128, 0, 0, 0));

            m_tv.TextSize = 18f * ((MyApp)global::Android.App.Application.Context).m_fLayoutMultiplier;
            m_tv.SetTextColor(Color.White);
            m_tv.SetPadding(4, 0, 0, 0);

            if (m_items.FirstOrDefault().Description != null)
            {
                m_tv.Text = m_items.FirstOrDefault().Description;
            }
            else
            {
                m_tv.Text = "";
            }
            this.AddView(m_tv);

            // A single image needs no timer, so m_timer stays null; OnDetachedFromWindow checks
            // for that.
            if (m_items.Count > 1)
            {
                m_timer = new System.Timers.Timer(8000);
                // Elapsed runs on a thread-pool thread, so the index wraps from the last item back
                // to 0 here and all view work is posted to the UI thread.
                m_timer.Elapsed += delegate(object o, System.Timers.ElapsedEventArgs s)
                {
                    m_iCurrentImage++;
                    if (m_iCurrentImage > (m_items.Count - 1))
                    {
                        m_iCurrentImage = 0;
                    }

                    m_activity.RunOnUiThread(() =>
                    {
                        if (m_iCurrentImage < m_items.Count)
                        {
                            // If m_iv is visible, it holds the current image. The next image is
                            // loaded into m_iv2, then m_iv fades out over 1000 ms while m_iv2
                            // fades in over 500 ms.
                            if (m_iv.Visibility == ViewStates.Visible)
                            {
						        LoadImage(m_items[m_iCurrentImage].ThumbPath, m_iv2);

						        AlphaAnimation alpha1 = new AlphaAnimation(1.0f, 0.0f);
						        alpha1.Duration = 1000;
						        alpha1.Interpolator = new AccelerateInterpolator();
						        // After the fade-out, the caption shows the new image's
						        // description, or is hidden if there is none. The outgoing view is
						        // set to Gone so the next tick takes the other branch.
						        alpha1.AnimationEnd += delegate(object a, Animation.AnimationEndEventArgs c) {
							        if (!string.IsNullOrEmpty(m_items[m_iCurrentImage].Description)) {
								        m_tv.Text = m_items[m_iCurrentImage].Description;
								        m_tv.Visibility = ViewStates.Visible;
							        } else {
								        m_tv.Text = "";
								        m_tv.Visibility = ViewStates.Gone;
							        }
							        m_iv.Visibility = ViewStates.Gone;
						        };
						        AlphaAnimation alpha2 = new AlphaAnimation(0.0f, 1.0f);
						        alpha2.Duration = 500;
						        alpha2.Interpolator = new DecelerateInterpolator();
						        // When the fade-in begins, the incoming view is made visible and
						        // the caption is hidden for the transition.
						        alpha2.AnimationStart += delegate(object a, Animation.AnimationStartEventArgs c) {
							        m_tv.Visibility = ViewStates.Gone;
							        m_iv2.Visibility = ViewStates.Visible;
						        };

						        m_iv.StartAnimation(alpha1);
						        m_iv2.StartAnimation(alpha2);
                            }
                            else
                            {
						        // Same steps as the branch above, with the roles of m_iv and m_iv2
						        // swapped.
						        LoadImage(m_items[m_iCurrentImage].ThumbPath, m_iv);

						        AlphaAnimation alpha1 = new AlphaAnimation(1.0f, 0.0f);
						        alpha1.Duration = 1000;
						        alpha1.Interpolator = new AccelerateInterpolator();
						        alpha1.AnimationEnd += delegate(object a, Animation.AnimationEndEventArgs c) {
							        if (!string.IsNullOrEmpty(m_items[m_iCurrentImage].Description)) {
								        m_tv.Text = m_items[m_iCurrentImage].Description;
								        m_tv.Visibility = ViewStates.Visible;
							        } else {
								        m_tv.Text = "";
								        m_tv.Visibility = ViewStates.Gone;
							        }
                                    m_iv2.Visibility = ViewStates.Gone;
						        };
						        AlphaAnimation alpha2 = new AlphaAnimation(0.0f, 1.0f);
						        alpha2.Duration = 500;
						        alpha2.Interpolator = new DecelerateInterpolator();
						        alpha2.AnimationStart += delegate(object a, Animation.AnimationStartEventArgs c) {
							        m_tv.Visibility = ViewStates.Gone;
							        m_iv.Visibility = ViewStates.Visible;
						        };

						        m_iv.StartAnimation(alpha2);
						        m_iv2.StartAnimation(alpha1);
                            }

						    // The caption is also set right away. The fade-in's start handler
						    // hides it once that animation begins, and the fade-out's end handler
						    // shows it again.
						    if (!string.IsNullOrEmpty(m_items[m_iCurrentImage].Description)) {
							    m_tv.Text = m_items[m_iCurrentImage].Description;
							    m_tv.Visibility = ViewStates.Visible;
						    } else {
							    m_tv.Text = "";
							    m_tv.Visibility = ViewStates.Gone;
						    }
                        }
                        else
                        {
                            m_iCurrentImage = 0;
                        }
                    });
                };
                m_timer.Start();
            }
        }

		/// <summary>
		/// Stops the slideshow when the module leaves the window, so no more ticks post work for
		/// its views.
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
