/*
 * Shows a product catalogue screen: a product selector, a group selector ("All" or one group), a
 * sticky-header list of listings and a detail panel for one listing. OnLoadItems fills the product
 * menu from module data and selects the first product. The chosen product and group are kept as
 * "Name~Uid" strings in the Tag of the two menu lists, and AddMenuItemsToListView reads those tags
 * to build a fresh ProductsAdapter. Tapping a listing hides the list and shows the ItemDetail
 * panel. Back presses and the top bar close one overlay at a time before finishing. Updates that
 * arrive while paused only set a dirty flag, and OnResume reloads.
 */
using System;
using Android.App;
using Android.Widget;
using Android.OS;
using folio_android.Controls;
using Android.Content;
using System.Collections.Generic;
using Norralor;
using com.refractored.components.stickylistheaders;
using Android.Graphics;
using System.Linq;
using Android.Views;
using Android.Webkit;
using Android.Net;
using Norralor.Models;
using Java.IO;
using System.Text.RegularExpressions;
using Android.Runtime;
using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using folio_android.Utility;

namespace folio_android.Activities
{
	[Activity (Label = "Products", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/Theme.Splash")]
	public class ProductsActivity : BaseModuleViewController, AdapterView.IOnItemClickListener
	{
		StickyListHeadersListView m_lv;
		ProductsAdapter m_adapter;
		/// <summary>
		/// While true, back presses and taps on the top bar return at once without changing
		/// anything.
		/// </summary>
		bool m_bIsLoading = false;
		/// <summary>
		/// Set in OnResume and cleared in OnPause; decides whether an update reloads now or waits
		/// for the next resume.
		/// </summary>
		bool m_bIsActive;
		string sOriginalOrderListItems = "";
		/// <summary>
		/// Starts true so the first OnResume always calls OnLoadItems.
		/// </summary>
		bool m_bDataIsDirty = true;

		public ProductsActivity () {}
		public ProductsActivity (Module module) : base (module) {
		}

		/// <summary>
		/// Holds the result code of request 9999 from OnActivityResult; SetFinishResult passes it
		/// on only when it is Ok.
		/// </summary>
		Android.App.Result resultOverride;

		protected override void OnCreate (Bundle bundle) {

			base.OnCreate (bundle, Resource.Layout.ProductActivity, null, Resource.Drawable.logo_bg, false, false);

			// Three views share each toggle handler, so the button, its companion button and the
			// overlay itself all open or close the same menu.
			FindViewById (Resource.Id.btnBottomMenuButton).Click += new EventHandler (btnBottomMenuButton_Click);
			FindViewById (Resource.Id.btnContactButton).Click += new EventHandler (btnBottomMenuButton_Click);
			FindViewById (Resource.Id.menu_view).Click += new EventHandler (btnBottomMenuButton_Click);

			FindViewById (Resource.Id.btnBottomSubMenuButton).Click += new EventHandler (btnBottomSubMenuButton_Click);
			FindViewById (Resource.Id.btnAddToOrderList).Click += new EventHandler (btnBottomSubMenuButton_Click);
			FindViewById (Resource.Id.sub_menu_view).Click += new EventHandler (btnBottomSubMenuButton_Click);

			FindViewById<ListView>(Resource.Id.menuList).ItemClick += (MenuList_ItemClick);
			FindViewById<ListView>(Resource.Id.submenuList).ItemClick += (SubMenuList_ItemClick);

			// Raises both menu lists in the z-order of MainLayout so they draw over siblings added
			// earlier.
			FindViewById<RelativeLayout>(Resource.Id.MainLayout).BringChildToFront (FindViewById<ListView>(Resource.Id.menuList));
			FindViewById<RelativeLayout>(Resource.Id.MainLayout).BringChildToFront (FindViewById<ListView>(Resource.Id.submenuList));


			// The top bar works like a back step: it closes the detail panel if open, otherwise it
			// sets the result and finishes.
			FindViewById (Resource.Id.bottom_menu).Click += (object o, EventArgs s) => {

				if (m_bIsLoading) return;

				if (FindViewById (Resource.Id.ItemDetail).Visibility == ViewStates.Visible) {
					m_lv.Visibility = ViewStates.Visible;
					FindViewById (Resource.Id.ItemDetail).Visibility = ViewStates.Gone;
				} else {
					SetFinishResult ();
					Finish();
				}
			};

			// The list is built in code and placed between bottom_menu and bottomnav, so it fills
			// the space between the two bars.
			m_lv = new StickyListHeadersListView (this);
			RelativeLayout.LayoutParams layout = new RelativeLayout.LayoutParams (RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
			layout.AddRule (LayoutRules.Below, Resource.Id.bottom_menu);
			layout.AddRule (LayoutRules.Above, Resource.Id.bottomnav);
			m_lv.LayoutParameters = layout;

			m_lv.SetBackgroundColor (Color.White);
			m_lv.CacheColorHint = Color.Transparent;
			m_lv.DividerHeight = 4;
			m_lv.VerticalScrollBarEnabled = false;
			FindViewById<RelativeLayout>(Resource.Id.MainLayout).AddView (m_lv);



			// The real adapter is attached later by AddMenuItemsToListView; this activity handles
			// row taps through OnItemClick.
			m_lv.Adapter = m_adapter;
			m_lv.OnItemClickListener = (this);

			// The detail WebView runs scripts with DOM storage, and its link taps go to
			// BrowserWebViewClient.
			FindViewById<WebView>(Resource.Id.webView).Settings.DomStorageEnabled = true;
			FindViewById<WebView>(Resource.Id.webView).Settings.JavaScriptEnabled = true;
			FindViewById<WebView> (Resource.Id.webView).SetWebViewClient (new BrowserWebViewClient (this));
			ReflectionUtil.SetSoftwareLayer (FindViewById (Resource.Id.webView));

			FindViewById<WebView>(Resource.Id.webFoodPreference).SetWebViewClient (new WebViewClient ());
			ReflectionUtil.SetSoftwareLayer (FindViewById (Resource.Id.webFoodPreference));

			Norralor.Logging.LogAction (Norralor.LoggingActionEnum.ProductsView, "");
		}
			
		/// <summary>
		/// Reloads at once while resumed; otherwise marks the data dirty so OnResume reloads it.
		/// </summary>
		public override void Packages_UpdatesChanged(object sender, EventArgs e) {

			if (m_bIsActive) {
				OnLoadItems ();
			} else {
				m_bDataIsDirty = true;
			}
		}

		/// <summary>
		/// Any result other than Ok, including one never set, finishes as Canceled.
		/// </summary>
		public void SetFinishResult() {
			if (resultOverride == Result.Ok) {
				this.SetResult(resultOverride);
			} else {
				this.SetResult(Result.Canceled);
			}
		}

		/// <summary>
		/// Closes only the topmost open layer per press, in this order: food preference page,
		/// product menu, group menu, detail panel. Only when none is open does it set the result
		/// and leave.
		/// </summary>
		public override void OnBackPressed() {
			if (m_bIsLoading) return;

			if (FindViewById (Resource.Id.webFoodPreference).Visibility == ViewStates.Visible) {
				FindViewById (Resource.Id.webFoodPreference).Visibility = ViewStates.Invisible;
			} else if (FindViewById (Resource.Id.menu_view).Visibility == ViewStates.Visible) {
				FindViewById (Resource.Id.menu_view).Visibility = ViewStates.Gone;
				AdjustLeftMenu ();
			} else if (FindViewById (Resource.Id.sub_menu_view).Visibility == ViewStates.Visible) {
				FindViewById (Resource.Id.sub_menu_view).Visibility = ViewStates.Gone;
			} else if (FindViewById (Resource.Id.ItemDetail).Visibility == ViewStates.Visible) {
				m_lv.Visibility = ViewStates.Visible;
				FindViewById (Resource.Id.ItemDetail).Visibility = ViewStates.Gone;
			} else {
				SetFinishResult ();
				base.OnBackPressed ();
			}
		}

		/// <summary>
		/// The menu key toggles the product menu in the same way as btnBottomMenuButton_Click.
		/// Returning false keeps the system options menu from showing.
		/// </summary>
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			if (FindViewById (Resource.Id.sub_menu_view).Visibility == ViewStates.Visible) {
				FindViewById (Resource.Id.sub_menu_view).Visibility = ViewStates.Gone;
			}
			if (FindViewById (Resource.Id.menu_view).Visibility == ViewStates.Gone) {
				FindViewById (Resource.Id.menu_view).Visibility = ViewStates.Visible;
				FindViewById (Resource.Id.menu_view).BringToFront ();
			} else {
				FindViewById (Resource.Id.menu_view).Visibility = ViewStates.Gone;
			}
			AdjustLeftMenu ();
			return false;
		}

		/// <summary>
		/// With the list showing, the product menu spans from the top bar to bottomnav. While the
		/// detail panel is open, it reaches the bottom of the parent.
		/// </summary>
		public void AdjustLeftMenu() {
			if (FindViewById (Resource.Id.ItemDetail).Visibility == ViewStates.Gone) {
				RelativeLayout.LayoutParams layout = new RelativeLayout.LayoutParams (RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
				layout.AddRule (LayoutRules.Below, Resource.Id.bottom_menu);
				layout.AddRule (LayoutRules.Above, Resource.Id.bottomnav);
				FindViewById (Resource.Id.menu_view).LayoutParameters = layout;
			} else {
				RelativeLayout.LayoutParams layout = new RelativeLayout.LayoutParams (RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
				layout.AddRule (LayoutRules.Below, Resource.Id.bottom_menu);
				layout.AddRule (LayoutRules.AlignParentBottom);
				FindViewById (Resource.Id.menu_view).LayoutParameters = layout;
			}
		}

		/// <summary>
		/// With no products, the wait, no-content and message views are hidden and the menus keep
		/// whatever they held.
		/// </summary>
		public override void OnLoadItems () {

			List<Product> products = GetModuleData<Product>();
			if (products == null || products.Count == 0) {
				FindViewById (Resource.Id.pleaseWait).Visibility = ViewStates.Gone;
				FindViewById (Resource.Id.NoContentPanel).Visibility = ViewStates.Gone;
				FindViewById (Resource.Id.message).Visibility = ViewStates.Gone;
				return;
			}

			FindViewById<ListView>(Resource.Id.menuList).Adapter = new ProductListAdapter(this, products);

			Product product = products.FirstOrDefault ();
			if (product != null) {
				// Selection state lives in the view tags as "Name~Uid", for example
				// "Breakfast~b1", and the group selection is reset to "All".
				// AddMenuItemsToListView matches against these exact strings.
				FindViewById (Resource.Id.menuList).Tag = product.Name + "~" + product.Uid;
				FindViewById (Resource.Id.submenuList).Tag = "All";

				AddMenuItemsToListView ();

				FindViewById<TextView> (Resource.Id.btnBottomMenuButton).Text = product.Name;
				FindViewById<ListView> (Resource.Id.submenuList).Adapter = new SubProductListAdapter (this, product);
			}
		}

		/// <summary>
		/// Loads only when data changed while paused or on the first resume, then clears the flag.
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume ();
			m_bIsActive = true;

			if (m_bDataIsDirty) {
				OnLoadItems();
				m_bDataIsDirty = false;
			}
		}

		protected override void OnPause() {
			base.OnPause ();
			m_bIsActive = false;
		}

		/// <summary>
		/// Indexes Module.GetTypedItems2 with the tapped row, so that list's order has to match the
		/// one shown by ProductListAdapter. Choosing a product resets the group filter and its
		/// button to "All" before the listing is rebuilt.
		/// </summary>
		void MenuList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			FindViewById (Resource.Id.menu_view).Visibility = ViewStates.Gone;
			AdjustLeftMenu ();

			Product prod = Module.GetTypedItems2<Product> () [e.Position];

			((ProductListAdapter)FindViewById<ListView> (Resource.Id.menuList).Adapter).Checkmark = e.Position;
			FindViewById (Resource.Id.menuList).Tag = prod.Name + "~" + prod.Uid;
			FindViewById (Resource.Id.submenuList).Tag = "All";

			FindViewById<Button> (Resource.Id.btnBottomSubMenuButton).Text = "All";


			AddMenuItemsToListView ();
			FindViewById<ListView>(Resource.Id.submenuList).Adapter = new SubProductListAdapter(this, prod);

			FindViewById<Button> (Resource.Id.btnBottomMenuButton).Text = prod.Name;
		}
			
		/// <summary>
		/// For request 9999, the result code is kept for SetFinishResult and the listing is
		/// rebuilt.
		/// </summary>
		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);
			if (requestCode == 9999) {
				resultOverride = resultCode;

				AddMenuItemsToListView ();
			}
		}

		/// <summary>
		/// Row 0 of the group list is the "All" entry, so row n maps to adapter item n-1. Tapping
		/// row 2 reads item 1, giving a tag such as "Sides~7", and the button shows the part before
		/// '~', "Sides".
		/// </summary>
		void SubMenuList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			FindViewById (Resource.Id.sub_menu_view).Visibility = ViewStates.Gone;

			String title = "All";
			if (e.Position > 0) {
				title = ((SubProductListAdapter)FindViewById<ListView> (Resource.Id.submenuList).Adapter) [e.Position - 1].Name + "~"
					+ ((SubProductListAdapter)FindViewById<ListView> (Resource.Id.submenuList).Adapter) [e.Position - 1].Uid;
			}

			((SubProductListAdapter)FindViewById<ListView> (Resource.Id.submenuList).Adapter).Checkmark = e.Position;
			FindViewById<Button> (Resource.Id.btnBottomSubMenuButton).Text = title.Split (new char[] { '~' })[0];
			FindViewById (Resource.Id.submenuList).Tag = title;

			AddMenuItemsToListView ();
		}

		/// <summary>
		/// One entry of the flat list built by AddMenuItemsToListView: either a section header with
		/// text and description, or a listing with its description stripped to plain text.
		/// </summary>
		class MyProductItem {
			public bool IsHeader;
			public string sHeaderText;
			public string sHeaderDescription;
			public string sStrippedMenuText;
			public ProductListing menuItem;
			/// <summary>
			/// Stays -1 for headers; ProductsAdapter overwrites it for listings with the index of
			/// the header before them.
			/// </summary>
			public int iSection = -1;

			public MyProductItem(string sHeader, string sDescription) {
				this.IsHeader = true;
				this.sHeaderText = sHeader;
				this.sHeaderDescription = sDescription;
			}

			public MyProductItem(ProductListing listing) {
				this.IsHeader = false;
				menuItem = listing;

				// Both <br> forms become CRLF before all other tags are removed, so line breaks
				// survive. The lazy pattern removes each tag separately: "a<br>b<i>c</i>" gives
				// "a\r\nbc".
				sStrippedMenuText = Regex.Replace(listing.Description, "<br>", "\r\n");
				sStrippedMenuText = Regex.Replace(sStrippedMenuText, "<br />", "\r\n");
				sStrippedMenuText = Regex.Replace(sStrippedMenuText, "<.*?>", string.Empty);
			}


			public MyProductItem(ProductListing listing, int section) {
				this.IsHeader = false;
				menuItem = listing;
				iSection = section;

				sStrippedMenuText = Regex.Replace(listing.Description, "<br>", "\r\n");
				sStrippedMenuText = Regex.Replace(sStrippedMenuText, "<br />", "\r\n");
				sStrippedMenuText = Regex.Replace(sStrippedMenuText, "<.*?>", string.Empty);
			}
		}

		/// <summary>
		/// Looks up the product whose "Name~Uid" equals the product menu tag and returns if none
		/// matches. It then adds a header plus listings for each group with items, keeping either
		/// all groups or the one whose "Name~Uid" equals the group tag.
		/// </summary>
		public void AddMenuItemsToListView() {
			string sMenuName = (string)FindViewById (Resource.Id.menuList).Tag;
			string sSubMenuName = (string)FindViewById (Resource.Id.submenuList).Tag;

			Product[] listing = Module.GetTypedItems2<Product>().Where (m => (m.Name + "~" + m.Uid) == sMenuName).ToArray();
			if (listing == null || listing.Length == 0) {
				return;
			}
				
			Product prod = listing.FirstOrDefault ();
			if (prod != null) {
				FindViewById (Resource.Id.btnBottomMenuButton).Tag = prod.Name + "~" + prod.Uid;


				List<MyProductItem> menus = new List<MyProductItem> ();

				// i counts every group, skipped or not, but the ProductsAdapter constructor
				// reassigns each listing's section to its own count of headers.
				int i = 0;
				if (prod.Groups != null) {
					foreach (ProductGroup menu in prod.Groups) {

						if (sSubMenuName.Equals ("All") || (menu.Name + "~" + menu.Uid).Equals (sSubMenuName)) {
							// Groups with no items add neither header nor rows, so no empty
							// section appears.
							if (menu.Items.Count > 0) {
								menus.Add (new MyProductItem (menu.Name, menu.Description));
								for (int j = 0, jLen=menu.Items.Count; j < jLen; j++) {
									menus.Add (new MyProductItem (menu.Items [j], i));
								}
							}
						}
						i++;
					}
				}

				// When the filter leaves no rows, the previous adapter stays on the list.
				if (menus.Count > 0) {
					// Each rebuild creates a new adapter, so the set of checked Uids kept inside
					// the old one is not carried over.
					m_adapter = new ProductsAdapter (this, menus);
					if (m_lv != null) {
						m_lv.Adapter = m_adapter;
					}
				}
			}
		}

		/// <summary>
		/// Closes the group menu if open, then toggles the product menu, bringing it to the front
		/// when shown.
		/// </summary>
		void btnBottomMenuButton_Click(object sender, EventArgs e) {

			if (FindViewById (Resource.Id.sub_menu_view).Visibility == ViewStates.Visible) {
				FindViewById (Resource.Id.sub_menu_view).Visibility = ViewStates.Gone;
			}
			if (FindViewById (Resource.Id.menu_view).Visibility == ViewStates.Gone) {
				FindViewById (Resource.Id.menu_view).Visibility = ViewStates.Visible;
				FindViewById (Resource.Id.menu_view).BringToFront ();
			} else {
				FindViewById (Resource.Id.menu_view).Visibility = ViewStates.Gone;
			}
			AdjustLeftMenu ();
		}

		/// <summary>
		/// The two menus never stay open together: opening the group menu first closes the product
		/// menu and refits it.
		/// </summary>
		void btnBottomSubMenuButton_Click(object sender, EventArgs e) {
			if (FindViewById (Resource.Id.menu_view).Visibility == ViewStates.Visible) {
				FindViewById (Resource.Id.menu_view).Visibility = ViewStates.Gone;
				AdjustLeftMenu ();
			}
			if (FindViewById (Resource.Id.sub_menu_view).Visibility == ViewStates.Gone) {
				FindViewById (Resource.Id.sub_menu_view).Visibility = ViewStates.Visible;
				FindViewById (Resource.Id.sub_menu_view).BringToFront ();
			} else {
				FindViewById (Resource.Id.sub_menu_view).Visibility = ViewStates.Gone;
			}
		}

		public class MenuWebViewClient : WebViewClient
		{
			Activity m_vParent;
			WebView _webView;

			public MenuWebViewClient (Activity vParent, Android.Views.View webView)
			{
				m_vParent = vParent;
				_webView = (WebView)webView;
			}

			public override bool ShouldOverrideUrlLoading(WebView view, String url)
			{
				if (url.Contains("folio://")) {

					string sUrl = url;
					if (sUrl.StartsWith ("newtab:")) {
						sUrl = sUrl.Substring (7);
					}

					string[] parts = sUrl.Substring (8).Split (new char[] { '/' });
					if (parts.Length > 1 && parts [0].Equals ("modules")) {

						string sModuleId = parts [1];
						// Any module id starting with "location" is replaced by one fixed id.
						if (sModuleId.StartsWith ("location")) {
							sModuleId = "va-locations1";
						}

						// The id is matched against module Ids first, then against module Types.
						Module module = AppManager.Content.Shell.Modules.FirstOrDefault (p => p.Id.Equals (sModuleId));
						if (module == null) {
							module = AppManager.Content.Shell.Modules.FirstOrDefault (p => p.Type.Equals (sModuleId));
						}
						if (module != null) {
							WidgetAndMenuCreator.StartModule (m_vParent, module);
						}
					}
					// Every branch returns true, so the WebView itself never navigates.
					return true;
				} else if (url.StartsWith ("newtab:")) {

					string sUrl = url.Substring (7);

					Intent intent = new Intent (Intent.ActionView, Android.Net.Uri.Parse (sUrl));
					m_vParent.StartActivity (intent);

					return true;
				}

				IntBrowser.CreateInternalBrowser (m_vParent, url);

				return true;
			}

			/// <summary>
			/// After each page loads, links with target _blank get target _self and a "newtab:"
			/// prefix, so tapping them comes back through the newtab branch above. KitKat and later
			/// evaluate the script directly; older versions load it as a javascript: URL.
			/// </summary>
			public override void OnPageFinished(WebView view, string url)
			{
				string webViewURl = @"javascript: var allLinks = document.getElementsByTagName('a'); if (allLinks) {var i;for (i=0; i<allLinks.length; i++) {var link = allLinks[i];var target = link.getAttribute('target'); if (target && target == '_blank') {link.setAttribute('target','_self');link.href = 'newtab:'+link.href;}}}";
				if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat) {
					_webView.EvaluateJavascript (webViewURl, null);
				} else {
					_webView.LoadUrl (webViewURl);
				}
			}
		}

		/// <summary>
		/// Fills the detail panel for the tapped listing, then swaps it in for the list. Header
		/// items return without changing anything.
		/// </summary>
		public void OnItemClick(AdapterView parent, Android.Views.View view, int position, long id)
		{

			MyProductItem listItem = m_adapter[position];
			if (listItem.IsHeader) {
				return;
			}

			ProductListing listing = listItem.menuItem;

			ImageUrl imageUrl = listing.FindImage(ImageUrlType.Full);
			if (imageUrl != null) {
				// Only relative image paths are loaded, from under Globals.ContentPath with
				// backslashes turned into slashes. An http image, or no image, hides the picture.
				if (!imageUrl.Url.StartsWith ("http://")) {
					var path = new File(Globals.ContentPath, imageUrl.Url).AbsolutePath.Replace ("\\", "/");
					// The first decode reads only the image size, without allocating pixels.
					BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
					BitmapFactory.DecodeFile (path, options);

					// The image is fitted into screen width by two thirds of screen height. On a
					// 1080x1920 screen, max height is 1280; a 2000x1000 image gives scales 1.85
					// and 0.78, so scale is 1.85 and the target is about 1080x540. Images smaller
					// than the box get a scale below 1 and are enlarged.
					int maxHeight = (int)(((MyApp)Application).ScreenHeight*0.667f);
					float widthScale = ((float)options.OutWidth) / ((MyApp)Application).ScreenWidth;
					float heightScale = ((float)options.OutHeight) / maxHeight;
					float scale = Math.Max(widthScale, heightScale);
					int newWidth = (int) (options.OutWidth / scale);
					int newHeight = (int) (options.OutHeight / scale);

					// Each ratio is truncated and then raised by one. In the example, both are 2,
					// so the file is decoded at half size, 1000x500, and then scaled to the
					// target. Images that are enlarged get a sample size of 1.
					int heightRatio = (int)((float) options.OutHeight / (float) newHeight) + 1;
					int widthRatio = (int)((float) options.OutWidth / (float) newWidth) + 1;

					options = new BitmapFactory.Options();
					options.InSampleSize = Math.Max(heightRatio, widthRatio);

					Bitmap src = BitmapFactory.DecodeFile (path, options);
					if (src != null) {
						Bitmap scaled = Bitmap.CreateScaledBitmap(src, newWidth, newHeight, false);
						// The full decoded bitmap is recycled once the scaled copy exists; only
						// the scaled one is shown.
						src.Recycle();
						if (scaled != null) {
							FindViewById<ImageView>(Resource.Id.DetailImage).SetImageBitmap (scaled);
							scaled.Dispose();
						}
					}

					FindViewById<ImageView>(Resource.Id.DetailImage).Visibility = ViewStates.Visible;

				} else {
					FindViewById<ImageView>(Resource.Id.DetailImage).Visibility = ViewStates.Gone;
				}
			} else {
				FindViewById<ImageView>(Resource.Id.DetailImage).Visibility = ViewStates.Gone;
			}

			FindViewById<TextView>(Resource.Id.DetailHeader).Text = listing.Name;
			FindViewById<TextView> (Resource.Id.DetailHeader).Selected = true;
			// The price line shows only when PriceForDisplay has text.
			if (!string.IsNullOrEmpty (listing.PriceForDisplay)) {
				FindViewById<TextView>(Resource.Id.DetailText0).Text = listing.PriceForDisplay;
				FindViewById<TextView>(Resource.Id.DetailText0).Visibility = ViewStates.Visible;
			}
			else {
				FindViewById<TextView>(Resource.Id.DetailText0).Visibility = ViewStates.Gone;
			}
			// The listing's HTML description is shown unchanged in the detail WebView, unlike the
			// tag-stripped text in the list rows.
			FindViewById<WebView>(Resource.Id.webView).LoadData (listing.Description, "text/html", "UTF-8");

			m_lv.Visibility = ViewStates.Gone;
			FindViewById (Resource.Id.ItemDetail).Visibility = ViewStates.Visible;
		}

		/// <summary>
		/// Splits the flat list into listing rows and headers. Headers are never rows: the sticky
		/// list asks for each row's section through GetHeaderId and draws it with GetHeaderView.
		/// Also keeps a per-adapter set of checked listing Uids.
		/// </summary>
		class ProductsAdapter : BaseAdapter<MyProductItem>, IStickyListHeadersAdapter {
			MyProductItem[] items;
			MyProductItem[] headers;
			Activity context;
			Display m_display;

			string[] m_headers;
			Java.Lang.Object[] m_sections;
			List<string> UIds = new List<string>();

			public ProductsAdapter(Activity context, List<MyProductItem> items) {
				this.context = context;
				IWindowManager wm = context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
				m_display = wm.DefaultDisplay;

				List<string> headers = new List<string>();
				List<MyProductItem> listitems = new List<MyProductItem>();
				List<MyProductItem> listheaders = new List<MyProductItem>();
				int iSection = -1;
				// Each header starts a new section and each listing takes the current one.
				// [H:Starters, L1, L2, H:Mains, L3] gives rows L1, L2, L3 with sections 0, 0, 1
				// and headers [Starters, Mains]. Listings before any header keep section -1.
				for (int i = 0; i < items.Count; i++) {
					if (items [i].IsHeader) {
						iSection++;
						headers.Add (items [i].sHeaderText);
						listheaders.Add (items [i]);
					} else {
						items [i].iSection = iSection;
						listitems.Add (items [i]);
					}
				}

				this.items = listitems.ToArray ();
				this.headers = listheaders.ToArray ();
				this.m_headers = headers.ToArray ();
				this.m_sections = new Java.Lang.Object[this.m_headers.Length];
				for (int i=0; i<this.m_headers.Length; i++) {
					m_sections [i] = this.m_headers [i];
				}
			}

			public override long GetItemId (int position)
			{
				return position;
			}

			public override MyProductItem this [int position]
			{
				get { return items [position]; }
			}

			public override int Count
			{
				get { return items.Length; }
			}

			/// <summary>
			/// True when the row's listing Uid is in the checked set.
			/// </summary>
			public bool IsOrderListItem(int position)
			{
				// Uid.
				string sThisTag = items [position].menuItem.Uid;
				int iPosition = UIds.IndexOf(sThisTag);
				if (iPosition == -1) {
					return false;
				}

				return true;
			}

			/// <summary>
			/// Adds the row's Uid when absent and removes it when present, so two calls leave the
			/// set as it was.
			/// </summary>
			public void ToggleOrderListItem(int position)
			{
				// Uid.
				string sThisTag = items [position].menuItem.Uid;
				int oldPosition = UIds.IndexOf(sThisTag);
				if (oldPosition == -1) {
					UIds.Add (sThisTag);
				} else {
					UIds.Remove (sThisTag);
				}
			}

			/// <summary>
			/// Reuses convertView when given. Every visibility, colour and text is set again on
			/// each call so a recycled row shows none of its previous listing's state.
			/// </summary>
			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				View view = convertView;
				if (view == null) {
					view = context.LayoutInflater.Inflate(Resource.Layout.ProductItem, null);
				}

				view.SetBackgroundColor (Norralor.Resources.ColorMenuBackground);

				view.FindViewById (Resource.Id.sectionHeader).Visibility = ViewStates.Gone;
				view.FindViewById (Resource.Id.sectionDescription).Visibility = ViewStates.Gone;

				view.FindViewById(Resource.Id.menu_content).Visibility = ViewStates.Visible;
				view.FindViewById(Resource.Id.frameLayout1).Visibility = ViewStates.Visible;

				view.FindViewById<TextView> (Resource.Id.txtMenuCaption).SetTextColor (Norralor.Resources.ColorMenuTitle);
				view.FindViewById<TextView> (Resource.Id.txtMenuCaption).Selected = true;
				view.FindViewById<TextView> (Resource.Id.txtMenuDescription).SetTextColor (Norralor.Resources.ColorMenuDescription);
				view.FindViewById<TextView> (Resource.Id.txtMenuDescription).SetBackgroundColor (Color.Transparent);
				view.FindViewById<TextView> (Resource.Id.txtMenuPrice).SetTextColor (Norralor.Resources.ColorMenuPrice);

				view.FindViewById<TextView>(Resource.Id.txtMenuCaption).Text = items[position].menuItem.Name;
				view.FindViewById<TextView>(Resource.Id.txtMenuDescription).Text = items[position].sStrippedMenuText;
				view.FindViewById<TextView> (Resource.Id.txtMenuDescription).Visibility = ViewStates.Visible;

				// Whether the price shows depends on Price, but the text shown is PriceForDisplay.
				if (string.IsNullOrEmpty(items[position].menuItem.Price)) {
					view.FindViewById(Resource.Id.txtMenuPrice).Visibility = ViewStates.Gone;
				} else {
					view.FindViewById<TextView>(Resource.Id.txtMenuPrice).SetTextColor (Norralor.Resources.ColorMenuPrice);
					view.FindViewById<TextView>(Resource.Id.txtMenuPrice).Text = items[position].menuItem.PriceForDisplay;
					view.FindViewById(Resource.Id.txtMenuPrice).Visibility = ViewStates.Visible;
				}

				// Uid.
				string sThisTag = items [position].menuItem.Uid;
				// Checked listings show the highlighted checker icon and tag it with the Uid plus
				// ";1"; unchecked ones use the plain icon and the bare Uid.
				if (!string.IsNullOrEmpty(UIds.Where(p=> p == sThisTag).FirstOrDefault())) {
					view.FindViewById<ImageView> (Resource.Id.imgChecker).SetImageResource (Resource.Drawable.cat_caratella_over);
					view.FindViewById<ImageView> (Resource.Id.imgChecker).Tag = sThisTag + ";1";
				} else {
					view.FindViewById<ImageView> (Resource.Id.imgChecker).SetImageResource (Resource.Drawable.cat_caratella);
					view.FindViewById<ImageView> (Resource.Id.imgChecker).Tag = sThisTag;
				}

				// Image Thumbnail.
				var imageUrl = items[position].menuItem.FindImage(ImageUrlType.Thumbnail);
				if (imageUrl != null) {
					// Only non-http thumbnails are loaded, through WebImage at 120x120. Here the
					// test ignores case.
					if (!imageUrl.Url.ToLower().StartsWith ("http://")) {
						view.FindViewById (Resource.Id.Thumbnail).Visibility = ViewStates.Visible;
						view.FindViewById<Controls.WebImage>(Resource.Id.Thumbnail).SetImage (imageUrl.Url, 120, 120);
					} else {
						view.FindViewById (Resource.Id.Thumbnail).Visibility = ViewStates.Gone;
					}
				} else {
					view.FindViewById (Resource.Id.Thumbnail).Visibility = ViewStates.Gone;
				}

				return view;
			}

			/// <summary>
			/// Rows with equal section numbers share one header, so the section index serves as the
			/// header id.
			/// </summary>
			public long GetHeaderId (int position)
			{
				return items[position].iSection;
			}

			/// <summary>
			/// The row position is converted to its section index before headers is read. A header
			/// description is shown both in sectionDescription and, on grey, in txtMenuDescription,
			/// and the listing parts of the layout are hidden.
			/// </summary>
			public View GetHeaderView (int position, View convertView, ViewGroup parent)
			{
				View view = convertView;
				if (view == null) {
					view = context.LayoutInflater.Inflate (Resource.Layout.ProductHeaderItem, null);
				}

				if (this.headers != null) {

					view.FindViewById (Resource.Id.sectionHeader).Visibility = ViewStates.Visible;

					position = items[position].iSection;

					if (!string.IsNullOrEmpty(this.headers[position].sHeaderDescription)) {
						view.FindViewById<TextView> (Resource.Id.sectionDescription).Text = this.headers[position].sHeaderDescription;
						view.FindViewById (Resource.Id.sectionDescription).Visibility = ViewStates.Visible;
					} else {
						view.FindViewById (Resource.Id.sectionDescription).Visibility = ViewStates.Gone;
					}
					view.FindViewById (Resource.Id.frameLayout1).Visibility = ViewStates.Gone;


					view.FindViewById<TextView>(Resource.Id.sectionHeader).Text = this.headers[position].sHeaderText;

					if (!string.IsNullOrEmpty(this.headers[position].sHeaderDescription)) {
						view.FindViewById<TextView>(Resource.Id.txtMenuDescription).Text = this.headers[position].sHeaderDescription;
						view.FindViewById<TextView>(Resource.Id.txtMenuDescription).SetTextColor (Color.White);
						view.FindViewById<TextView> (Resource.Id.txtMenuDescription).SetBackgroundColor (Color.Rgb(192, 192, 192));
					}

					view.FindViewById<TextView>(Resource.Id.sectionHeader).SetTextColor (Color.Black);
					view.FindViewById<TextView> (Resource.Id.sectionHeader).SetBackgroundColor (Color.Rgb(192, 192, 192));


					view.FindViewById(Resource.Id.menu_content).Visibility = ViewStates.Gone;
					view.FindViewById (Resource.Id.frameLayout1).Visibility = ViewStates.Gone;
				}
				return view;
			}
		}
	}
}
