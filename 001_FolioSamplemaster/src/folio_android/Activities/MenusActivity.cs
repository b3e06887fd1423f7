/*
 * Shows a module's menus as a list of items grouped under sticky section headers. It has a left
 * drawer for picking a menu, a second drawer for picking one of that menu's groups, and a detail
 * pane for a single item. OnLoadItems fills the menu drawer and stores the chosen menu and group
 * as "Name~Uid" strings in the Tag of the two drawer lists. AddMenuItemsToListView reads those
 * tags back, flattens the matching groups into header and item rows, and hands them to a new
 * MenusAdapter. Tapping an item fills the detail pane, and the back key or title panel closes open
 * panes one at a time before finishing. Package updates reload the data at once while the activity
 * is resumed, or mark it dirty for the next resume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Text.RegularExpressions;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Net;
using Android.Webkit;

using Norralor;
using Norralor.Models;

using Cyvetix.Folio.Api;

using com.refractored.components.stickylistheaders;

using folio_android.Adapters;
using folio_android.Controls;
using folio_android.Utility;

namespace folio_android.Activities
{
	[Activity(Label = "Menus", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/Theme.Splash")]
	public class MenusActivity : BaseModuleViewController, AdapterView.IOnItemClickListener
	{
		/// <summary>
		/// One row of the flattened list. It is either a header built from a group's name and
		/// description, or an item wrapping a MenuListing whose description is turned into plain
		/// text. iSection starts at -1 and is later set by MenusAdapter to the index of the header
		/// above the item.
		/// </summary>
		class MyMenuItem
		{
			public bool IsHeader = false;
			public string sHeaderText;
			public string sHeaderDescription;
			public string sStrippedMenuText;
			public MenuListing menuItem;
			public int iSection = -1;

			public MyMenuItem(string sHeader, string sDescription){
				this.IsHeader = true;
				this.sHeaderText = sHeader;
				this.sHeaderDescription = sDescription;
			}

			public MyMenuItem(MenuListing listing){
				this.IsHeader = false;
				this.menuItem = listing;
				// The description becomes plain text in three passes: both line-break tag
				// spellings become CRLF, then the lazy pattern removes every remaining tag. For
				// example "Soup<br>of the <b>day</b>" becomes "Soup", a line break, then "of the
				// day".
				this.sStrippedMenuText = Regex.Replace(listing.Description, "<br>", "\r\n");
				this.sStrippedMenuText = Regex.Replace(this.sStrippedMenuText, "<br />", "\r\n");
				this.sStrippedMenuText = Regex.Replace(this.sStrippedMenuText, "<.*?>", string.Empty);
			}

			public MyMenuItem(MenuListing listing, int section){
				this.IsHeader = false;
				this.menuItem = listing;
				// The section passed here does not last: MenusAdapter's constructor renumbers
				// every item by the headers that come before it.
				this.iSection = section;
				this.sStrippedMenuText = Regex.Replace(listing.Description, "<br>", "\r\n");
				this.sStrippedMenuText = Regex.Replace(this.sStrippedMenuText, "<br />", "\r\n");
				this.sStrippedMenuText = Regex.Replace(this.sStrippedMenuText, "<.*?>", string.Empty);
			}
		}

		public class MenuWebViewClient : WebViewClient
		{
			private Android.App.Activity m_vParent;
			private WebView _webView;

			public MenuWebViewClient (Android.App.Activity vParent, Android.Views.View webView)
			{
				m_vParent = vParent;
				_webView = (WebView)webView;
			}

			public override bool ShouldOverrideUrlLoading (WebView view, string url)
			{
				if (url.ToString ().Contains ("folio://")) {

					string linkToOpen = url;

					if (linkToOpen.StartsWith ("newtab:")) {
						linkToOpen = linkToOpen.Substring (7);
					}


					var parts = linkToOpen.Substring (8).Split ('/');

					var type = "";

					if (parts.Length > 1)
						type = parts [0];
					
					if (type.Equals ("modules")) {
						
						var sModuleId = parts [1];
						// Temp Hack to get past location module differences between some modules
						if (sModuleId.StartsWith ("location")) {
							sModuleId = "va-locations1";
						}

						// Looks the module up by Id first, then falls back to a match on Type. If
						// neither matches, the link is consumed without opening anything.
						var module = Cyvetix.Folio.AppManager.Content.Shell.Modules.FirstOrDefault (p => p.Id.Equals (sModuleId));

						if (module == null) {
							module = Cyvetix.Folio.AppManager.Content.Shell.Modules.FirstOrDefault (p => p.Type.Equals (sModuleId));
						}

						if (module != null) {
							WidgetAndMenuCreator.StartModule (m_vParent, module);
						}
					}

					// Every branch returns true, so the WebView never navigates to a clicked link
					// by itself.
					return true;
				} else if (url.StartsWith ("newtab:")) {
					var linkToOpen = url.Substring (7);
					var startbrowser = new Intent (Intent.ActionView, Android.Net.Uri.Parse (linkToOpen));
					m_vParent.StartActivity (startbrowser);
					return true;
				}

				IntBrowser.CreateInternalBrowser(m_vParent, url);
				return true;
			}

			public override void OnPageFinished(WebView view, string url)
			{
				// The script finds each link whose target is _blank, switches it to _self and
				// prefixes its href with "newtab:". The click then reaches
				// ShouldOverrideUrlLoading and is sent to an external viewer there.
				var js =
					"javascript: " +
					"var allLinks = document.getElementsByTagName('a'); if (allLinks) {" +
					"var i;" +
					"for (i=0; i<allLinks.length; i++) {" +
					"var link = allLinks[i];" +
					"var target = link.getAttribute('target'); if (target && target == '_blank') {" +
					"link.setAttribute('target','_self');" +
					"link.href = 'newtab:'+link.href;" +
					"}}}";

				// EvaluateJavascript exists from KitKat on. Older versions run the same script by
				// loading it as a javascript: URL.
				if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
				{
					_webView.EvaluateJavascript(js, null);
				}
				else
				{
					_webView.LoadUrl(js);
				}

			}
		}

		/// <summary>
		/// Feeds the sticky-header list. The constructor splits the flat row list into item rows,
		/// which are the only positions the list sees, and header rows, which are looked up by
		/// section index whenever the list draws a header.
		/// </summary>
		private class MenusAdapter : BaseAdapter<MyMenuItem>, IStickyListHeadersAdapter
		{ 
			private MyMenuItem[] items;
			private MyMenuItem[] headers;

			private Android.App.Activity context;
			private Display m_display;

			private string[] m_headers;
			private Java.Lang.Object[] m_sections;

			private List<string> UIds = new List<string>(); // LIST OF ORDER ITEMS FOR EACH MENU.

			public MenusAdapter(Android.App.Activity context, List<MyMenuItem> items) : base()
			{
				this.context = context;
				var windowManager = context.GetSystemService (global::Android.Content.Context.WindowService).JavaCast<IWindowManager> ();
				this.m_display = windowManager.DefaultDisplay;

				var tempHeaders = new List<string> ();
				var tempItems = new List<MyMenuItem> ();
				var tempHeader = new List<MyMenuItem> ();

				// Starts at -1 so the first header raises it to 0. Each item takes the index of
				// the last header before it, which is also that header's index in headers. For
				// rows [A, a1, a2, C, c1] the items get sections 0, 0 and 1, and headers is [A,
				// C].
				var section = -1;

				for (int i = 0; i < items.Count; i++) {

					if (items [i].IsHeader) {
						section++;
						tempHeaders.Add (items [i].sHeaderText);
						tempHeader.Add (items [i]);
					} else {
						items [i].iSection = section;
						tempItems.Add (items [i]);
					}
				}

				this.items = tempItems.ToArray ();
				this.headers = tempHeader.ToArray ();

				this.m_headers = tempHeaders.ToArray ();

				// The header texts are also kept as Java strings, one per header, in the same
				// order.
				this.m_sections = new Java.Lang.Object[m_headers.Length];
				for (int i = 0; i < m_headers.Length; i++) {
					this.m_sections [i] = new Java.Lang.String (m_headers[i]);
				}

			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override MyMenuItem this[int position] {  
				get { return items[position]; }
			}

			public override int Count {
				get { return items.Length; }
			}

			// GET THE UID FOR THE ITEM AND DETERMINE IF IT IS INSIDE THE UID LIST.

			public bool IsOrderListItem(int position)
			{
				// An item counts as on the order list when its Uid is in UIds. ToggleOrderListItem
				// adds a missing Uid and removes a present one, so two calls restore the earlier
				// state.
				string sThisUid = this.items [position].menuItem.Uid;

				if (this.UIds.IndexOf (sThisUid) == -1)
					return false;

				return true;
			}

			public void ToggleOrderListItem(int position)
			{
				string sThisUid = this.items[position].menuItem.Uid;

				if( this.UIds.IndexOf(sThisUid) == -1 )
					this.UIds.Add (sThisUid);
				else
					this.UIds.Remove (sThisUid);
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				// convertView may come from any earlier row. Every visibility, color and text is
				// therefore set on each call, so nothing from a previous row shows through.
				var view = convertView;

				if (view == null) {
					view = context.LayoutInflater.Inflate(Resource.Layout.menu_item, null);
				}

				view.SetBackgroundColor (Norralor.Resources.ColorMenuBackground); // For Refractored Library which doesn't support custom transparency.

				// The header parts of the shared menu_item layout are hidden for item rows;
				// GetHeaderView does the reverse.
				view.FindViewById (Resource.Id.txtHeader).Visibility = ViewStates.Gone;
				view.FindViewById (Resource.Id.txtSubHeader).Visibility = ViewStates.Gone;

				view.FindViewById (Resource.Id.menuItemContainer).Visibility = ViewStates.Visible;
				view.FindViewById (Resource.Id.thumbnailContainer).Visibility = ViewStates.Visible;

				view.FindViewById<TextView>(Resource.Id.txtTitle).SetTextColor(
					Norralor.Resources.ColorMenuTitle);

				view.FindViewById<TextView>(Resource.Id.txtTitle).Selected = true;
				view.FindViewById<TextView> (Resource.Id.txtDescription).SetTextColor (Norralor.Resources.ColorMenuDescription);
				view.FindViewById<TextView> (Resource.Id.txtDescription).SetBackgroundColor (Color.Transparent);
				
				view.FindViewById<TextView>(Resource.Id.txtPrice).SetTextColor(
					Norralor.Resources.ColorMenuPrice);

				view.FindViewById<TextView>(Resource.Id.txtTitle).Text = 
					items[position].menuItem.Name;

				view.FindViewById<TextView>(Resource.Id.txtDescription).Text =
					items[position].sStrippedMenuText;
				view.FindViewById<TextView>(Resource.Id.txtDescription).Visibility = ViewStates.Visible;

				// A null or empty price hides the price field instead of showing a blank one.
				if (string.IsNullOrEmpty (items [position].menuItem.Price)) {
					view.FindViewById (Resource.Id.txtPrice).Visibility = ViewStates.Gone;
				} else {

					view.FindViewById<TextView>(Resource.Id.txtPrice).SetTextColor(
						Norralor.Resources.ColorMenuPrice);

					view.FindViewById<TextView> (Resource.Id.txtPrice).Text = 
						items [position].menuItem.PriceForDisplay;
					view.FindViewById (Resource.Id.txtPrice).Visibility = ViewStates.Visible;
				}

				// Show Order Checkbox if applicable
				var sThisTag = items [position].menuItem.Uid;
				// Checked rows get the checked drawable and a tag of the Uid followed by ";1".
				// Unchecked rows carry the bare Uid, so the tag also records which state is drawn.
				var item = UIds.Where (p => p == sThisTag).FirstOrDefault ();

				if (!string.IsNullOrEmpty (item)) {
					view.FindViewById<ImageView> (Resource.Id.checkBox).SetImageResource (
						Resource.Drawable.checked_checkbox);
					view.FindViewById<ImageView> (Resource.Id.checkBox).Tag = sThisTag + ";1";
				} else {
					view.FindViewById<ImageView> (Resource.Id.checkBox).SetImageResource (
						Resource.Drawable.unchecked_checkbox);
					view.FindViewById<ImageView> (Resource.Id.checkBox).Tag = sThisTag;
				}

				var image = items [position].menuItem.FindImage (ImageUrlType.Thumbnail);

				if (image != null) {

					if (!image.Url.ToLower ().StartsWith ("http://")) {
						view.FindViewById (Resource.Id.imgThumbnail).Visibility = ViewStates.Visible;
						view.FindViewById<WebImage> (Resource.Id.imgThumbnail).SetImage (image.Url, 120, 120);
					} else {
						view.FindViewById (Resource.Id.imgThumbnail).Visibility = ViewStates.Gone;
					} 
				} else {
					view.FindViewById (Resource.Id.imgThumbnail).Visibility = ViewStates.Gone;
				}

				return view;
			}

			public long GetHeaderId (int position)
			{
				// Items with the same section number share one header, so the list draws a single
				// header above each run of that section.
				return items [position].iSection;
			}

			public View GetHeaderView (int position, View convertView, ViewGroup parent)
			{
				var view = convertView;
				if (view == null) {
					view = context.LayoutInflater.Inflate(Resource.Layout.menu_item, null);
				}

				if (this.headers != null) {

					view.FindViewById<TextView> (Resource.Id.txtHeader).Visibility = ViewStates.Visible;

					// The position received here is an item position. It is mapped to that item's
					// section to index the headers array.
					position = this.items [position].iSection;

					if (!String.IsNullOrEmpty (this.headers [position].sHeaderDescription)) {
						view.FindViewById<TextView> (Resource.Id.txtSubHeader).Text = this.headers [position].sHeaderDescription;
						view.FindViewById (Resource.Id.txtSubHeader).Visibility = ViewStates.Visible;
					} else {
						view.FindViewById (Resource.Id.txtSubHeader).Visibility = ViewStates.Gone;
					}

					view.FindViewById (Resource.Id.thumbnailContainer).Visibility = ViewStates.Gone;
					view.FindViewById<TextView> (Resource.Id.txtHeader).Text = this.headers [position].sHeaderText;

					// When a group description exists, it is also shown in the description field,
					// white on gray.
					if (!String.IsNullOrEmpty (this.headers [position].sHeaderDescription)) {
						view.FindViewById<TextView> (Resource.Id.txtDescription).Text = this.headers [position].sHeaderDescription;
						view.FindViewById<TextView> (Resource.Id.txtDescription).SetTextColor (Color.White);
						view.FindViewById<TextView> (Resource.Id.txtDescription).SetBackgroundColor(Color.Rgb(192,192,192));
					}
			
					view.FindViewById<TextView> (Resource.Id.txtHeader).SetTextColor (Color.Black);
					view.FindViewById<TextView> (Resource.Id.txtHeader).SetBackgroundColor(Color.Rgb(192,192,192));

					view.FindViewById (Resource.Id.menuItemContainer).Visibility = ViewStates.Gone;
					view.FindViewById (Resource.Id.thumbnailContainer).Visibility = ViewStates.Gone;
				}

				return view;
			}
		}

		// menus list
		private StickyListHeadersListView m_lv;
		/// <summary>
		/// Replaced on each AddMenuItemsToListView call that finds rows. OnItemClick reads rows
		/// from it by position.
		/// </summary>
		private MenusAdapter m_adapter;
		private bool m_bIsLoading = false;

		private Result resultOverride;

		// Ordering System						
		private string sOriginalOrderListItems = "";

		// Auto Refereshing
		private bool m_bIsActive = false;
		/// <summary>
		/// Starts true so the first OnResume loads the data.
		/// </summary>
		private bool m_bDataIsDirty = true;

		public MenusActivity() : base()
		{
		}

		public MenusActivity(Cyvetix.Folio.Api.Module module) : base(module)
		{
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate (bundle, Resource.Layout.menus, null, Resource.Drawable.menus, false, false);

			// Set our bottom menu buttons click listener
			this.FindViewById(Resource.Id.btnBottomMenu1).Click += this.btnBottomMenuButton_Click;
			this.FindViewById(Resource.Id.btnBottomMenu2).Click += this.btnBottomMenuButton_Click;
			this.FindViewById(Resource.Id.RelativeLayout01).Click += this.btnBottomMenuButton_Click;

			// Set our bottom sub Menu button click lisenter
			this.FindViewById(Resource.Id.btnBottomSubMenu1).Click += this.btnBottomSubMenuButton_Click;
			this.FindViewById(Resource.Id.btnBottomSubMenu2).Click += this.btnBottomSubMenuButton_Click;
			this.FindViewById(Resource.Id.menu2).Click += this.btnBottomSubMenuButton_Click;

			// hook into the menu list
			this.FindViewById<ListView>(Resource.Id.lstMenus).ItemClick += MenuList_ItemClick;

			// hook into the submenu list
			this.FindViewById<ListView>(Resource.Id.lstSubMenus).ItemClick += SubMenuList_ItemClick;

			// Bring to Front so that the submenu list is not hidden
			this.FindViewById<RelativeLayout>(Resource.Id.RootContainer).BringChildToFront (this.FindViewById<ListView> (Resource.Id.lstMenus));
			// The submenu list is brought forward after the menu list, so it ends up in front of
			// it.
			this.FindViewById<RelativeLayout>(Resource.Id.RootContainer).BringChildToFront (this.FindViewById<ListView> (Resource.Id.lstSubMenus));

			// Go back to root menu
			this.FindViewById(Resource.Id.txtTitlePanel).Click += (o,s) =>  {

				// The title panel does nothing while loading. Otherwise it closes the item detail
				// pane if that is open, and finishes the activity if not.
				if (m_bIsLoading == true)
					return;
				
				// If Proper menu is set then go back to it instead of exiting out of it
				if (this.FindViewById (Resource.Id.menu_item).Visibility == ViewStates.Visible) {
					this.m_lv.Visibility = ViewStates.Visible;
					this.FindViewById (Resource.Id.menu_item).Visibility = ViewStates.Gone;
				} else {
					SetFinishResult ();

					Finish ();
				}
			};

			// The sticky list is built in code and placed between the title panel and the bottom
			// bar. It gets its rows when AddMenuItemsToListView assigns a new adapter.
			m_lv = new StickyListHeadersListView (this);
			var layoutParams = new RelativeLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			layoutParams.AddRule (LayoutRules.Below, Resource.Id.txtTitlePanel);
			layoutParams.AddRule (LayoutRules.Above, Resource.Id.RootContainerBottom);

			m_lv.LayoutParameters = layoutParams;
			m_lv.SetBackgroundColor(Android.Graphics.Color.White);
			m_lv.CacheColorHint = Android.Graphics.Color.Transparent;
			m_lv.DividerHeight = 4;
			m_lv.VerticalScrollBarEnabled = false;

			this.FindViewById<RelativeLayout>(Resource.Id.RootContainer).AddView (m_lv);
			m_lv.Adapter = m_adapter;
			m_lv.OnItemClickListener = this;

			// Web Panel
			ReflectionUtil.SetSoftwareLayer (this.FindViewById (Resource.Id.webPanel));

			FindViewById<WebView> (Resource.Id.webPanel).Settings.DomStorageEnabled = true;
			FindViewById<WebView> (Resource.Id.webPanel).Settings.JavaScriptEnabled = true;
			// The detail web panel runs scripts and DOM storage, and BrowserWebViewClient handles
			// its links.
			FindViewById<WebView> (Resource.Id.webPanel).SetWebViewClient (new BrowserWebViewClient (this));

			FindViewById<WebView> (Resource.Id.webPanelAddItems).SetWebViewClient (new WebViewClient ());
			ReflectionUtil.SetSoftwareLayer (this.FindViewById (Resource.Id.webPanelAddItems));
			FindViewById<WebView> (Resource.Id.webPanelAddItems).SetWebChromeClient (new HtmlWebChromeClient (this));

			Logging.LogAction (LoggingActionEnum.MenuView, "");	
		}

		public override void Packages_UpdatesChanged (object sender, EventArgs e)
		{
			// While resumed, the list reloads at once. While paused, only the dirty flag is set;
			// OnResume then reloads and clears it.
			if (m_bIsActive) {
				OnLoadItems ();
			} else {
				m_bDataIsDirty = true;
			}
		}

		public void SetFinishResult()
		{
			// A Result.Ok recorded by OnActivityResult is passed on to the caller; any other
			// recorded code ends as Canceled.
			if (resultOverride == Result.Ok) {
				this.SetResult (resultOverride);
				return;
			}

			this.SetResult (Result.Canceled);
		}

		public override void OnBackPressed()
		{
			// Back does nothing while loading. Otherwise it closes the topmost open pane in this
			// order: add-items web panel, menu drawer, submenu drawer, item detail. Only when none
			// is open does it set the result and leave.
			if (m_bIsLoading == true)
				return;

			// if open web panel set to closed
			if (this.FindViewById(Resource.Id.webPanelAddItems).Visibility == ViewStates.Visible)
			{
				this.FindViewById(Resource.Id.webPanelAddItems).Visibility = ViewStates.Invisible;
			} 
			else if (this.FindViewById(Resource.Id.RelativeLayout01).Visibility == ViewStates.Visible)
			{
				this.FindViewById(Resource.Id.RelativeLayout01).Visibility = ViewStates.Gone;
				this.AdjustLeftMenu ();
			}
			else if (this.FindViewById(Resource.Id.menu2).Visibility == ViewStates.Visible)
			{
				this.FindViewById(Resource.Id.menu2).Visibility = ViewStates.Gone;
			}
			else if (this.FindViewById (Resource.Id.menu_item).Visibility == ViewStates.Visible)
			{
				this.m_lv.Visibility = ViewStates.Visible;
				this.FindViewById(Resource.Id.menu_item).Visibility = ViewStates.Gone;
			}
			else
			{
				SetFinishResult();

				base.OnBackPressed();
			}
		}

		public override bool OnCreateOptionsMenu (Android.Views.IMenu menu)
		{
			// Hide the main menu
			if (this.FindViewById(Resource.Id.menu2).Visibility == ViewStates.Visible)
			{
				this.FindViewById(Resource.Id.menu2).Visibility = ViewStates.Gone;
			}

			if (this.FindViewById(Resource.Id.RelativeLayout01).Visibility == ViewStates.Gone)
			{
				// Set to Visible and Bring it to the front and place it against the main menu
				this.FindViewById(Resource.Id.RelativeLayout01).Visibility = ViewStates.Visible;
				this.FindViewById(Resource.Id.RelativeLayout01).BringToFront();
			}
			else
			{
				this.FindViewById(Resource.Id.RelativeLayout01).Visibility = ViewStates.Gone;
			}
			this.AdjustLeftMenu ();

			// Returning false shows no options menu. The menu key only toggles the menu drawer,
			// closing the submenu drawer first.
			return false;
		}

		public void AdjustLeftMenu()
		{
			// With the detail pane closed, the drawer stops above the bottom bar. With it open,
			// the drawer stretches to the bottom of the screen.
			if (this.FindViewById (Resource.Id.menu_item).Visibility == ViewStates.Gone) {
				// display normally
				var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				layoutParams.AddRule(LayoutRules.Below, Resource.Id.txtTitlePanel);
				layoutParams.AddRule(LayoutRules.Above, Resource.Id.RootContainerBottom);
				this.FindViewById(Resource.Id.RelativeLayout01).LayoutParameters = layoutParams;
			} else {
				// align it to the bottom of the screen
				var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				layoutParams.AddRule(LayoutRules.Below, Resource.Id.txtTitlePanel);
				layoutParams.AddRule(LayoutRules.AlignParentBottom);
				this.FindViewById(Resource.Id.RelativeLayout01).LayoutParameters = layoutParams;
			}
		}

		// our first load of items from module
		public override void OnLoadItems()
		{
			var model = GetModuleData<Norralor.Models.Menu>();

			// With no menus, the title details, submenu and order areas are hidden and the item
			// list is left as it was.
			if (model == null || model.Count == 0)
			{
				// show no content!
				this.FindViewById(Resource.Id.txtTitlePanelDetailsArea).Visibility = ViewStates.Gone;
				this.FindViewById(Resource.Id.SubMenuContainer).Visibility = ViewStates.Gone;
				this.FindViewById(Resource.Id.CheckOrderContainer).Visibility = ViewStates.Gone;

				return;
			}
				
			// create a menu adapter and set it to our list view
			this.FindViewById<ListView>(Resource.Id.lstMenus).Adapter = new MenuListAdapter(this, model);

			// display the first menu category
			var m = model.FirstOrDefault ();

			// The tags must be set before AddMenuItemsToListView, which reads the chosen menu and
			// group from them. The group starts at "All".
			if (m != null)
			{
				// Set Tags to selected items
				(FindViewById (Resource.Id.lstMenus)).Tag = m.Name + "~" + m.Uid;
				(FindViewById (Resource.Id.lstSubMenus)).Tag = "All";

				// Populate stickylistview
				AddMenuItemsToListView ();

				// Set Menu titles
				this.FindViewById<Button> (Resource.Id.btnBottomMenu1).Text = m.Name;

				// add our sub menus
				this.FindViewById<ListView>(Resource.Id.lstSubMenus).Adapter = new SubMenuListAdapter(this, m);
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
			m_bIsActive = true;

			// Reloads once after any update that arrived while paused, and also on the first
			// resume.
			if (m_bDataIsDirty) {
				OnLoadItems ();
				m_bDataIsDirty = false;
			}
		}

		protected override void OnPause()
		{
			base.OnPause();
			m_bIsActive = false;
		}

		void MenuList_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			this.FindViewById (Resource.Id.RelativeLayout01).Visibility = ViewStates.Gone;
			AdjustLeftMenu ();

			// The click position indexes GetTypedItems2 directly, so that list must be in the same
			// order as the MenuListAdapter rows.
			var selectedItem = Module.GetTypedItems2<Norralor.Models.Menu>()[e.Position];

			(((MenuListAdapter)(this.FindViewById<ListView> (Resource.Id.lstMenus)).Adapter)).Checkmark = e.Position;

			// Set Tags to selected items
			(FindViewById (Resource.Id.lstMenus)).Tag = selectedItem.Name + "~" + selectedItem.Uid;
			(FindViewById (Resource.Id.lstSubMenus)).Tag = "All";

			// Handle Split Button 

			this.FindViewById<Button> (Resource.Id.btnBottomSubMenu1).Text = "All";

			// Populate StickyListView
			AddMenuItemsToListView ();

			// add our sub menus
			this.FindViewById<ListView> (Resource.Id.lstSubMenus).Adapter = new SubMenuListAdapter (this, selectedItem);

			// Set Menu title
			this.FindViewById<Button> (Resource.Id.btnBottomMenu1).Text = selectedItem.Name;
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);

			// A result for request code 9999 is kept for SetFinishResult, and the item list is
			// rebuilt.
			if (requestCode == 9999) {
				resultOverride = resultCode;
				AddMenuItemsToListView ();
			}
		}
		
		void SubMenuList_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			this.FindViewById (Resource.Id.menu2).Visibility = ViewStates.Gone;

			// Check for All
			var sTag = "All";

			// Row 0 of the submenu list is "All", so row n maps to adapter item n - 1. The tag
			// becomes that group's "Name~Uid", and the button shows the part before the first ~.
			if (e.Position > 0)
				sTag = ((SubMenuListAdapter)this.FindViewById<ListView>(Resource.Id.lstSubMenus).Adapter) [e.Position - 1].Name + "~" + ((SubMenuListAdapter)this.FindViewById<ListView>(Resource.Id.lstSubMenus).Adapter) [e.Position - 1].Uid;

			((SubMenuListAdapter)(this.FindViewById<ListView> (Resource.Id.lstSubMenus)).Adapter).Checkmark = e.Position;

			// Set Button Title
			this.FindViewById<Button> (Resource.Id.btnBottomSubMenu1).Text = sTag.Split (new Char[]{ '~' })[0];

			this.FindViewById (Resource.Id.lstSubMenus).Tag = sTag;
			AddMenuItemsToListView ();
		}

		public void AddMenuItemsToListView()
		{
			// ***********************************************
			// POPULATE SELECTED MENU

			var sMenuName = (string)this.FindViewById (Resource.Id.lstMenus).Tag;
			var sMenuGroup = (string)this.FindViewById (Resource.Id.lstSubMenus).Tag;

			// The menu is matched on the whole "Name~Uid" tag string. With no match the current
			// list stays unchanged.
			var selectedItem = Module.GetTypedItems2<Norralor.Models.Menu>().Where (m=>m.Name + "~" + m.Uid == sMenuName).ToArray();

			if (selectedItem.Length == 0) {
				return;
			}

			var menu = selectedItem.FirstOrDefault ();

			if (menu != null) {

				this.FindViewById (Resource.Id.btnBottomMenu1).Tag = menu.Name + "~" + menu.Uid;

				var itemList = new List<MyMenuItem>();

				var iSection = 0;

				if (menu.Groups != null) {

					foreach (var sections in menu.Groups) {

						// A group is included when "All" is selected or when its "Name~Uid" equals
						// the group tag. Groups with no items add no header.
						if (sMenuGroup.Equals ("All") || sections.Name + "~" + sections.Uid == sMenuGroup) {

							if (sections.Items.Count > 0) {
								itemList.Add (new MyMenuItem (sections.Name, sections.Description));

								var numItems = sections.Items.Count;

								for (var i = 0; i < numItems; i++) {
									itemList.Add (new MyMenuItem (sections.Items [i], iSection));
								}
							}
						}

						// iSection counts every group, skipped ones included; MenusAdapter
						// renumbers the items afterwards.
						iSection++;
					}
				} 

				// An empty result keeps the previous adapter on screen.
				if (itemList.Count > 0) {

					m_adapter = new MenusAdapter (this, itemList);

					if (this.m_lv != null) {
						this.m_lv.Adapter = m_adapter;
					}
				}
			}
		}

		/// <summary>
		/// Opens or closes the menu drawer, closing the submenu drawer first so only one drawer is
		/// open.
		/// </summary>
		private void btnBottomMenuButton_Click(object sender, EventArgs e)
		{
			if (this.FindViewById(Resource.Id.menu2).Visibility == ViewStates.Visible)
			{
				this.FindViewById(Resource.Id.menu2).Visibility = ViewStates.Gone;
			}

			if (this.FindViewById(Resource.Id.RelativeLayout01).Visibility == ViewStates.Gone)
			{
				// Set to Visible and Bring it to the front and place it against the main menu
				this.FindViewById(Resource.Id.RelativeLayout01).Visibility = ViewStates.Visible;
				this.FindViewById(Resource.Id.RelativeLayout01).BringToFront();
			}
			else
			{
				this.FindViewById(Resource.Id.RelativeLayout01).Visibility = ViewStates.Gone;
			}
			this.AdjustLeftMenu ();
		}

		/// <summary>
		/// Opens or closes the submenu drawer, closing the menu drawer first so only one drawer is
		/// open.
		/// </summary>
		private void btnBottomSubMenuButton_Click(object sender, EventArgs e)
		{
			if (this.FindViewById(Resource.Id.RelativeLayout01).Visibility == ViewStates.Visible)
			{
				this.FindViewById(Resource.Id.RelativeLayout01).Visibility = ViewStates.Gone;
				this.AdjustLeftMenu ();
			}

			if (this.FindViewById(Resource.Id.menu2).Visibility == ViewStates.Gone)
			{
				this.FindViewById(Resource.Id.menu2).Visibility = ViewStates.Visible;
				this.FindViewById(Resource.Id.menu2).BringToFront();
			}
			else
			{
				this.FindViewById(Resource.Id.menu2).Visibility = ViewStates.Gone;
			}
		}
	
		public void OnItemClick(AdapterView parent, View view, int position, long id)
		{
			var item = this.m_adapter[position];	

			// if section header return
			if (item.IsHeader) {
				return;
			}

			// get the item selected from our adapter
			var menu = item.menuItem;

			// if we have an image that isnt a webapi image then crop and fit it in place
			var img = menu.FindImage(ImageUrlType.Full);

			if (img != null)
			{
				if (!img.Url.StartsWith("http://"))
				{
					var sFilePathName = new Java.IO.File(Globals.ContentPath, img.Url).AbsolutePath.Replace("\\", "/");
					// The first decode reads only the image size, without loading pixels.
					var options = new BitmapFactory.Options { InJustDecodeBounds = true };
					BitmapFactory.DecodeFile(sFilePathName, options);

					var maxHeight = (int)(((MyApp)Application).ScreenHeight * 0.667f);
					var widthRatio = (float)options.OutWidth/((MyApp)Application).ScreenWidth;
					var heightRatio = (float)options.OutHeight/maxHeight;

					// The larger ratio makes the image fit both limits. For a 2000 by 1500 image
					// on a 1080 by 1920 screen, maxHeight is 1280 and the ratios are about 1.85
					// and 1.17. The target is then about 1080 by 810.
					var scaleRatio = Math.Max(widthRatio, heightRatio);

					var imageWidth = (int)(options.OutWidth / scaleRatio);
					var imageHeight = (int)(options.OutHeight / scaleRatio);

					// Each factor is the integer quotient plus one, and the larger becomes the
					// sample size. In the example both are 2, so the file is decoded at about 1000
					// by 750 and then scaled to the target size.
					var decodeHeightFactor = (int)((float) options.OutHeight / (float) imageHeight)+1;
					var decodeWidthFactor = (int)((float) options.OutWidth / (float) imageWidth)+1;

					var options2 = new BitmapFactory.Options ();
					options2.InSampleSize = (decodeWidthFactor>decodeHeightFactor?decodeWidthFactor:decodeHeightFactor);

					var bmp1 = BitmapFactory.DecodeFile (sFilePathName, options2);

					if (bmp1 != null) {
						var scaledBmp = Bitmap.CreateScaledBitmap (bmp1, imageWidth, imageHeight, false);
						// The decoded bitmap is recycled as soon as the scaled copy exists.
						bmp1.Recycle ();

						if (scaledBmp != null) {
							var imgPhoto = FindViewById<ImageView> (Resource.Id.img_photo);
							imgPhoto.SetImageBitmap (scaledBmp);
							scaledBmp.Dispose ();
						}
					}

					// The photo stays hidden when the file could not be decoded.
					this.FindViewById<ImageView>(Resource.Id.img_photo).Visibility = bmp1 != null ? ViewStates.Visible : ViewStates.Gone;
				} else {
					this.FindViewById<ImageView>(Resource.Id.img_photo).Visibility = ViewStates.Gone;
				}
			} else {
				this.FindViewById<ImageView>(Resource.Id.img_photo).Visibility = ViewStates.Gone;
			}

			FindViewById<TextView> (Resource.Id.txt_title).Text = menu.Name;
			FindViewById<TextView> (Resource.Id.txt_title).Selected = true;

			if (!string.IsNullOrEmpty (menu.PriceForDisplay)) {
				FindViewById<TextView> (Resource.Id.txt_price).Text = menu.PriceForDisplay;
				FindViewById<TextView> (Resource.Id.txt_price).Visibility = ViewStates.Visible;
			} else {
				FindViewById<TextView> (Resource.Id.txt_price).Visibility = ViewStates.Gone;
			}

			// The web panel shows the raw HTML description, not the stripped text used in the
			// list.
			FindViewById<WebView> (Resource.Id.webPanel).LoadDataWithBaseURL(null, menu.Description, "text/html", "UTF-8", null);

			// Display our menu item detail pane
			this.m_lv.Visibility  = ViewStates.Gone;
			this.FindViewById(Resource.Id.menu_item).Visibility = ViewStates.Visible;
		}
	}
}
