/*
 * Shows the listings of the module's Menu data as a horizontal gallery of cards, with a dot page
 * indicator, a popup list that filters by group, and a panel that shows one listing in detail.
 * OnResume calls OnLoadItems whenever the data is marked dirty, and OnLoadItems rebuilds the popup
 * entries through CreateMenuListing and the gallery items through CreateSpecialList. Both use
 * m_iCurrentMenu as the index of the chosen menu. The adapter is handed DisplayItemDetail as its
 * callback. Back presses and header taps close one open panel at a time before the activity
 * finishes with a result code. DescWebViewClient sends links either to an outside app or to the
 * internal browser.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

using Android.OS;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Graphics;

using Cyvetix.Folio;
using Cyvetix.Folio.Api;

using Norralor;
using Norralor.Models;
using folio_android.Controls;
using folio_android.Utility;

namespace folio_android.Activities
{
    [Activity (Label = "Specials", Theme = "@style/Theme.Splash", ScreenOrientation = ScreenOrientation.Portrait)]			
	public class SpecialsActivity : BaseModuleViewController
	{
		/// <summary>
		/// Index of the chosen Menu in the module data, shared by CreateSpecialList and
		/// CreateMenuListing; it starts at 0, only SubMenu_ItemClick changes it, and it must stay
		/// below the number of menus or the list indexing throws.
		/// </summary>
		private int m_iCurrentMenu;
		/// <summary>
		/// Result code returned by the "va-menu" activity started with request 9999;
		/// SetFinishResult passes it on only when it is Ok.
		/// </summary>
		private Result resultOverride;

		/// <summary>
		/// While true, header taps and the back key are ignored so no panel closes and the activity
		/// does not finish.
		/// </summary>
		private bool m_bIsLoading;
		/// <summary>
		/// True only between OnResume and OnPause; Packages_UpdatesChanged uses it to choose
		/// between reloading now and deferring.
		/// </summary>
		private bool m_bIsActive;
        private string sOriginalOrderListItems = "";
        /// <summary>
        /// Starts true so the first OnResume always loads the items.
        /// </summary>
        private bool m_bDataIsDirty = true;

		/// <summary>
		/// Parameterless constructor, which the Android runtime needs to create the activity
		/// itself.
		/// </summary>
		public SpecialsActivity ()
		{
		}

		public SpecialsActivity (Module module) : base (module)
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			OnCreate(bundle, Resource.Layout.Specials, null, Resource.Drawable.Splash_Specials, false, true);

			FindViewById<Gallery>(Resource.Id.SpecialsGallery).SetBackgroundColor(Norralor.Resources.ColorBackground);
			// Gallery spacing is 15% of the screen width, e.g. 0.15 × 1080 px = 162 px between
			// cards.
			int iSpacing = (int)(0.15f * ((MyApp)Application).ScreenWidth);
			FindViewById<Gallery>(Resource.Id.SpecialsGallery).SetSpacing(iSpacing);

			FindViewById<folio_android.Controls.ViewPageIndicator>(Resource.Id.SpecialsPagerIndicator).SetBackgroundColor(Norralor.Resources.ColorSelectorBackground);
			FindViewById<folio_android.Controls.ViewPageIndicator>(Resource.Id.SpecialsPagerIndicator).DotColor = Android.Graphics.Color.White;
			FindViewById<folio_android.Controls.ViewPageIndicator>(Resource.Id.SpecialsPagerIndicator).DisplayText = false;
			FindViewById<folio_android.Controls.ViewPageIndicator>(Resource.Id.SpecialsPagerIndicator).CellSize = 11;

			// A header tap first closes the description panel if it is open; only when it is
			// already closed does the tap finish the activity with the stored result.
			FindViewById(Resource.Id.SpecialsHeaderPanel).Click += delegate {
				if (m_bIsLoading) {
					return;
				}

				if (FindViewById (Resource.Id.SpecialsDescrPanel).Visibility == ViewStates.Visible) {
					FindViewById (Resource.Id.SpecialsDescrPanel).Visibility = ViewStates.Gone;
				} else {
					SetFinishResult();
					Finish ();				
				}
			};

			FindViewById<Button> (Resource.Id.SpecialsMenuLabel).Click += MenuButton_Click;
			FindViewById<ImageView>(Resource.Id.SpecialsChevronUp).Click += MenuButton_Click;

			FindViewById<Gallery>(Resource.Id.SpecialsGallery).ItemSelected += SpecialGallery_ItemSelected;
			FindViewById<PopupMenuList> (Resource.Id.SpecialsPopupMenu).ItemClick = Menu_ItemClick;
			FindViewById<PopupMenuList> (Resource.Id.SpecialsPopupMenu).Click += MenuButton_Click;

            FindViewById<Button>(Resource.Id.SpecialsSubMenuLabel).Click += delegate
            {
                // Takes the first shell module whose type is "va-menu" and starts it with request
                // code 9999, which OnActivityResult recognises.
                Module module = AppManager.Content.Shell.Modules.Where(o => o.Type.Equals("va-menu")).FirstOrDefault();
                ModuleViewController.CreateFromModule(this, module).PushActivityForResult(this, 9999);
            };

            folio_android.Utility.ReflectionUtil.SetSoftwareLayer(FindViewById(Resource.Id.SpecialsWebViewFull));
			// A plain WebViewClient keeps link navigation inside this full-screen WebView.
			FindViewById<WebView>(Resource.Id.SpecialsWebViewFull).SetWebViewClient(new WebViewClient());

			Logging.LogAction(LoggingActionEnum.SpecialsView, "");
		}

		/// <summary>
		/// When update packages change while the activity is visible, the items reload at once;
		/// otherwise the dirty flag makes the next OnResume reload them.
		/// </summary>
		public override void Packages_UpdatesChanged (object sender, EventArgs e)
		{
			if (m_bIsActive) {
				OnLoadItems ();
			} else {
				m_bDataIsDirty = true;
			}
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			m_bIsActive = true;

			// The flag is cleared only after the reload, so a change that arrives while paused is
			// picked up exactly once.
			if (m_bDataIsDirty) {
				OnLoadItems ();
				m_bDataIsDirty = false;
			}
		}

		protected override void OnPause ()
		{
			base.OnPause ();
			m_bIsActive = false;
		}

		/// <summary>
		/// Only an Ok from the sub-menu activity is forwarded. Until OnActivityResult stores a
		/// code, the field holds the enum's default value, which is Canceled.
		/// </summary>
		public void SetFinishResult() {
			if (resultOverride == Result.Ok) {
				SetResult (resultOverride);
			} else {
				SetResult (Result.Canceled);
			}
		}

		/// <summary>
		/// Each back press closes just one layer, in this order: description panel, popup menu,
		/// full web view. Only when none is open does it set the result and leave.
		/// </summary>
		public override void OnBackPressed()
		{
			if (m_bIsLoading) {
				return;
			}

			if (FindViewById (Resource.Id.SpecialsDescrPanel).Visibility == ViewStates.Visible) {
				FindViewById (Resource.Id.SpecialsDescrPanel).Visibility = ViewStates.Gone;
				return;
			}

			if (FindViewById (Resource.Id.SpecialsPopupMenu).Visibility == ViewStates.Visible) {
				MenuButton_Click (null, null);
				return;
			}

			if (FindViewById (Resource.Id.SpecialsWebViewFull).Visibility == ViewStates.Visible) {
				FindViewById (Resource.Id.SpecialsWebViewFull).Visibility = ViewStates.Gone;
				return;
			}

			SetFinishResult();
			base.OnBackPressed ();
		}

		/// <summary>
		/// The hardware menu key toggles the group popup the same way the menu button does;
		/// returning false keeps the system options menu from showing.
		/// </summary>
		public override bool OnCreateOptionsMenu(IMenu menu)
		{

			if (FindViewById (Resource.Id.SpecialsSubMenu).Visibility == ViewStates.Visible) {
				FindViewById (Resource.Id.SpecialsSubMenu).Visibility = ViewStates.Gone;
			}

			if (FindViewById (Resource.Id.SpecialsPopupMenu).Visibility == ViewStates.Gone) {
				FindViewById (Resource.Id.SpecialsPopupMenu).Visibility = ViewStates.Visible;
			} else {
				FindViewById (Resource.Id.SpecialsPopupMenu).Visibility = ViewStates.Gone;
			}

			return false;
		}

		private void SpecialGallery_ItemSelected (object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// Keeps the dot indicator on the card the gallery has centred, and redraws the
			// checkmark panel.
			FindViewById<folio_android.Controls.ViewPageIndicator>(Resource.Id.SpecialsPagerIndicator).CurrentPage = e.Position;

			FindViewById (Resource.Id.SpecialsChkMarkPanel).Invalidate();
		}

		/// <summary>
		/// Picking a group hides the popup, moves the checkmark and writes the group name into the
		/// label. OnLoadItems later reads that label as its filter.
		/// </summary>
		private void Menu_ItemClick(int iPosition, string sItemText) {
			FindViewById (Resource.Id.SpecialsPopupMenu).Visibility = ViewStates.Gone;
			FindViewById<PopupMenuList>(Resource.Id.SpecialsPopupMenu).Checkmark = iPosition;

			FindViewById<Button>(Resource.Id.SpecialsMenuLabel).Text = sItemText;

			List<MenuListing> specials = CreateSpecialList(sItemText);
			// Null means there were no menus at all; an existing group with no items gives an
			// empty list instead and still replaces the adapter.
			if (specials == null) {
				// no specials were present
				return;
			}

			// The indicator is reset to the first page because the new adapter starts at position
			// 0.
			FindViewById<folio_android.Controls.ViewPageIndicator>(Resource.Id.SpecialsPagerIndicator).Pages = specials.Count;
			FindViewById<folio_android.Controls.ViewPageIndicator>(Resource.Id.SpecialsPagerIndicator).CurrentPage = 0;

			FindViewById<Gallery>(Resource.Id.SpecialsGallery).Adapter = new SpecialsAdapter(this, specials, new Action(this.DisplayItemDetail));
		}

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // 9999 is the request code used when the sub-menu label starts the "va-menu" module.
            if (requestCode == 9999)
            {
                resultOverride = resultCode;

                FindViewById(Resource.Id.SpecialsPopupMenu).Visibility = ViewStates.Gone;
                // The reload goes through CreateMenuListing, so the group filter returns to "All".
                OnLoadItems();
            }
        }

		/// <summary>
		/// Switching to another menu; picking the menu that is already shown just closes the list.
		/// CreateMenuListing resets the label to "All", which is why the new list is built for
		/// "All".
		/// </summary>
		private void SubMenu_ItemClick(int iPosition, string sItemText) {
			FindViewById (Resource.Id.SpecialsSubMenu).Visibility = ViewStates.Gone;
			if(iPosition == m_iCurrentMenu) { return; }

			m_iCurrentMenu = iPosition;
			CreateMenuListing(iPosition);

			List<MenuListing> specials = CreateSpecialList("All");
			if (specials == null) {
				
				return;
			}
			
			FindViewById<folio_android.Controls.ViewPageIndicator>(Resource.Id.SpecialsPagerIndicator).Pages = specials.Count;
			FindViewById<folio_android.Controls.ViewPageIndicator>(Resource.Id.SpecialsPagerIndicator).CurrentPage = 0;
			
			FindViewById<Gallery>(Resource.Id.SpecialsGallery).Adapter = new SpecialsAdapter(this, specials, new Action(this.DisplayItemDetail));		
		}

		/// <summary>
		/// Opening the group popup always hides the sub-menu list first, so the two popups are
		/// never open together.
		/// </summary>
		private void MenuButton_Click(object sender, EventArgs e) {
			if (FindViewById (Resource.Id.SpecialsSubMenu).Visibility == ViewStates.Visible) {
				FindViewById (Resource.Id.SpecialsSubMenu).Visibility = ViewStates.Gone;
			}

			if (FindViewById (Resource.Id.SpecialsPopupMenu).Visibility == ViewStates.Gone) {
				FindViewById (Resource.Id.SpecialsPopupMenu).Visibility = ViewStates.Visible;
			} else {
				FindViewById (Resource.Id.SpecialsPopupMenu).Visibility = ViewStates.Gone;
			}
		}

		/// <summary>
		/// CreateMenuListing runs first and sets the label to "All" whenever menus exist, so the
		/// group read next is then "All". A reload therefore shows every group rather than the one
		/// chosen before.
		/// </summary>
		public override void OnLoadItems ()
		{
			CreateMenuListing(0);

			string currentGroup = FindViewById<Button>(Resource.Id.SpecialsMenuLabel).Text;
			
			List<MenuListing> specials = CreateSpecialList(currentGroup);
			if (specials != null) {
				FindViewById<Gallery>(Resource.Id.SpecialsGallery).Adapter = new SpecialsAdapter(this, specials, new Action(this.DisplayItemDetail));		
				
				FindViewById<folio_android.Controls.ViewPageIndicator>(Resource.Id.SpecialsPagerIndicator).Pages = specials.Count;
				FindViewById<folio_android.Controls.ViewPageIndicator>(Resource.Id.SpecialsPagerIndicator).CurrentPage = 0;
			}

		}

		/// <summary>
		/// Builds the flat listing for the current menu. Groups match by exact, case-sensitive
		/// name, or every group matches when menuType is "All". For example, groups Lunch (2 items)
		/// and Dinner (3 items) give 5 items in group order for "All" and 3 for "Dinner". Returns
		/// null only when the module has no menus.
		/// </summary>
		public List<MenuListing> CreateSpecialList(string menuType)
		{
			List<Menu> data = Module.GetTypedItems2<Menu>();
			if (data.Count == 0) {
				return null;
			}
			
			Menu menu = data[m_iCurrentMenu];
			
			List<MenuListing> listing = new List<MenuListing>();
			foreach(MenuGroup group in menu.Groups) {
				if (group.Name.Equals(menuType) || menuType.Equals("All")) {
					foreach(MenuListing item in group.Items) {
						listing.Add(item);
					}
				}
			}
			
			return listing;
		}

		public void CreateMenuListing(int iSubMenuOffset) {

			// With no menus, the group label and chevron are hidden and the popup keeps its old
			// entries.
			List<Menu> data = GetModuleData<Menu>();
			if (data.Count == 0) {
				FindViewById<Button>(Resource.Id.SpecialsMenuLabel).Visibility = ViewStates.Gone;
				FindViewById<ImageView>(Resource.Id.SpecialsChevronUp).Visibility = ViewStates.Gone;
				return;
			}

			// create submenu selections
			if (data.Count > 1) {
				// The sub-menu list is filled only when there is more than one menu to choose
				// between.
				List<string> subMenu = new List<string>();
				foreach(Menu menu in data) { subMenu.Add(menu.Name); }
				FindViewById<PopupMenuList> (Resource.Id.SpecialsSubMenu).Items = subMenu.ToArray ();
			}

			// create group selections
			Menu currentMenu = data[m_iCurrentMenu];
			List<string> menuList = new List<string>();
			// "All" is always entry 0, which matches the checkmark reset to 0 below and the "All"
			// case in CreateSpecialList.
			menuList.Add("All");
			foreach(MenuGroup group in currentMenu.Groups) {
				menuList.Add(group.Name);
			}

			FindViewById<Button>(Resource.Id.SpecialsMenuLabel).Text = "All";

			Module module = AppManager.Content.Shell.Modules.Where(o => o.Type.Equals("va-menu")).FirstOrDefault();
			// The sub-menu label is shown only when a "va-menu" module exists and its "enabled"
			// option is true, with false as the default. With no such module its visibility is
			// left unchanged.
			if (module != null) {

				if (module.Options.GetAsBool("enabled", false) == true)
				{
					FindViewById<Button>(Resource.Id.SpecialsSubMenuLabel).Visibility = ViewStates.Visible;
				}
				else
				{
					FindViewById<Button>(Resource.Id.SpecialsSubMenuLabel).Visibility = ViewStates.Gone;
				}
			}

			FindViewById<PopupMenuList> (Resource.Id.SpecialsPopupMenu).Items = menuList.ToArray();
			FindViewById<PopupMenuList> (Resource.Id.SpecialsPopupMenu).Checkmark = 0;
		}
			
		/// <summary>
		/// Fills and shows the description panel for the gallery's selected item, looked up through
		/// the adapter's indexer.
		/// </summary>
		public void DisplayItemDetail() {

			int iPosition = FindViewById<Gallery>(Resource.Id.SpecialsGallery).SelectedItemPosition;
			MenuListing detail = ((SpecialsAdapter)FindViewById<Gallery>(Resource.Id.SpecialsGallery).Adapter)[iPosition];
			LinearLayout root = FindViewById<LinearLayout>(Resource.Id.SpecialsDescrPanel);

			ImageUrl imageUrl = detail.FindImage(ImageUrlType.Full);
			if (imageUrl != null)
			{
				if (imageUrl.Url.StartsWith("http://") == false)
				{
					string sPath = new Java.IO.File(Globals.ContentPath, imageUrl.Url).AbsolutePath.Replace("\\", "/");

					// scale to fit
					// first decode with inJustDecodeBounds=true to check dimensions
					BitmapFactory.Options options = new BitmapFactory.Options();
					// The first decode only reads the image size without allocating pixels.
					options.InJustDecodeBounds = true;
					BitmapFactory.DecodeFile(sPath, options);
					
					int reqHeight = (int)(((MyApp)Application).ScreenHeight * 0.667f);
					float widthRatio = (float)options.OutWidth / (float)((MyApp)Application).ScreenWidth;
					float heightRatio = (float)options.OutHeight / (float)reqHeight;
					
					// The larger ratio wins so the image fits both the screen width and two thirds
					// of the screen height. For example, a 4000×2000 image on a 1000×1500 screen
					// gives a height limit of 1000, ratios 4 and 2, a target of 1000×500, and a
					// sample size of 4+1 = 5. A 500×300 image gives ratio 0.5 and sample size 1,
					// so it is enlarged to 1000×600.
					float ratio = Math.Max(widthRatio, heightRatio);
					int sampledWidth = (int)((float)options.OutWidth / ratio);
					int sampledHeight = (int)((float)options.OutHeight / ratio);
					
					//calculate the largest bitmapSize while keeping its aspect ratio
					int heightSampleSize = (int) ((float)options.OutHeight/ (float)sampledHeight) + 1;
					int widthSampleSize = (int) ((float)options.OutWidth/ (float)sampledWidth) + 1;
					
					//decode the file so its about as small as the rectangle we draw it into
					options = new BitmapFactory.Options();
					options.InSampleSize = Math.Max(heightSampleSize, widthSampleSize);
					
					Bitmap unscaledBitmap = BitmapFactory.DecodeFile(sPath, options);
					
					//decode again with inSampleSize
					if (unscaledBitmap != null)
					{
						// The sampled bitmap is then stretched to the exact target size, and the
						// intermediate copy is recycled straight away to free its pixels.
						Bitmap scaledBitmap = Bitmap.CreateScaledBitmap(unscaledBitmap, sampledWidth, sampledHeight, false);
						unscaledBitmap.Recycle();

						if (scaledBitmap != null)
						{
							root.FindViewById<ImageView>(Resource.Id.SpecialsDescrImage).SetImageBitmap(scaledBitmap);
							root.FindViewById<ImageView>(Resource.Id.SpecialsDescrImage).Visibility = ViewStates.Visible;
							// Dispose releases only the C# wrapper's handle; the ImageView keeps
							// its own Java reference to the bitmap.
							scaledBitmap.Dispose();
						}
						else
						{
							root.FindViewById<ImageView>(Resource.Id.SpecialsDescrImage).Visibility = ViewStates.Gone;
						}
					}
					else
					{
						root.FindViewById<ImageView>(Resource.Id.SpecialsDescrImage).Visibility = ViewStates.Gone;
					}
				}
				else
				{
					root.FindViewById<ImageView>(Resource.Id.SpecialsDescrImage).Visibility = ViewStates.Gone;
				}
			} 
			else
			{
				root.FindViewById<ImageView>(Resource.Id.SpecialsDescrImage).Visibility = ViewStates.Gone;
			}
			
			root.FindViewById<TextView>(Resource.Id.SpecialsDescrName).Text = detail.Name;
			root.FindViewById<TextView>(Resource.Id.SpecialsDescrName).Selected = true;
			// The detail panel shows PriceForDisplay as given, while the gallery cards build their
			// own "$" text from Price.
			if (string.IsNullOrEmpty(detail.PriceForDisplay) == false)
			{
				root.FindViewById<TextView>(Resource.Id.SpecialsDescrPrice).Text = detail.PriceForDisplay;
				root.FindViewById<TextView>(Resource.Id.SpecialsDescrPrice).Visibility = ViewStates.Visible;
			}
			else
			{
				root.FindViewById<TextView>(Resource.Id.SpecialsDescrPrice).Visibility = ViewStates.Gone;
			}

			// The description is loaded here as raw HTML, whereas the card view passes it through
			// StringUtil.EncodeHTML first.
			root.FindViewById<WebView>(Resource.Id.SpecialsDescrText).LoadDataWithBaseURL(null, detail.Description, "text/html", "UTF-8", null);
			
			root.Visibility = ViewStates.Visible;
		}
	}
	
	/// <summary>
	/// Gallery adapter that draws each listing as a card: one layout for listings with a full
	/// image, another for listings without one.
	/// </summary>
	public class SpecialsAdapter : BaseAdapter<MenuListing> {
		
		private List<string> UIds = new List<string>();
		private MenuListing[] m_items;
		private Activity m_context;
		private LayoutInflater m_li;

		private System.Action m_Clicked;
		
		public SpecialsAdapter(Activity context, List<MenuListing> items, Action Clicked)
		{
			this.m_context = context;
			// ToArray copies the list, so later changes to the caller's list do not reach the
			// adapter.
			this.m_items = items.ToArray ();
			this.m_li = (LayoutInflater)this.m_context.GetSystemService("layout_inflater");
			this.m_Clicked = Clicked;
		}
		
		public override long GetItemId (int position)
		{
			// Item ids are just positions; they are not stable across data sets.
			return position;
		}
		
		public override int Count {
			get { return m_items.Length; }
		}
		
		public override MenuListing this [int position] {  
			get { return m_items[position]; }
		}
		
		/// <summary>
		/// WebView settings and layout params are applied only when a cell is inflated. A recycled
		/// convertView keeps the sizing chosen for the listing it was first created for, while the
		/// content below is refreshed on every call.
		/// </summary>
		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			View vItemView = convertView;
			
			if (vItemView == null) {
				vItemView = m_li.Inflate (Resource.Layout.SpecialsGalleryCell, null);
				
				WebView vSpecialsTextWebView = vItemView.FindViewById<WebView> (Resource.Id.SpecialsCellDescrWebView);
				vSpecialsTextWebView.SetLayerType(LayerType.Software, null);
				vSpecialsTextWebView.Settings.DomStorageEnabled = true;
				vSpecialsTextWebView.Settings.JavaScriptEnabled = true;
				vSpecialsTextWebView.SetWebViewClient(new folio_android.Controls.BrowserWebViewClient(m_context));
				ImageUrl backgroundImage =  m_items[position].FindImage(ImageUrlType.Full);
				if (backgroundImage != null)
				{
					// With a background image, the text WebView is pinned to the bottom at one
					// sixth of the screen height, e.g. 1920 / 6 = 320 px; without an image it
					// fills the cell.
					RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, ((MyApp)m_context.Application).ScreenHeight / 6);
					layoutParams.AddRule(LayoutRules.AlignParentBottom);
					vSpecialsTextWebView.LayoutParameters = layoutParams;
				}
				else
				{
					RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
					layoutParams.AddRule(LayoutRules.AlignParentBottom);
					vSpecialsTextWebView.LayoutParameters = layoutParams;
				}

				WebView vDetailWebView = vItemView.FindViewById<WebView>(Resource.Id.CellDetailExpanded);
				vDetailWebView.SetWebViewClient(new folio_android.Controls.BrowserWebViewClient(m_context));

				if (backgroundImage != null)
				{
					RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, ((MyApp)m_context.Application).ScreenHeight / 6);
					// The expanded-detail WebView sits below the group label and gets the same
					// height rule as the text WebView.
					layoutParams.AddRule(LayoutRules.Below, Resource.Id.SpecialsCellDetailGroup);
					vDetailWebView.LayoutParameters = layoutParams;
				}
				else
				{
					RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
					layoutParams.AddRule(LayoutRules.Below, Resource.Id.SpecialsCellDetailGroup);
					vDetailWebView.LayoutParameters = layoutParams;
				}
			}
			
			ImageUrl headerImageUrl = m_items[position].FindImage(ImageUrlType.Full);
			if (headerImageUrl != null)
			{
				vItemView.FindViewById<WebImage> (Resource.Id.SpecialsCellImage).SetImage(headerImageUrl.Url);
				
				// An empty or null price hides the tag; otherwise Price is shown with a "$"
				// prefix.
				if (String.IsNullOrEmpty(m_items[position].Price))	{
					vItemView.FindViewById(Resource.Id.SpecialsCellPriceTag).Visibility = ViewStates.Gone;
				}
				else {
					vItemView.FindViewById<TextView>(Resource.Id.SpecialsCellPriceTag).Text = "$" + m_items[position].Price;
					vItemView.FindViewById(Resource.Id.SpecialsCellPriceTag).Visibility = ViewStates.Visible;
				}

				vItemView.FindViewById<TextView>(Resource.Id.SpecialsCellDescrHeader).Text = m_items[position].Name;
				vItemView.FindViewById<WebView>(Resource.Id.SpecialsCellDescrWebView).LoadDataWithBaseURL(null, StringUtil.EncodeHTML(m_items[position].Description), "text/html", "UTF-8", null);
				vItemView.FindViewById<TextView>(Resource.Id.SpecialsCellGroup).Text = m_items[position].Group;

				vItemView.FindViewById(Resource.Id.SpecialsCellImage).Visibility = ViewStates.Visible;
				vItemView.FindViewById(Resource.Id.SpecialsCellDescrHeader).Visibility = ViewStates.Visible;
				vItemView.FindViewById(Resource.Id.SpecialsCellDescrWebView).Visibility = ViewStates.Visible;
				vItemView.FindViewById(Resource.Id.SpecialsCellGroup).Visibility = ViewStates.Visible;
			}
			else {
				// Text-only form: the image-card views are hidden, the name, group and full
				// description appear in the detail views, and the expand button is shown with
				// collapse hidden.
				if (String.IsNullOrEmpty(m_items[position].Price))	{
					vItemView.FindViewById(Resource.Id.SpecialsCellDetailPriceTag).Visibility = ViewStates.Gone;
				}
				else {
					vItemView.FindViewById<TextView>(Resource.Id.SpecialsCellDetailPriceTag).Text = "$" + m_items[position].Price;
					vItemView.FindViewById(Resource.Id.SpecialsCellDetailPriceTag).Visibility = ViewStates.Visible;
				}
				vItemView.FindViewById<TextView>(Resource.Id.SpecialsCellNameHeader).Text = m_items[position].Name;
				vItemView.FindViewById<TextView>(Resource.Id.SpecialsCellDetailGroup).Text = m_items[position].Group;
				ReflectionUtil.SetSoftwareLayer(vItemView.FindViewById<WebView>(Resource.Id.CellDetailExpanded));
				vItemView.FindViewById<WebView>(Resource.Id.CellDetailExpanded).LoadDataWithBaseURL(null, m_items[position].Description, "text/html", "UTF-8", null);
				vItemView.FindViewById(Resource.Id.SpecialsCellImage).Visibility = ViewStates.Gone;
				vItemView.FindViewById(Resource.Id.SpecialsCellDescrHeader).Visibility = ViewStates.Gone;
				vItemView.FindViewById(Resource.Id.SpecialsCellDescrWebView).Visibility = ViewStates.Gone;
				vItemView.FindViewById(Resource.Id.SpecialsCellGroup).Visibility = ViewStates.Gone;
				vItemView.FindViewById(Resource.Id.SpecialsCellPriceTag).Visibility = ViewStates.Gone;
				vItemView.FindViewById(Resource.Id.SpecialsCellButtonExpand).Visibility = ViewStates.Visible;
				vItemView.FindViewById(Resource.Id.SpecialsCellButtonCollapse).Visibility = ViewStates.Gone;
			}

			return vItemView;
		}
		
		
	}
	
    /// <summary>
    /// Link handler that either opens a "newtab:" link in an outside app or opens any other link in
    /// the internal browser.
    /// </summary>
    public class DescWebViewClient : Android.Webkit.WebViewClient
    {
        private Activity m_vParent;

        public DescWebViewClient(Activity vParent)
        {
            m_vParent = vParent;
        }

        public override bool ShouldOverrideUrlLoading (Android.Webkit.WebView view, string url)
        {
            // Open in a new tab?
            if (url.StartsWith ("newtab:"))
            {
                // "newtab:" is seven characters long, so Substring(7) leaves just the address,
                // which an ACTION_VIEW intent hands to whatever app can open it.
                string address = url.Substring (7);
                Android.Content.Intent i = new Android.Content.Intent (Android.Content.Intent.ActionView);
                i.SetData (Android.Net.Uri.Parse (address));
                m_vParent.StartActivity (i);
            } else {
                folio_android.Controls.IntBrowser.CreateInternalBrowser(m_vParent, url);
            }

            // Returning true means the WebView itself never loads the URL in either branch.
            return true;
        }
    }
}
