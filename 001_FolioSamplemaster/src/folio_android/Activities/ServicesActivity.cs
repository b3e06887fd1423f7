/*
 * Shows a module's services as a two-level menu: a category list (lv_menu) picks a Service, a
 * group list (lv_submenu) picks one of its groups or "All", and a sticky-header list shows the
 * listings of the chosen groups. The current choices are stored as "Name~Uid" strings in the two
 * list views' Tag properties. AddMenuItemsToListView reads those tags and rebuilds a
 * ServicesAdapter over MyServiceItem rows. Tapping a listing fills a detail panel with a scaled
 * image, title, price and HTML description, and hides the list. Data reloads on resume, or at once
 * when package updates arrive while the activity is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.Runtime;
using Android.Webkit;
using Android.Widget;
using Android.OS;
using System.Text.RegularExpressions;
using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using Android.Support.V4.Widget;
using Cyvetix.And;
using Norralor;
using Norralor.Models;
using com.refractored.components.stickylistheaders;
using Java.IO;
using Android.Views;
using folio_android.Controls;
using folio_android.Utility;
using Service = Norralor.Models.Service;

namespace folio_android.Activities
{
	/// <summary>
	/// Implements IOnItemClickListener so taps on the sticky list arrive in OnItemClick; the
	/// category and group lists use ItemClick events instead.
	/// </summary>
	[Activity( Label = "Services", Theme = "@style/Theme.Splash", ScreenOrientation = ScreenOrientation.Portrait )]
	public class ServicesActivity : BaseModuleViewController, AdapterView.IOnItemClickListener
	{
		/// <summary>
		/// One row of the flat list handed to ServicesAdapter: either a section header with name
		/// and description, or a listing whose HTML description has been reduced to plain text.
		/// </summary>
		class MyServiceItem
		{
			public bool IsHeader;
			/// <summary>
			/// Section index, -1 until assigned; the ServicesAdapter constructor overwrites it for
			/// listings with its own count of headers seen so far.
			/// </summary>
			public int iSection = -1;

			public string sHeaderText;
			public string sHeaderDescription;

			public string sStrippedMenuText;
			public ServiceListing menuItem;

			/// <summary>
			/// Header row; menuItem stays null, so only the header fields are read.
			/// </summary>
			public MyServiceItem ( string sHeader, string sDescription )
			{
				IsHeader = true;
				sHeaderText = sHeader;
				sHeaderDescription = sDescription;
			}

			/// <summary>
			/// Converts &lt;br&gt; and &lt;br /&gt; to CRLF, then drops every remaining tag with a
			/// lazy match, e.g. "Hot&lt;br&gt;Cold &lt;b&gt;tea&lt;/b&gt;" becomes "Hot\r\nCold
			/// tea". The first two patterns are case-sensitive, so "&lt;BR&gt;" is removed by the
			/// third pattern without a line break. listing.Description must not be null, because
			/// Regex.Replace throws on null input.
			/// </summary>
			public MyServiceItem ( ServiceListing listing )
			{
				IsHeader = false;
				menuItem = listing;
				sStrippedMenuText = Regex.Replace ( listing.Description, "<br>", "\r\n" );
				sStrippedMenuText = Regex.Replace(sStrippedMenuText, "<br />", "\r\n") ;
				sStrippedMenuText = Regex.Replace(sStrippedMenuText, "<.*?>", String.Empty);
			}

			/// <summary>
			/// Same text stripping as the one-argument constructor, plus a section number that the
			/// adapter later replaces.
			/// </summary>
			public MyServiceItem ( ServiceListing listing, int section )
			{
				IsHeader = false;
				menuItem = listing;
				iSection = section;
				sStrippedMenuText = Regex.Replace ( listing.Description, "<br>", "\r\n" );
				sStrippedMenuText = Regex.Replace(sStrippedMenuText, "<br />", "\r\n") ;
				sStrippedMenuText = Regex.Replace(sStrippedMenuText, "<.*?>", String.Empty);
			}
		}

		public class MenuWebViewClient : WebViewClient
		{
			Activity m_vParent;
			WebView _webView = null;

			public MenuWebViewClient ( Activity vParent, View webView )
			{
				m_vParent = vParent;
				_webView = (WebView)webView;
			}

			/// <summary>
			/// Returns true on every branch, which tells the WebView that the load has been handled
			/// here.
			/// </summary>
			public override bool ShouldOverrideUrlLoading ( WebView view, string url ) 
			{
				if ( url.Contains ( "folio://" ) )
				{
					string strURL = url;
					// Strips the seven-character "newtab:" prefix that OnPageFinished's script
					// adds to target=_blank links.
					if ( strURL.StartsWith ( "newtab:" ) )
						strURL = strURL.Substring ( 7 );

					var strEnd = strURL.Substring(8);
					string[] components = strEnd.Split ( '/' );
					if ( components.Length > 1 && components[0].Equals ( "modules" ) )
					{
						string sModuleId = components[1];
						// Any id beginning with "location" is mapped to the fixed id
						// "va-locations1".
						if ( sModuleId.StartsWith ( "location" ))
							sModuleId = "va-locations1";

						// Looks up the module by Id first and by Type as a fallback; if neither
						// matches, the tap is consumed without any action.
						Module vModule = AppManager.Content.Shell.Modules.FirstOrDefault(p => p.Id.Equals(sModuleId));
						if ( vModule == null )
							vModule = AppManager.Content.Shell.Modules.FirstOrDefault(p => p.Type.Equals(sModuleId));
						if (vModule != null)
							WidgetAndMenuCreator.StartModule (m_vParent, vModule);
					}

					return true;
				}
				// Intercept if lanched by our JS
				else if ( url.StartsWith ( "newtab:" ) )
				{
					// Removes "newtab:" and hands the remaining URL to whatever app handles
					// ACTION_VIEW for it.
					string sURL = url.Substring( 7 );
					var uri = Android.Net.Uri.Parse(sURL);
					var intent = new Intent(Intent.ActionView, uri);

					m_vParent.StartActivity(intent);
					return true;
				}
				else
				{
					IntBrowser.CreateInternalBrowser(m_vParent, url);
					return true;
				}		
			}

			/// <summary>
			/// The script rewrites every anchor with target="_blank" to target="_self" and prefixes
			/// its href with "newtab:". Such clicks then reach the newtab branch of
			/// ShouldOverrideUrlLoading.
			/// </summary>
			public override void OnPageFinished (WebView view, string url) 
			{
				string webkitJSfixParent = "javascript: " +
					"var allLinks = document.getElementsByTagName('a'); " +
					"if (allLinks) {var i;for (i=0; i<allLinks.length; i++) {var link = allLinks[i];" +
					"var target = link.getAttribute('target'); if (target && target == '_blank') {link.setAttribute('target','_self');link.href = 'newtab:'+link.href;}}}";

				// EvaluateJavascript exists only from KitKat (API 19); older versions run the
				// script by loading it as a javascript: URL.
				if ( Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat )
					_webView.EvaluateJavascript( webkitJSfixParent, null ) ;
				else
					_webView.LoadUrl( webkitJSfixParent );
			}
		}
			
		/// <summary>
		/// Splits the flat header/listing sequence into a listings array, which forms the rows, and
		/// a headers array. StickyListHeaders calls GetHeaderId for each row and draws one header
		/// per run of equal ids.
		/// </summary>
		class ServicesAdapter : BaseAdapter<MyServiceItem>, IStickyListHeadersAdapter
		{
			/// <summary>
			/// Listings only; row positions index this array, never the headers array.
			/// </summary>
			readonly MyServiceItem[] items;
			readonly MyServiceItem[] headers;
			readonly Activity context;
			private Display m_display;
			/// <summary>
			/// Set of listing Uids flipped by ToggleOrderListItem; IsOrderListItem reports
			/// membership by exact string match.
			/// </summary>
			private List<string> UIds = new List<string>();
			/// <summary>
			/// Header texts in section order; m_sections holds the same strings as Java objects.
			/// </summary>
			string[] m_headers;
			Java.Lang.Object[] m_sections;

			/// <summary>
			/// The section counter starts at -1 and rises at each header, so each listing gets the
			/// index of the nearest header above it. A listing before the first header keeps -1.
			/// Example: [A, a1, a2, C, c1] yields items [a1, a2, c1] with sections 0, 0, 1 and
			/// headers [A, C], whatever section numbers the caller passed.
			/// </summary>
			public ServicesAdapter(Activity context, List<MyServiceItem> items)
				: base()
			{
				this.context = context;
				var vDisplayService = context.GetSystemService(Context.WindowService);
				IWindowManager vWndManager = vDisplayService.JavaCast<IWindowManager>();
				m_display = vWndManager.DefaultDisplay;
				List<string> headers = new List<string> ();
				List<MyServiceItem> menuItems = new List<MyServiceItem> ();
				List<MyServiceItem> headerItems = new List<MyServiceItem> ();
				int iSection = -1;

				for (int i = 0; i < items.Count; ++i) {
					if (items [i].IsHeader) {
						++iSection;
						headers.Add (items [i].sHeaderText);
						headerItems.Add (items [i]);
					} else {
						items [i].iSection = iSection;
						menuItems.Add (items [i]);
					}
				}

				this.items = menuItems.ToArray ();
				this.headers = headerItems.ToArray();

				m_headers = headers.ToArray ();

				m_sections = new Java.Lang.Object[m_headers.Length];
				// Each C# string converts implicitly to a Java.Lang.Object here.
				for (int i = 0; i < m_headers.Length; ++i)
					m_sections [i] = m_headers [i];
			}

			/// <summary>
			/// The id is simply the position in the listings array, so ids change whenever the
			/// adapter is rebuilt.
			/// </summary>
			public override long GetItemId(int position) {
				return position;
			}

			public override MyServiceItem this[int position] {  
				get { return items[position]; }
			}

			public override int Count {
				get { return items.Length; }
			}

			public bool IsOrderListItem ( int position )
			{
				string sUId = items[position].menuItem.Uid;

				if ( UIds.IndexOf ( sUId ) == -1 )
					return false;
				else
					return true;
			}

			/// <summary>
			/// Adds the Uid if absent and removes it if present, so two calls restore the previous
			/// state.
			/// </summary>
			public void ToggleOrderListItem ( int position )
			{
				string sUId = items[position].menuItem.Uid;

				if ( UIds.IndexOf ( sUId ) == -1 )
					UIds.Add(sUId);
				else
					UIds.Remove (sUId);
			}

			/// <summary>
			/// Row views are recycled through convertView, so every visibility, colour and text is
			/// set on each call rather than only on inflation. Skipping a reset would carry state
			/// over from the row previously shown in that view.
			/// </summary>
			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				var view = convertView;

				if (view == null)
					view = context.LayoutInflater.Inflate(Resource.Layout.ServiceListItemView, null);

				view.SetBackgroundColor ( (Color) Norralor.Resources.ColorMenuBackground );
				view.FindViewById(Resource.Id.station_menu_header).Visibility = ViewStates.Gone;
				view.FindViewById(Resource.Id.station_menu_section_text).Visibility = ViewStates.Gone;
				view.FindViewById(Resource.Id.station_menu_item_description_layout).Visibility = ViewStates.Visible;
				view.FindViewById(Resource.Id.station_menu_item_header_image).Visibility = ViewStates.Visible;
				view.FindViewById<TextView> ( Resource.Id.station_menu_item_text ).SetTextColor( (Color) Norralor.Resources.ColorMenuTitle );
				view.FindViewById<TextView>(Resource.Id.station_menu_item_text).Selected = true;
				view.FindViewById<TextView> ( Resource.Id.station_menu_item_description ).SetTextColor( (Color) Norralor.Resources.ColorMenuDescription );
				view.FindViewById<TextView> ( Resource.Id.station_menu_item_description ).SetBackgroundColor ( Color.Transparent );
				view.FindViewById<TextView> ( Resource.Id.station_menu_item_price ).SetTextColor ( (Color) Norralor.Resources.ColorMenuPrice );
					
				view.FindViewById<TextView> ( Resource.Id.station_menu_item_text ).Text = items[position].menuItem.Name;
				view.FindViewById<TextView> ( Resource.Id.station_menu_item_description ).Text = items[position].sStrippedMenuText;
				view.FindViewById<TextView> ( Resource.Id.station_menu_item_description ).Visibility = ViewStates.Visible;

				// Price visibility keys on Price, but the text shown is PriceForDisplay.
				if ( String.IsNullOrEmpty ( items [position].menuItem.Price ) )
					view.FindViewById ( Resource.Id.station_menu_item_price ).Visibility = ViewStates.Gone;
				else
				{
					view.FindViewById<TextView>(Resource.Id.station_menu_item_price).SetTextColor((Color) Norralor.Resources.ColorMenuPrice);
					view.FindViewById<TextView> ( Resource.Id.station_menu_item_price ).Text = items[position].menuItem.PriceForDisplay;
					view.FindViewById ( Resource.Id.station_menu_item_price ).Visibility = ViewStates.Visible;
				}

				ImageUrl vOrderImage = items [position].menuItem.FindImage ( ImageUrlType.Thumbnail );
				if (vOrderImage != null)
				{
					if (!vOrderImage.Url.ToLower ().StartsWith ("http://")) {
						view.FindViewById (Resource.Id.station_menu_item_background_image).Visibility = ViewStates.Visible;
						view.FindViewById<WebImage> (Resource.Id.station_menu_item_background_image).SetImage (vOrderImage.Url, 120, 120);
					} else {
						view.FindViewById (Resource.Id.station_menu_item_background_image).Visibility = ViewStates.Gone;
					}
				}
				else
					view.FindViewById ( Resource.Id.station_menu_item_background_image).Visibility = ViewStates.Gone;


				return view;
			}

			#region Implementation of IStickyListHeadersAdapter

			/// <summary>
			/// Rows with the same section share one sticky header; rows before any header get -1.
			/// </summary>
			public long GetHeaderId(int position)
			{
				return items[position].iSection;
			}

			public View GetHeaderView(int position, View convertView, ViewGroup parent)
			{
				var view = convertView;
				if (view == null)
					view = context.LayoutInflater.Inflate(Resource.Layout.ServiceHeaderView, null);

				if ( headers != null )
				{
					view.FindViewById<TextView>(Resource.Id.station_menu_header).Visibility = ViewStates.Visible;
					// From here on, position means a section index into headers, not a row index.
					position = items[position].iSection;
					if (!String.IsNullOrEmpty (headers [position].sHeaderDescription)) {
						view.FindViewById<TextView> (Resource.Id.station_menu_section_text).Text = headers [position].sHeaderDescription;
						view.FindViewById (Resource.Id.station_menu_section_text).Visibility = ViewStates.Visible;
					} else {
						view.FindViewById (Resource.Id.station_menu_section_text).Visibility = ViewStates.Gone;
					}

					view.FindViewById ( Resource.Id.station_menu_item_header_image).Visibility = ViewStates.Gone;
					view.FindViewById<TextView>(Resource.Id.station_menu_header).Text = headers[position].sHeaderText;
					if (!String.IsNullOrEmpty (headers [position].sHeaderDescription)) {
						view.FindViewById<TextView> (Resource.Id.station_menu_item_description).Text = headers [position].sHeaderDescription;
						view.FindViewById<TextView> (Resource.Id.station_menu_item_description).SetTextColor ( Color.White );
						view.FindViewById<TextView> (Resource.Id.station_menu_item_description).SetBackgroundColor ( Color.Rgb(192, 192, 192) );
					}

					// Header styling is fixed here: black text on grey Rgb(192, 192, 192), with
					// the listing description layout hidden.
					view.FindViewById<TextView>(Resource.Id.station_menu_header).SetTextColor (Color.Black);
					view.FindViewById<TextView>(Resource.Id.station_menu_header).SetBackgroundColor (Color.Rgb (192, 192, 192));
					view.FindViewById(Resource.Id.station_menu_item_description_layout).Visibility = ViewStates.Gone;
					view.FindViewById(Resource.Id.station_menu_item_header_image).Visibility = ViewStates.Gone;
				}

				return view;
			}

			#endregion
		}
		/// <summary>
		/// The sticky listing list, created in code in OnCreate rather than inflated from the
		/// layout.
		/// </summary>
		StickyListHeadersListView m_lv;
		/// <summary>
		/// Rebuilt by AddMenuItemsToListView on every selection change; OnItemClick reads the
		/// tapped row from it.
		/// </summary>
		ServicesAdapter m_adapter;
		/// <summary>
		/// While true, both the back key and the back-to-category button do nothing.
		/// </summary>
		bool m_bIsLoading = false;
		/// <summary>
		/// Result returned by the activity started with request code 9999; only Ok is passed on
		/// when this activity finishes.
		/// </summary>
		Result? resultOverride = null;
		/// <summary>
		/// True between OnResume and OnPause; decides whether an update reloads at once or is
		/// deferred.
		/// </summary>
		bool m_bIsActive = false;
		/// <summary>
		/// Starts true so that the first OnResume loads the data.
		/// </summary>
		bool m_bDataIsDirty = true;

		public ServicesActivity() { }
		public ServicesActivity(Module module)
			: base(module) { }


		protected override void OnCreate(Bundle bundle)
		{
			// Base layout setup must run before the FindViewById calls below.
			base.OnCreate(bundle, Resource.Layout.Services, null, Resource.Drawable.ApplicationImage, false, false);
			// Three controls share each toggle handler, so the menus open from the top button, the
			// bottom button or the panel itself.
			FindViewById( Resource.Id.btnBottomMenuButton ).Click += btnBottomMenuButton_Click;
			FindViewById( Resource.Id.btnTopMenuButton ).Click += btnBottomMenuButton_Click;
			FindViewById( Resource.Id.llBottomLeftCategoryMenu ).Click += btnBottomMenuButton_Click;

			FindViewById( Resource.Id.btn_submenu_location ).Click += btnBottomSubMenuButton_Click;
			FindViewById( Resource.Id.btnBottomSubMenuButton ).Click += btnBottomSubMenuButton_Click;
			FindViewById( Resource.Id.llBottomSubCategoryMenu ).Click += btnBottomSubMenuButton_Click;

			FindViewById < ListView >( Resource.Id.lv_menu ).ItemClick += MenuList_ItemClick;
			FindViewById <ListView>( Resource.Id.lv_submenu ).ItemClick += SubMenuList_ItemClick;

			// Raises the two dropdown lists above their siblings in the main layout so that they
			// draw over the content.
			FindViewById<RelativeLayout>( Resource.Id.llStationsMainLayout ).BringChildToFront( FindViewById<ListView>( Resource.Id.lv_menu ) );
			FindViewById<RelativeLayout>( Resource.Id.llStationsMainLayout ).BringChildToFront( FindViewById<ListView>( Resource.Id.lv_submenu ) );
			// Mirrors the last two steps of OnBackPressed: closes the detail panel if it is open,
			// else finishes with the stored result.
			FindViewById(Resource.Id.btnBackToCategory).Click += (o, s) => {
				if (m_bIsLoading)
					return;
				if (FindViewById (Resource.Id.llStationsListing).Visibility == ViewStates.Visible) {
					m_lv.Visibility = ViewStates.Visible;
					FindViewById (Resource.Id.llStationsListing).Visibility = ViewStates.Gone;
				} else {
					SetFinishResult ();
					Finish ();
				}
			};

			// Initilaize the m_lv StickyListHeadersListView and add it to the layout.
			m_lv = new StickyListHeadersListView(this);

			// Places the list between the back button and the bottom category bar.
			RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
			layoutParams.AddRule(LayoutRules.Below, Resource.Id.btnBackToCategory);
			layoutParams.AddRule(LayoutRules.Above, Resource.Id.llBottomCategoryMenu) ;

			m_lv.LayoutParameters = layoutParams;
			m_lv.SetBackgroundColor ( Color.White );

			m_lv.CacheColorHint = Color.Transparent;
			m_lv.DividerHeight = 4;

			m_lv.VerticalScrollBarEnabled = false;

			FindViewById<RelativeLayout>(Resource.Id.llStationsMainLayout).AddView(m_lv);
			// Set the m_adapter for the m_lv
			m_lv.Adapter = m_adapter;

			// Row taps come back to OnItemClick. m_adapter may still be null at this point;
			// AddMenuItemsToListView replaces the adapter whenever it rebuilds rows.
			m_lv.OnItemClickListener = this;

			// The detail web view has DOM storage and JavaScript enabled, and its link taps go
			// through BrowserWebViewClient.
			FindViewById<WebView>(Resource.Id.wvStationMenuContent).Settings.DomStorageEnabled = true;
			FindViewById<WebView>(Resource.Id.wvStationMenuContent).Settings.JavaScriptEnabled = true;
			FindViewById<WebView>(Resource.Id.wvStationMenuContent).SetWebViewClient(new BrowserWebViewClient(this));

			ReflectionUtil.SetSoftwareLayer( FindViewById( Resource.Id.wvStationMenuContent ) );

			FindViewById<WebView>(Resource.Id.webViewMenuContent).SetWebViewClient(new WebViewClient());
			ReflectionUtil.SetSoftwareLayer( FindViewById( Resource.Id.webViewMenuContent ) );
			Norralor.Logging.LogAction(LoggingActionEnum.ServicesView, "");
		}

		/// <summary>
		/// Rebuilds at once if the activity is resumed; otherwise it sets the dirty flag so that
		/// OnResume rebuilds.
		/// </summary>
		public override void Packages_UpdatesChanged(object sender, System.EventArgs e)
		{
			if (m_bIsActive)
				OnLoadItems ();
			else
				m_bDataIsDirty = true;
		}

		/// <summary>
		/// Returns Canceled unless Ok came back from request 9999.
		/// </summary>
		public void SetFinishResult()
		{
			if ( resultOverride != null && resultOverride.Value == Result.Ok )
				SetResult(resultOverride.Value);
			else
				SetResult (Result.Canceled);
		}

		/// <summary>
		/// Unwinds one layer per press in a fixed order: web content, category panel, group panel,
		/// detail panel, then finish with the stored result.
		/// </summary>
		public override void OnBackPressed ()
		{
			if (m_bIsLoading) {
				return;
			}
			if ( FindViewById( Resource.Id.webViewMenuContent ).Visibility == ViewStates.Visible )
			{
				FindViewById ( Resource.Id.webViewMenuContent ).Visibility = ViewStates.Invisible ;
			}
			else if ( FindViewById ( Resource.Id.llBottomLeftCategoryMenu ).Visibility == ViewStates.Visible )
			{
				FindViewById ( Resource.Id.llBottomLeftCategoryMenu ).Visibility = ViewStates.Gone ;
				AdjustLeftMenu () ;
			}
			else if ( FindViewById ( Resource.Id.llBottomSubCategoryMenu ).Visibility == ViewStates.Visible )
			{
				FindViewById ( Resource.Id.llBottomSubCategoryMenu ).Visibility = ViewStates.Gone ;
			}
			else if ( FindViewById ( Resource.Id.llStationsListing ).Visibility == ViewStates.Visible )
			{				
				m_lv.Visibility = ViewStates.Visible;
				FindViewById ( Resource.Id.llStationsListing ).Visibility = ViewStates.Gone;
			}
			else
			{
				SetFinishResult ();
				base.OnBackPressed();
			}
		}

		/// <summary>
		/// Uses the menu key as a toggle for the category panel, closing the group panel first;
		/// returning false keeps Android from showing an options menu.
		/// </summary>
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			if ( FindViewById ( Resource.Id.llBottomSubCategoryMenu ).Visibility == ViewStates.Visible )
				FindViewById ( Resource.Id.llBottomSubCategoryMenu ).Visibility = ViewStates.Gone ;
			
			if ( FindViewById ( Resource.Id.llBottomLeftCategoryMenu ).Visibility == ViewStates.Gone )
			{
				FindViewById ( Resource.Id.llBottomLeftCategoryMenu ).Visibility = ViewStates.Visible ;
				FindViewById ( Resource.Id.llBottomLeftCategoryMenu ).BringToFront () ;
			}
			else
				FindViewById ( Resource.Id.llBottomLeftCategoryMenu ).Visibility = ViewStates.Gone ;
			
			AdjustLeftMenu () ;
			
			return false ;
		}

		/// <summary>
		/// With the detail panel hidden, the category panel stops above the bottom bar; with it
		/// visible, the panel stretches to the bottom of the parent.
		/// </summary>
		public void AdjustLeftMenu ()
		{
			if ( FindViewById ( Resource.Id.llStationsListing).Visibility == ViewStates.Gone)
			{
				RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
				layoutParams.AddRule(LayoutRules.Below, Resource.Id.btnBackToCategory);
				layoutParams.AddRule(LayoutRules.Above, Resource.Id.llBottomCategoryMenu) ;
				FindViewById ( Resource.Id.llBottomLeftCategoryMenu).LayoutParameters = layoutParams ;
			}
			else
			{
				RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent );
				layoutParams.AddRule(LayoutRules.Below, Resource.Id.btnBackToCategory);
				layoutParams.AddRule(LayoutRules.AlignParentBottom);
				FindViewById ( Resource.Id.llBottomLeftCategoryMenu).LayoutParameters = layoutParams ;
			}
		}

		/// <summary>
		/// Null or empty data hides both service groups and shows the empty view. Otherwise it
		/// selects the first Service by writing its "Name~Uid" into lv_menu's Tag and "All" into
		/// lv_submenu's Tag. This must happen before AddMenuItemsToListView, which reads those
		/// tags.
		/// </summary>
		public override void OnLoadItems ()
		{
			var orders = GetModuleData<Service> ();
			if (orders == null || orders.Count == 0)
			{
				FindViewById(Resource.Id.grpServices).Visibility = ViewStates.Gone;
				FindViewById(Resource.Id.grpServiceDetail).Visibility = ViewStates.Gone;
				FindViewById(Resource.Id.EmptyContent).Visibility = ViewStates.Visible;
			}
			else
			{
				FindViewById(Resource.Id.grpServices).Visibility = ViewStates.Visible;
				FindViewById(Resource.Id.grpServiceDetail).Visibility = ViewStates.Visible;
				FindViewById(Resource.Id.EmptyContent).Visibility = ViewStates.Gone;
				FindViewById<ListView> ( Resource.Id.lv_menu ).Adapter = new ServiceListAdapter ( this, orders );
				Service vFirstOrder = orders.FirstOrDefault ();
				if ( vFirstOrder != null )
				{
					// The key must be built exactly like the m.Name + "~" + m.Uid match in
					// AddMenuItemsToListView, or no category is found.
					FindViewById ( Resource.Id.lv_menu ).Tag = vFirstOrder.Name + "~" + vFirstOrder.Uid;
					FindViewById ( Resource.Id.lv_submenu ).Tag = "All";
					AddMenuItemsToListView () ;
					FindViewById<TextView> ( Resource.Id.btnBottomMenuButton ).Text = vFirstOrder.Name ;
					FindViewById<ListView>( Resource.Id.lv_submenu).Adapter = new SubServiceListAdapter(this, vFirstOrder) ;
				}
			}
		}

		/// <summary>
		/// Loads only when the data is marked dirty, then clears the flag.
		/// </summary>
		protected override void OnResume ()
		{
			base.OnResume ();
			m_bIsActive = true;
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
		/// Closes the category panel, checks the tapped row, resets the group filter to "All" and
		/// rebuilds the rows. The position indexes Module.GetTypedItems2&lt;Service&gt;(), so that
		/// list and the category adapter must share the same order.
		/// </summary>
		void MenuList_ItemClick ( object sender, AdapterView.ItemClickEventArgs e )
		{
			FindViewById ( Resource.Id.llBottomLeftCategoryMenu ).Visibility = ViewStates.Gone ;
			AdjustLeftMenu () ;
			Service vListing = this.Module.GetTypedItems2<Service>()[e.Position] ;
			( ( ServiceListAdapter ) FindViewById<ListView>( Resource.Id.lv_menu ).Adapter ).Checkmark = e.Position ;
			FindViewById ( Resource.Id.lv_menu ).Tag = vListing.Name + "~" + vListing.Uid;
			FindViewById ( Resource.Id.lv_submenu ).Tag = "All";
			FindViewById<Button> ( Resource.Id.btn_submenu_location ).Text = "All";
			AddMenuItemsToListView () ;
			FindViewById<ListView> ( Resource.Id.lv_submenu).Adapter = new SubServiceListAdapter(this, vListing) ;
			FindViewById<Button> ( Resource.Id.btnBottomMenuButton ).Text = vListing.Name ;
		}

		protected override void OnActivityResult ( int requestCode, Result resultCode, Intent data )
		{
			base.OnActivityResult ( requestCode, resultCode, data );

			// Only request code 9999 is handled; its result is kept for SetFinishResult and the
			// rows are rebuilt.
			if (requestCode == 9999) {
				resultOverride = resultCode;
				AddMenuItemsToListView();
			}
		}

		/// <summary>
		/// Row 0 of the group list is "All", so row n maps to adapter entry n-1. The button shows
		/// the part before "~", e.g. "Spa~42" shows "Spa".
		/// </summary>
		void SubMenuList_ItemClick ( object sender, AdapterView.ItemClickEventArgs e )
		{
			FindViewById ( Resource.Id.llBottomSubCategoryMenu ).Visibility = ViewStates.Gone ;
			string sMenuName = "All" ;
			if ( e.Position > 0 )
				sMenuName = ( ( SubServiceListAdapter ) FindViewById<ListView> ( Resource.Id.lv_submenu ).Adapter ) [ e.Position - 1 ].Name + "~" + ( ( SubServiceListAdapter ) FindViewById<ListView> ( Resource.Id.lv_submenu ).Adapter ) [ e.Position - 1 ].Uid ;
			( ( SubServiceListAdapter ) FindViewById<ListView>( Resource.Id.lv_submenu ).Adapter ).Checkmark = e.Position ;
			FindViewById<Button> ( Resource.Id.btn_submenu_location).Text = sMenuName.Split ( '~' )[ 0 ] ;
			FindViewById ( Resource.Id.lv_submenu ).Tag = sMenuName ;
			AddMenuItemsToListView () ;
		}

		/// <summary>
		/// Finds the Service whose "Name~Uid" equals lv_menu's Tag and takes the first match. For
		/// each group passing the filter (every group when the group Tag is "All"), it emits a
		/// header row followed by that group's listings. Empty groups add nothing. When no rows
		/// result, the current adapter stays in place.
		/// </summary>
		public void AddMenuItemsToListView ()
		{
			string sMenuName = (string)FindViewById(Resource.Id.lv_menu).Tag;
			string sSubMenuName = (string)FindViewById(Resource.Id.lv_submenu).Tag;
			Service[] vMenuItems = Module.GetTypedItems2<Service>().Where<Service> ( m => m.Name + "~" + m.Uid == sMenuName ).ToArray();
			if (vMenuItems.Length == 0)
				return;

			Service vCategory = vMenuItems.FirstOrDefault();
			if ( vCategory != null )
			{
				FindViewById ( Resource.Id.btnBottomMenuButton ).Tag = vCategory.Name ;
				List<MyServiceItem> mlLmyList = new List<MyServiceItem> () ;
				// Loop through all submenus
				int iSection = 0;
				if ( vCategory.Groups != null) {
					foreach ( ServiceGroup vSubMenu in vCategory.Groups ) {
						if ( sSubMenuName.Equals ( "All" ) || ( vSubMenu.Name + "~" + vSubMenu.Uid ).Equals ( sSubMenuName ) ) {
							if ( vSubMenu.Items.Count > 0 ) {
								mlLmyList.Add ( new MyServiceItem ( vSubMenu.Name, vSubMenu.Description ) );
								//Loop through all of the current items
								int miMax = vSubMenu.Items.Count;
								for ( int i = 0; i < miMax; i++ )
									mlLmyList.Add ( new MyServiceItem ( vSubMenu.Items [ i ], iSection ) );
							}
						}
						// Counts every group, including filtered ones, but ServicesAdapter
						// reassigns sections from the headers it actually receives.
						++iSection;
					}
				}
				if ( mlLmyList.Count > 0 )
				{
					m_adapter = new ServicesAdapter ( this, mlLmyList );
					if ( m_lv != null )
						m_lv.Adapter = m_adapter;
				}
			}
		}

		/// <summary>
		/// Closes the group panel, then toggles the category panel and refits its layout.
		/// </summary>
		void btnBottomMenuButton_Click(object sender, System.EventArgs e)
		{
			if ( FindViewById ( Resource.Id.llBottomSubCategoryMenu ).Visibility == ViewStates.Visible )
				FindViewById ( Resource.Id.llBottomSubCategoryMenu ).Visibility = ViewStates.Gone ;
			
			if ( FindViewById ( Resource.Id.llBottomLeftCategoryMenu ).Visibility == ViewStates.Gone )
			{
				FindViewById ( Resource.Id.llBottomLeftCategoryMenu ).Visibility = ViewStates.Visible ;
				FindViewById ( Resource.Id.llBottomLeftCategoryMenu ).BringToFront () ;
			}
			else
			{
				FindViewById ( Resource.Id.llBottomLeftCategoryMenu ).Visibility = ViewStates.Gone ;
			}
			
			AdjustLeftMenu () ;
		}

		/// <summary>
		/// Mirror of the category toggle: closes and refits the category panel, then toggles the
		/// group panel.
		/// </summary>
		void btnBottomSubMenuButton_Click(object sender, System.EventArgs e)
		{
			if ( FindViewById ( Resource.Id.llBottomLeftCategoryMenu ).Visibility == ViewStates.Visible )
			{
				FindViewById ( Resource.Id.llBottomLeftCategoryMenu ).Visibility = ViewStates.Gone ;	
				AdjustLeftMenu () ;
			}
			
			if ( FindViewById ( Resource.Id.llBottomSubCategoryMenu ).Visibility == ViewStates.Gone )
			{
				FindViewById ( Resource.Id.llBottomSubCategoryMenu ).Visibility = ViewStates.Visible ;
				FindViewById ( Resource.Id.llBottomSubCategoryMenu ).BringToFront () ;
			}
			else
				FindViewById ( Resource.Id.llBottomSubCategoryMenu ).Visibility = ViewStates.Gone ;
		}

		/// <summary>
		/// Fills the detail panel for the tapped listing and swaps it in place of the list.
		/// </summary>
		public void OnItemClick (AdapterView parent, View view, int position, long id)
		{
			MyServiceItem vMyItem = m_adapter [ position ] ;
			if ( vMyItem.IsHeader )
				return;

			ServiceListing vListing = vMyItem.menuItem ;
			ImageUrl vOrderImage = vListing.FindImage ( ImageUrlType.Full );
			if (vOrderImage != null)
			{
				if ( !vOrderImage.Url.StartsWith ( "http://" ) )
				{
					string imageFile = new Java.IO.File( Globals.ContentPath, vOrderImage.Url).AbsolutePath.Replace("\\", "/");

					// The first decode pass reads only the bounds, without allocating pixels.
					BitmapFactory.Options options = new BitmapFactory.Options();
					options.InJustDecodeBounds = true ;
					BitmapFactory.DecodeFile( imageFile, options);
					// Fits the image inside the screen width and two thirds of the screen height
					// while keeping its aspect ratio. Example: a 1080x1920 screen gives a box
					// height of 1280. A 2000x1000 image then has ratios 1.85 and 0.78, so fMax is
					// 1.85 and the target is about 1080x540.
					int iTotalHeight = ( int ) ( ( ( MyApp ) Application ).ScreenHeight * 0.667f );
					float widthRatio = ( float ) options.OutWidth / ( float ) ( ( MyApp ) Application ).ScreenWidth;
					float heightRatio = ( float ) options.OutHeight / ( float ) iTotalHeight;

					float fMax = Math.Max ( widthRatio, heightRatio ) ;
					int iWidth = ( int ) ( options.OutWidth / fMax ) ;
					int iHeight = ( int ) ( options.OutHeight / fMax ) ;

					// The sample size is the truncated shrink ratio plus one. In the example both
					// give 1+1=2, so the file decodes at about 1000x500 before the exact resize.
					// Images smaller than the box give ratios below 1 and sample size 1, and are
					// then scaled up.
					var heightSampleSize = ( int ) ( ( float ) options.OutHeight / ( float ) iHeight ) + 1 ;
					var widthSampleSize = ( int ) ( ( float ) options.OutWidth / ( float ) iWidth ) + 1 ;

					options = new BitmapFactory.Options();
					options.InSampleSize = Math.Max(heightSampleSize, widthSampleSize);

					var scaledBitmap = BitmapFactory.DecodeFile( imageFile, options);
					if ( scaledBitmap != null )
					{
						Bitmap vBitmap = Bitmap.CreateScaledBitmap(scaledBitmap, iWidth, iHeight, false);
						// The sampled bitmap is recycled once the scaled copy exists.
						scaledBitmap.Recycle();
						if (vBitmap != null ) {
							FindViewById<ImageView> ( Resource.Id.wvStationItemImage).SetImageBitmap(vBitmap);
							vBitmap.Dispose();
						}
					}
					FindViewById<ImageView> ( Resource.Id.wvStationItemImage).Visibility = ViewStates.Visible ;
				}
				else
					FindViewById<ImageView> ( Resource.Id.wvStationItemImage).Visibility = ViewStates.Gone ;
			}
			else
				FindViewById<ImageView> ( Resource.Id.wvStationItemImage).Visibility = ViewStates.Gone ;

			FindViewById <TextView>( Resource.Id.wvStationItemTitle ).Text = vListing.Name ;
			FindViewById<TextView>( Resource.Id.wvStationItemTitle ).Selected = true ;

			if ( !String.IsNullOrEmpty ( vListing.PriceForDisplay ) )
			{
				FindViewById<TextView> ( Resource.Id.wvStationItemPrice ).Text = vListing.PriceForDisplay;
				FindViewById<TextView> ( Resource.Id.wvStationItemPrice ).Visibility = ViewStates.Visible;
			}
			else
				FindViewById<TextView> ( Resource.Id.wvStationItemPrice ).Visibility = ViewStates.Gone;
			
			// The description loads as raw HTML, whereas the list rows show the tag-stripped text.
			FindViewById<WebView> ( Resource.Id.wvStationMenuContent ).LoadData ( vListing.Description, "text/html", "UTF-8" );

			// The detail panel and the list are mutually exclusive; the back key and the
			// back-to-category button reverse this swap.
			m_lv.Visibility = ViewStates.Gone;
			FindViewById ( Resource.Id.llStationsListing ).Visibility = ViewStates.Visible;
		}
	}
}
