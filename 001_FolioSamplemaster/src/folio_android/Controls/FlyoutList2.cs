/*
 * Slide-out navigation menu. FlyoutList2 is a dimmed overlay holding a list two thirds of the
 * screen wide. CreateMenuItems builds fixed entries around one row per enabled module, and the
 * nested adapter draws each as a header or item row. Clicks report the row position through the
 * ItemClick callback, and GetItem maps a position back to its MyMenuItem. ToggleMenu slides the
 * menu out or in, and EyeCandyClose closes it with a delayed diagonal slide. Both share the
 * displayed and animating flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Android.Util;
using Android.Webkit;
using Android.Views.Animations;

using Cyvetix.Folio;
using Cyvetix.Folio.Models;
using Cyvetix.Folio.Api;

namespace folio_android.Controls
{
    /// <summary>
    /// One menu row: a header label, a module entry whose text comes from module, or a fixed entry
    /// with its own Title. An ImageId of 0 means no icon was chosen.
    /// </summary>
    public class MyMenuItem
    {
        public bool IsHeader;
        public bool IsModule;
        public Module module;
        public string Title;
        public int ImageId;
    }

    public class FlyoutList2 : RelativeLayout
    {
        private Context m_context;
        /// <summary>
        /// True while the menu is on screen. It starts true and flips only when a slide animation
        /// finishes.
        /// </summary>
        bool m_bDisplayed;
        /// <summary>
        /// Set while an animation runs, so ToggleMenu ignores calls until it ends.
        /// </summary>
        bool m_bAnimating;
        ListView m_lv;
        Action<int> m_itemClickCallback;

        public FlyoutList2(Context context) : base(context)
        {
            Init(context);
        }

        public FlyoutList2(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(context);
        }

        public FlyoutList2(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init(context);
        }

        private void Init(Context context)
        {
            m_bDisplayed = true;
            m_bAnimating = false;
            m_context = context;
            // Clickable with a roughly half-transparent black backdrop, so touches on the dimmed
            // area are consumed rather than reaching views beneath.
            this.Clickable = true;
            this.SetBackgroundColor(Color.Argb(128, 0, 0, 0));

            m_lv = new ListView(context);
            // The list is 67% of the app's screen width, truncated: on a 1080-pixel screen, 1080 ×
            // 0.67 = 723.6, so 723 pixels.
            RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams((int)(((MyApp)m_context.ApplicationContext).ScreenWidth * .67f), LayoutParams.MatchParent);
            m_lv.LayoutParameters = lp;
            m_lv.SetBackgroundColor(Color.Rgb(32, 32, 32));
            // A transparent cache color hint stops the list painting a solid color behind its rows
            // while scrolling.
            m_lv.CacheColorHint = Color.Argb(0, 0, 0, 0);
            ModulesAdapter a = new ModulesAdapter(context, CreateMenuItems());
            m_lv.Adapter = a;
            m_lv.ItemClick += (object o, AdapterView.ItemClickEventArgs s) =>
            {
                if (m_itemClickCallback != null)
                    m_itemClickCallback(s.Position);
                return;
            };

            this.AddView(m_lv);
        }

        public void UpdateMenu()
        {
            // Rebuilds every row from the current content by replacing the adapter, so enabled or
            // disabled modules show up.
            ModulesAdapter a = new ModulesAdapter(m_context, CreateMenuItems());
            m_lv.Adapter = a;
            ((ModulesAdapter)m_lv.Adapter).NotifyDataSetChanged();
        }

        public bool IsDisplayed
        {
            get { return m_bDisplayed; }
        }

        public void ToggleMenu(bool bImmediate)
        {
            // Calls made during a running slide are dropped, not queued.
            if (m_bAnimating == true)
                return;
            m_bAnimating = true;

            float fScreenWidth = ((MyApp)m_context.ApplicationContext).ScreenWidth;

            TranslateAnimation ta = null;
            // Slides by the whole screen width: left off screen when showing, in from the left
            // when hidden.
            if(m_bDisplayed == true)
                ta = new TranslateAnimation(0, -fScreenWidth, 0, 0);
            else
                ta = new TranslateAnimation(-fScreenWidth, 0, 0, 0);
            ta.Duration = 500;
            // FillAfter holds the view at the animation's end position instead of snapping it
            // back.
            ta.FillAfter = true;
            ta.AnimationEnd += delegate(Object o, Animation.AnimationEndEventArgs s)
            {
                m_bDisplayed = !m_bDisplayed;
                // Once hidden, the overlay shrinks to 0×0 below the header, so it no longer covers
                // or blocks the screen.
                if (m_bDisplayed == false)
                {
                    RelativeLayout.LayoutParams lp2 = new RelativeLayout.LayoutParams(0, 0);
                    lp2.AddRule(LayoutRules.Below, Resource.Id.rlHeader);
                    this.LayoutParameters = lp2;
                }
                m_bAnimating = false;
                return;
            };

            // Opening must enlarge the overlay before the slide starts; otherwise it would animate
            // at 0×0 and stay invisible.
            if (m_bDisplayed == false)
            {
                RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
                lp.AddRule(LayoutRules.Below, Resource.Id.rlHeader);
                this.LayoutParameters = lp;
            }

            this.StartAnimation(ta);
        }

        public void EyeCandyClose()
        {
            // Set at once, so ToggleMenu is ignored during both the one-second wait and the slide.
            m_bAnimating = true;

            System.Timers.Timer tCloseTimer = new System.Timers.Timer(1000);
            tCloseTimer.Elapsed += delegate(Object o2, System.Timers.ElapsedEventArgs s2)
            {
                // Stopping on the first tick makes the timer fire only once.
                tCloseTimer.Stop();

                TranslateAnimation ta = null;
                // Moves the menu right by the screen width plus 100 pixels and down by the screen
                // height over 1.5 seconds, ending fully off screen.
                ta = new TranslateAnimation(0, ((MyApp)m_context.ApplicationContext).ScreenWidth + 100, 0, ((MyApp)m_context.ApplicationContext).ScreenHeight);
                ta.Duration = 1500;
                ta.FillAfter = true;
                ta.AnimationEnd += delegate(Object o, Animation.AnimationEndEventArgs s)
                {
                    // Unlike ToggleMenu, this always ends in the hidden state, whatever the state
                    // before.
                    m_bDisplayed = false;
                    RelativeLayout.LayoutParams lp2 = new RelativeLayout.LayoutParams(0, 0);
                    lp2.AddRule(LayoutRules.Below, Resource.Id.rlHeader);
                    this.LayoutParameters = lp2;
                    m_bAnimating = false;
                    return;
                };

                // Elapsed runs off the UI thread, so starting the animation is posted to this
                // view's thread.
                this.Post(() => this.StartAnimation(ta));
                return;
            };
            tCloseTimer.Start();
        }

        public Action<int> ItemClick
        {
            set { m_itemClickCallback = value; }
        }

        /// <summary>
        /// Returns null if the list is missing or the position is past the last row; with nine
        /// rows, position 9 gives null.
        /// </summary>
        public MyMenuItem GetItem(int iPosition)
        {
            if (m_lv == null)
                return null;

            ModulesAdapter a = (ModulesAdapter)m_lv.Adapter;
            if (iPosition > a.Count-1)
                return null;
            return a[iPosition];
        }

        /// <summary>
        /// Row order matters because clicks are reported by position. The "MAIN" header is at 0 and
        /// "Home" at 1. Enabled modules follow, by section Order and then module order. Last come
        /// the "OTHER" header, "Notifications", "Help" and "Settings". With three enabled modules
        /// there are nine rows, and "Settings" sits at 8.
        /// </summary>
        private List<MyMenuItem> CreateMenuItems()
        {
            List<MyMenuItem> ret = new List<MyMenuItem>();

            //--- Home Panel
            MyMenuItem mmi = new MyMenuItem();
            mmi.IsHeader = true;
            mmi.Title = "MAIN";
            ret.Add(mmi);

            mmi = new MyMenuItem();
            mmi.Title = "Home";
            mmi.ImageId = Resource.Drawable.icon_dash;
            ret.Add(mmi);

            foreach (Section section in (
                    from s in AppManager.Content.Shell.Sections
                    orderby s.Order
                    select s).ToList()
                )
            {
                foreach (Module module in section.Modules)
                {
                    // Only modules whose "enabled" option reads true get a row. Skipped modules
                    // shift the positions of every later row.
                    if (module.Options.GetAsBool("enabled", false) == true)
                    {
                        mmi = new MyMenuItem();
                        mmi.IsModule = true;
                        mmi.module = module;
                        // Types are compared exactly. An unlisted type leaves ImageId at 0, and
                        // GetView then shows a fallback icon.
                        if (module.Type.Equals("va-menu") == true)
                            mmi.ImageId = Resource.Drawable.menu2;
                        if (module.Type.Equals("va-events") == true)
                            mmi.ImageId = Resource.Drawable.icon_x1;
                        if (module.Type.Equals("va-locations") == true)
                            mmi.ImageId = Resource.Drawable.share2;
                        if (module.Type.Equals("va-specials") == true)
                            mmi.ImageId = Resource.Drawable.menu1;
                        if (module.Type.Equals("va-coupons") == true)
                            mmi.ImageId = Resource.Drawable.cards;
                        if (module.Type.Equals("va-punchcards") == true)
                            mmi.ImageId = Resource.Drawable.cards2;
                        if (module.Type.Equals("va-images") == true)
                            mmi.ImageId = Resource.Drawable.icon_x1;
                        if (module.Type.Equals("va-products") == true)
                            mmi.ImageId = Resource.Drawable.cards;
                        if (module.Type.Equals("va-services") == true)
                            mmi.ImageId = Resource.Drawable.cards;
                        ret.Add(mmi);
                    }
                }
            }

            //--- HELP Panel
            mmi = new MyMenuItem();
            mmi.IsHeader = true;
            mmi.Title = "OTHER";
            ret.Add(mmi);

            mmi = new MyMenuItem();
            mmi.Title = "Notifications";
            ret.Add(mmi);

            mmi = new MyMenuItem();
            mmi.Title = "Help";
            ret.Add(mmi);

            mmi = new MyMenuItem();
            mmi.Title = "Settings";
            ret.Add(mmi);

            return ret;
        }

        class ModulesAdapter : BaseAdapter<MyMenuItem>
        {
            MyMenuItem[] items;
            private Context m_context;
            LayoutInflater li;

            public ModulesAdapter(Context context, List<MyMenuItem> items)
            {
                m_context = context;
                // The list is copied into an array, so later changes to the caller's list do not
                // reach this adapter.
                this.items = items.ToArray();
                li = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            }

            public override long GetItemId(int position)
            {
                // A row's id is simply its position.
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

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View view = convertView;
                // A recycled row may have been either kind, so each branch resets the typeface and
                // image visibility for its own kind.
                if (view == null) // no view to re-use, create new
                    view = li.Inflate(Resource.Layout.rowlayout, null);

                if (items[position].IsHeader == true)
                {
                    view.FindViewById(Resource.Id.image).Visibility = ViewStates.Gone;
                    view.FindViewById(Resource.Id.image2).Visibility = ViewStates.Gone;
                    view.FindViewById<TextView>(Resource.Id.title).Text = items[position].Title;
                    view.FindViewById<TextView>(Resource.Id.title).SetTypeface(null, TypefaceStyle.Bold);
                }
                else
                {
                    if (items[position].IsModule == true)
                        view.FindViewById<TextView>(Resource.Id.title).Text = items[position].module.Title;
                    else
                        view.FindViewById<TextView>(Resource.Id.title).Text = items[position].Title;
                    view.FindViewById<TextView>(Resource.Id.title).SetTypeface(null, TypefaceStyle.Normal);
                    
                    view.FindViewById(Resource.Id.image).Visibility = ViewStates.Visible;
                    // A zero ImageId falls back to a default drawable.
                    if (items[position].ImageId != 0)
                        view.FindViewById<ImageView>(Resource.Id.image).SetImageResource(items[position].ImageId);
                    else
                        view.FindViewById<ImageView>(Resource.Id.image).SetImageResource(Resource.Drawable.save);
                }

                return view;
            }
        }
    }
}
