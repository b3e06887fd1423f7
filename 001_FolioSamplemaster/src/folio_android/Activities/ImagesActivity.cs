/*
 * Shows a module's images in a scrolling list, with an optional group filter and a YouTube play
 * button on each image. OnLoadItems fills the list through ImageAdapter. When the images span two
 * or more groups, it also fills the popup filter, whose selection Menu_ItemClick uses to rebuild
 * the adapter from the module's items. Package updates reload the list at once while the activity
 * is resumed. Otherwise they set a dirty flag that makes the next OnResume reload it. The adapter
 * calls back into PlayYoutubeVideo with the tapped row's video id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using folio_android.Controls;
using Cymetra;
using Norralor.Models;
using Cyvetix.Folio.Api;
using folio_android.Utility;
using System.Runtime;
using Android.Net;
using Android.Content.PM;
using Android.Views.Animations;
using Norralor;

namespace folio_android.Activities
{
	[Activity(Label = "Pictures", Theme = "@style/Theme.Splash", ScreenOrientation = ScreenOrientation.Portrait)]
	public class ImagesActivity : BaseModuleViewController
	{
		/// <summary>
		/// While true, the back button and the hardware back press are both ignored.
		/// </summary>
		bool m_bIsLoading = false;
		bool m_bIsActive = false;
		/// <summary>
		/// Starts true, so the first OnResume performs the initial load.
		/// </summary>
		bool m_bDataIsDirty = true;		//data is dirty, we need to reload
		

		public ImagesActivity () : base()
		{

		}

		public ImagesActivity (Module module) : base(module)
		{
			
		}

		protected override void OnCreate(Android.OS.Bundle bundle)
		{

			OnCreate(bundle, Resource.Layout.ImagesListing, null, Resource.Drawable.top_bg, false, false);

			FindViewById<Button>(Resource.Id.btnListingFilter).Click += MenuButton_Click; ;

			FindViewById<ImageView>(Resource.Id.btnFilters).Click += MenuButton_Click;

			// Closing is blocked while loading, the same rule OnBackPressed applies.
			FindViewById(Resource.Id.btnBack).Click +=  delegate(object o, EventArgs s) 
			{
				if (m_bIsLoading)
					return;

				Finish();
			};



			FindViewById<PopupMenuList> (Resource.Id.lstPopupFilter).ItemClick = Menu_ItemClick;


			FindViewById<ImageView>(Resource.Id.btnCloseYouTubePlayer).Click += btnCloseYouTubePlayer_Click;
			FindViewById<ImageView>(Resource.Id.btnRefreshYouTubePlayer).Click += btnRefreshYouTubePlayer_Click;

			var webSettings = FindViewById<WebView>(Resource.Id.youTubePlayer).Settings;

			webSettings.SetPluginState(WebSettings.PluginState.On);

			webSettings.PluginsEnabled = true;
			webSettings.JavaScriptEnabled = true;
			webSettings.JavaScriptCanOpenWindowsAutomatically = true;

			ReflectionUtil.SetSoftwareLayer(FindViewById(Resource.Id.youTubePlayer));

			FindViewById<WebView>(Resource.Id.youTubePlayer).SetWebChromeClient(new WebChromeClient());




			Logging.LogAction(Norralor.LoggingActionEnum.ImagesView, "");
		}


		public override void Packages_UpdatesChanged(object sender, EventArgs e)
		{
			// An update that arrives while paused is deferred rather than applied to a hidden
			// list.
			if (m_bIsActive)
			{
				// The inherited _itemsLoaded flag is cleared before each reload, the same way
				// OnResume does it.
				_itemsLoaded = false;
				OnLoadItems();
				var adapter = (ImageAdapter)FindViewById<ListView>(Resource.Id.lstImagesList).Adapter;
				adapter.NotifyDataSetChanged();
				FindViewById<ListView>(Resource.Id.lstImagesList).InvalidateViews();
				// The list is redrawn and nudged by a zero scroll after its adapter is replaced.
				FindViewById<ListView>(Resource.Id.lstImagesList).ScrollBy (0, 0);
			}
			else
				m_bDataIsDirty = true;
		}


		protected override void OnResume()
		{
			base.OnResume();

			m_bIsActive = true;

			if (m_bDataIsDirty)
			{
				_itemsLoaded = false;
				OnLoadItems();
				var adapter = (ImageAdapter)FindViewById<ListView>(Resource.Id.lstImagesList).Adapter;
				adapter.NotifyDataSetChanged();
				FindViewById<ListView>(Resource.Id.lstImagesList).InvalidateViews();
				FindViewById<ListView>(Resource.Id.lstImagesList).ScrollBy (0, 0);
				// The flag is cleared only after a successful reload, so a later update while
				// paused sets it again.
				m_bDataIsDirty = false;
			}

		}

		protected override void OnPause()
		{
			base.OnPause();

			m_bIsActive = false;
		}


		public override void OnLoadItems()
		{

			//load the images in the listview

			List<Image> items = GetModuleData<Image>();


			// With fewer than two distinct groups there is nothing to filter. This also covers an
			// empty list, which has zero groups.
			if (items.GroupBy(o => o.Group).Count() < 2)
			{
				//hide the filter button
				FindViewById(Resource.Id.llImagesListingBottomTab).Visibility = ViewStates.Gone;
				FindViewById<ListView>(Resource.Id.lstImagesList).Adapter = new ImageAdapter(this, items, PlayYoutubeVideo);
				return;
			}
			FindViewById(Resource.Id.llImagesListingBottomTab).Visibility = ViewStates.Visible;


			// Groups appear in the order each group is first met in the items. For example, images
			// in groups "A", "B" and "A" give the popup entries "All", "A", "B".
			var grouped = (from p in items
									 group p by p.Group).ToArray();

			List<string> groups = new List<string>();
			groups.Add("All");

			foreach (var group in grouped)
			{
				groups.Add(group.Key);
			}

			FindViewById<PopupMenuList>(Resource.Id.lstPopupFilter).Items = groups.ToArray();
			// The filter resets to "All" on every reload, so a previous group choice is not kept.
			FindViewById<PopupMenuList>(Resource.Id.lstPopupFilter).Checkmark = 0;
			FindViewById<Button>(Resource.Id.btnListingFilter).Text = groups[0];




			List<Image> newThings = new List<Image>();
			foreach (var thing in items)
			{
				newThings.Add(thing);
			}

			FindViewById<ListView>(Resource.Id.lstImagesList).Adapter = new ImageAdapter(this, newThings, PlayYoutubeVideo);





		}

		public override void OnBackPressed()
		{
			if (m_bIsLoading)
				return;

			base.OnBackPressed();
		}


		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			// This reads the module's items through GetTypedItems2 rather than GetModuleData, and
			// exits early when there is nothing to filter.
			var items = Module.GetTypedItems2<Image>().GroupBy(o => o.Group);
			if (items.Count() < 2)
				return false;

			if (FindViewById(Resource.Id.lstPopupFilter).Visibility == ViewStates.Gone)
				FindViewById(Resource.Id.lstPopupFilter).Visibility = ViewStates.Visible;
			else
				FindViewById(Resource.Id.lstPopupFilter).Visibility = ViewStates.Gone;

			// Returning false keeps Android from showing an options menu, so the menu key only
			// toggles the filter popup.
			return false;

		}

		void MenuButton_Click(object sender, EventArgs e)
		{
			if (FindViewById(Resource.Id.lstPopupFilter).Visibility == ViewStates.Gone)
				FindViewById(Resource.Id.lstPopupFilter).Visibility = ViewStates.Visible;
			else
				FindViewById(Resource.Id.lstPopupFilter).Visibility = ViewStates.Gone;
		}

		void Menu_ItemClick(int iPosition, string sItemText)
		{
			FindViewById<PopupMenuList>(Resource.Id.lstPopupFilter).Checkmark = iPosition;

			FindViewById(Resource.Id.lstPopupFilter).Visibility = ViewStates.Gone;
			FindViewById<Button>(Resource.Id.btnListingFilter).Text = sItemText;

			var allItems = Module.GetTypedItems2<Image>();
			List<Image> newImages = new List<Image>();

			foreach (var item in allItems)
			{
				// "All" matches every item; any other text must equal the item's Group exactly.
				if (sItemText.Equals("All") || item.Group.Equals(sItemText))
				{
					newImages.Add(item);
				}
			}

			FindViewById<ListView>(Resource.Id.lstImagesList).Adapter = new ImageAdapter(this, newImages, PlayYoutubeVideo);
			var adapter = (ImageAdapter)FindViewById<ListView>(Resource.Id.lstImagesList).Adapter;
			adapter.NotifyDataSetChanged();

		}


		public void PlayYoutubeVideo(string sID)
		{
			// The embed URL is handed to the system through a view intent, which picks the app
			// that opens it.
			Intent i = new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://www.youtube.com/embed/" + sID));
			StartActivity(i);
		}


		public void btnCloseYouTubePlayer_Click(object o, EventArgs e)
		{
			// Loading a blank page stops whatever the embedded player was showing.
			FindViewById<WebView>(Resource.Id.youTubePlayer).LoadUrl("about:blank");

			Animation slide_down = AnimationUtils.LoadAnimation(this, Resource.Animation.slide_top_to_bottom);
			slide_down.AnimationEnd += new EventHandler<Animation.AnimationEndEventArgs>((object o2, Animation.AnimationEndEventArgs s) =>
				{
					// The layer is hidden only when the slide-down ends, so it stays visible while
					// the animation runs.
					FindViewById(Resource.Id.youTubeLayer).Visibility = ViewStates.Gone;
				});
			FindViewById(Resource.Id.youTubeLayer).StartAnimation(slide_down);
		}

		public void btnRefreshYouTubePlayer_Click(object o, EventArgs e)
		{
			FindViewById<WebView>(Resource.Id.youTubePlayer).Reload();
		}


	}

	/// <summary>
	/// Binds Image items to list rows, scaling each picture to the screen width and wiring the
	/// optional YouTube button.
	/// </summary>
	public class ImageAdapter : BaseAdapter<Image>
	{
		Image[] m_items;
		Context m_context;
		LayoutInflater m_li;


		Action<string> m_youtubeHandler;

		public ImageAdapter(Context context, List<Image> items, Action<string> youtubeHandler)
			: base()
		{
			m_context = context;
			// The list is copied into an array, so later changes to the caller's list do not reach
			// the adapter.
			m_items = items.ToArray();
			m_youtubeHandler = youtubeHandler;
			m_li = (LayoutInflater)m_context.GetSystemService(Context.LayoutInflaterService);
		}


		public override long GetItemId(int position)
		{
			return position;
		}


		public override int Count
		{
			get
			{
				return m_items.Length;


			}
		}

		public override Image this[int position]
		{
			get
			{
				return m_items[position];
			}
		}




		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view = convertView; // re-use an existing view, if one is available

			if (view == null) // otherwise create a new one
			{

				view = ((LayoutInflater)m_context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.ImageListItem, null);

				// The handler is attached only when the view is first inflated. It reads the id
				// from the button's Tag at click time, so a recycled row plays the video it
				// currently shows.
				view.FindViewById(Resource.Id.btnPlayYoutubeVideo).Click +=  delegate(object o, EventArgs s) 
				{
					if (m_youtubeHandler != null)
					{
						var id = (string)view.FindViewById(Resource.Id.btnPlayYoutubeVideo).Tag;
						m_youtubeHandler (id);
					}
				};

				// The height keeps the image's aspect ratio at full screen width. For example, a
				// screen width of 1080 and an 800x600 original give 1080/800 × 600 = 810.
				int iHeight = (int)(((float)((MyApp)m_context.ApplicationContext).ScreenWidth / (float)m_items[position].OriginalWidth) * m_items[position].OriginalHeight);

				var rlp = new RelativeLayout.LayoutParams(((MyApp)m_context.ApplicationContext).ScreenWidth, iHeight);
				view.FindViewById<WebImage>(Resource.Id.imgListImage).LayoutParameters = rlp;
			}
			else
			{
				int iHeight = (int)(((float)((MyApp)m_context.ApplicationContext).ScreenWidth / (float)m_items[position].OriginalWidth) * m_items[position].OriginalHeight);

				var rlp = new RelativeLayout.LayoutParams(((MyApp)m_context.ApplicationContext).ScreenWidth, iHeight);
				view.FindViewById<WebImage>(Resource.Id.imgListImage).LayoutParameters = rlp;

			}


			// The download callbacks are reassigned on every bind so that they capture the view
			// being bound now.
			view.FindViewById<WebImage>(Resource.Id.imgListImage).StartingDownload = () => { view.FindViewById(Resource.Id.pbListImageProgress).Visibility = ViewStates.Visible; };
			view.FindViewById<WebImage>(Resource.Id.imgListImage).DownloadComplete = () => { view.FindViewById(Resource.Id.pbListImageProgress).Visibility = ViewStates.Gone; };


			view.FindViewById<WebImage>(Resource.Id.imgListImage).SetImage(m_items[position]);

			if (!string.IsNullOrEmpty(m_items[position].Description))
			{
				view.FindViewById<TextView>(Resource.Id.tvImageCaption).Text = m_items[position].Description;
				view.FindViewById<TextView>(Resource.Id.tvImageCaption).Visibility = ViewStates.Visible;
			}
			else
				view.FindViewById<TextView>(Resource.Id.tvImageCaption).Visibility = ViewStates.Gone;

			if (!string.IsNullOrEmpty(m_items[position].YouTubeId))
			{
				// The id is kept in the Tag for the click handler attached at inflation.
				view.FindViewById(Resource.Id.btnPlayYoutubeVideo).Tag = m_items[position].YouTubeId;
				view.FindViewById(Resource.Id.btnPlayYoutubeVideo).Visibility = ViewStates.Visible;
			}
			else
				view.FindViewById(Resource.Id.btnPlayYoutubeVideo).Visibility = ViewStates.Gone;


			return view;








		}
	}
}
