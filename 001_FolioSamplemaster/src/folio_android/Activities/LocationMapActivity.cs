/*
 * Shows a list of stored locations either on a JavaScript map page in a WebView or in a
 * distance-sorted ListView, and returns the chosen location's index to the calling activity.
 * LocationMapActivity first checks the coarse-location permission, then InitializeLocations wires
 * up the WebView, registers JSMapLocationClass as its script bridge and loads a bundled HTML page.
 * The page calls back through the bridge to read the GPS fix and the location list, compute
 * distances and midpoints, hide the loading status and report pin taps. Both a pin tap and a list
 * tap end the activity with the position of the location in Globals.Locations.All.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Webkit;

using Java.Interop;


using Cyvetix.And;
using Cyvetix.Folio.Api;

using Newtonsoft.Json;

using Norralor;
using Norralor.Models;

using folio_android.Controls;

using static folio_android.Controls.LocationModule;

namespace folio_android.Activities
{
	/// <summary>
	/// Serialized by getlocations, so these property names become the JSON keys the map page reads.
	/// </summary>
	class LocationClass
	{
		public int Ordinal { get; set; }
		public string Title { get; set; }
		public string Address { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public class MidpointClass
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	/// <summary>
	/// Methods marked Export and JavascriptInterface are callable from the page's JavaScript under
	/// the name given in AddJavascriptInterface; Android runs them on a WebView thread, not the UI
	/// thread.
	/// </summary>
	class JSMapLocationClass : Java.Lang.Object
	{
		private TextView m_tvMapStatus;

		private Activity m_a;

		public JSMapLocationClass(Activity context, TextView tvMapStatus)
		{
			m_a = context;
			m_tvMapStatus = tvMapStatus;
		}

		public JSMapLocationClass(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
		{
		}

		[Export("getlatitude")]
		[JavascriptInterface]
		public string getlatitude()
		{
			LocationChangedArgs locationArgs = Globals.GPSLocation.GetLastKnownLocation();
			
			// With no fix yet the page gets an empty string rather than a number.
			if(locationArgs == null)
			{
				return "";
			}
			
			// InvariantCulture keeps a dot as the decimal mark, so the page parses 45.5 rather
			// than "45,5" on comma-decimal locales.
			return locationArgs.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		[Export("getlongitude")]
		[JavascriptInterface]
		public string getlongitude()
		{
			LocationChangedArgs locationArgs = Globals.GPSLocation.GetLastKnownLocation();
			
			if(locationArgs == null)
			{
				return "";
			}			
			
			return locationArgs.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		[Export("getaccuracy")]
		[JavascriptInterface]
		public string getaccuracy()
		{
			LocationChangedArgs locationArgs = Globals.GPSLocation.GetLastKnownLocation();
			
			if(locationArgs == null)
			{
				// Unlike the coordinate getters, a missing fix yields "0" here.
				return "0";
			}			
			
			return locationArgs.Accuracy.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		[Export("getlocations")]
		[JavascriptInterface]
		public string getlocations()
		{
			List<LocationClass> returnLocations = new List<LocationClass>();
			
			// The ordinal is the location's index in Globals.Locations.All, the same index
			// GetLocationItem produces for list taps, so both paths return comparable values.
			int iOrdinal = 0;
			foreach(Norralor.Models.Location location in Globals.Locations.All)
			{
				LocationClass mapLocation = new LocationClass();
				
				mapLocation.Ordinal = iOrdinal;
				mapLocation.Title = location.Title;
				mapLocation.Address = location.DTOLocation;
				mapLocation.Latitude = location.Lat;
				mapLocation.Longitude = location.Lng;
				
				returnLocations.Add(mapLocation);
				
				iOrdinal++;
			}
			
			return JsonConvert.SerializeObject(returnLocations);
		}

		[Export("getdistance")]
		[JavascriptInterface]
		public double getdistance (double dLatA, double dLngA, double dLatB, double dLngB) 
        {
			return LLocation.GetDistance(dLatA, dLngA, dLatB, dLngB);
		}
		
		[Export("getmidpoint")]
		[JavascriptInterface]
		public string getmidpoint (double dLatA, double dLngA, double dLatB, double dLngB) 
		{
		    // Spherical midpoint: for A=(0,0) and B=(0,90), dLon is pi/2, Bx is about 0 and By is
		    // 1, so latMid is atan2(0, sqrt(2)) = 0 and lonMid is 0 + atan2(1, 1) = 45 degrees.
		    double dLon = DegreesToRadians(dLngB - dLngA);
		    double Bx = Math.Cos(DegreesToRadians(dLatB)) * Math.Cos(dLon);
		    double By = Math.Cos(DegreesToRadians(dLatB)) * Math.Sin(dLon);
		
        	double latMid = RadiansToDegrees(Math.Atan2((Math.Sin(DegreesToRadians(dLatA)) + Math.Sin(DegreesToRadians(dLatB))), Math.Sqrt((Math.Cos(DegreesToRadians(dLatA)) + Bx) * (Math.Cos(DegreesToRadians(dLatA)) + Bx) + By * By)));
        	double lonMid = dLngA + RadiansToDegrees(Math.Atan2(By, Math.Cos(DegreesToRadians(dLatA)) + Bx));
		
            // The result is built by hand with single-quoted keys, e.g.
            // {'latitude':0,'longitude':45}.
            return "{'latitude':" + latMid.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",'longitude':" + lonMid.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}";               
        }    

		private double DegreesToRadians(double degrees)
        {
            // Converts with the literal 3.14159265, so 180 degrees maps to 3.14159265 radians;
            // RadiansToDegrees uses the same constant in reverse.
            return (degrees * 3.14159265) / 180.0;
        }

        private double RadiansToDegrees(double radians)
        {
            return (radians * 180.0) / 3.14159265;
        }

		[Export("doneloading")]
		[JavascriptInterface]
		public void doneloading()
		{
			// Called by the page once the map is ready; the view change is posted to the UI thread
			// because bridge calls arrive on another thread.
			if(m_tvMapStatus != null)
			{
				m_a.RunOnUiThread
				(
					() =>
					{
						m_tvMapStatus.Visibility = ViewStates.Gone;
					}
				);
			}
		}
		
		[Export("locationclicked")]
		[JavascriptInterface]
		public void locationclicked(int Ordinal)
		{
			this.StartLocationModule(Ordinal);
		}
		
		/// <summary>
		/// Assumes the activity passed to the constructor is a LocationMapActivity; the cast throws
		/// otherwise.
		/// </summary>
		public void StartLocationModule(int iOrdinal)
		{
			((LocationMapActivity)m_a).PinClicked(iOrdinal);
		}
	}

	[Activity (Label = "Location Map", Theme = "@style/Theme.Splash", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]						
	public class LocationMapActivity : BaseActivity, Android.Support.V4.App.ActivityCompat.IOnRequestPermissionsResultCallback
	{		
		/// <summary>
		/// Set from the "CanExit" intent extra; when false, both the on-screen back button and the
		/// hardware back key are ignored.
		/// </summary>
		private bool m_bCanExit;
		
		/// <summary>
		/// Half-transparent black overlay (alpha 128) that covers the layout until
		/// InitializeLocations removes it.
		/// </summary>
		private LinearLayout llMask;
		
		protected override void OnCreate (Bundle bundle)
		{
			OnCreate (bundle, Resource.Layout.LocationMapView, "Select Location", Resource.Drawable.AfroBlack, false);
			
			m_bCanExit = Intent.GetBooleanExtra("CanExit", false);
			
			FindViewById (Resource.Id.back).Click += (object sender, EventArgs e) =>
			{ 
				if(m_bCanExit)
				{
					SetResult(Result.Canceled);
					Finish();
				}
			};
			
			// Hidden at first, though HiliteButton(true) below makes it visible again before
			// initialization.
			FindViewById<WebView>(Resource.Id.locationwebview).Visibility = Android.Views.ViewStates.Gone;

            FindViewById(Resource.Id.linearlayout_buttonbar).SetBackgroundColor(Norralor.Resources.ColorCaption);
			
			llMask = new LinearLayout(this);
			
			llMask.Layout( 0, 0, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			
			llMask.SetBackgroundColor (Color.Argb(128, 0, 0, 0));
			
			FindViewById<RelativeLayout>(Resource.Id.relativelayout2).AddView(llMask);

			FindViewById<Button> (Resource.Id.buttonListView).Click += (object a, EventArgs c) =>
			{
				HiliteButton(true);
			};
			
			FindViewById<Button> (Resource.Id.buttonMapView).Click += (object a, EventArgs c) =>
			{
				HiliteButton(false);
			};
			
			HiliteButton(true);

			CheckLocationPermissions();
		}
		
		/// <summary>
		/// True highlights the list button (white fill, black text) and shows the WebView; false
		/// highlights the map button and shows the ListView. Two fresh drawables are built on every
		/// call.
		/// </summary>
		public void HiliteButton(bool bMapView)
		{
			GradientDrawable greyButtonGradientDrawable = new GradientDrawable();
            greyButtonGradientDrawable.SetShape(ShapeType.Rectangle);
            greyButtonGradientDrawable.SetStroke(1, Color.White);
            greyButtonGradientDrawable.SetColor((int)Color.Argb(0, 0, 0, 0));

			GradientDrawable blueButtonGradientDrawable = new GradientDrawable();
            blueButtonGradientDrawable.SetShape(ShapeType.Rectangle);
            blueButtonGradientDrawable.SetStroke(1, Color.White);
            blueButtonGradientDrawable.SetColor((int)Color.White);
						
			if(bMapView)
			{
				this.FindViewById(Resource.Id.buttonListView).SetBackgroundDrawable(blueButtonGradientDrawable);
				this.FindViewById<Button>(Resource.Id.buttonListView).SetTextColor(Color.Black);
				
				this.FindViewById(Resource.Id.buttonMapView).SetBackgroundDrawable(greyButtonGradientDrawable);
				this.FindViewById<Button>(Resource.Id.buttonMapView).SetTextColor(Color.White);
				
				this.FindViewById(Resource.Id.locationwebview).Visibility = Android.Views.ViewStates.Visible;
				this.FindViewById<ListView>(Resource.Id.locationlistview).Visibility = Android.Views.ViewStates.Gone;
			}
			else
			{
				this.FindViewById(Resource.Id.buttonListView).SetBackgroundDrawable(greyButtonGradientDrawable);
				this.FindViewById<Button>(Resource.Id.buttonListView).SetTextColor(Color.White);
				
				this.FindViewById(Resource.Id.buttonMapView).SetBackgroundDrawable(blueButtonGradientDrawable);
				this.FindViewById<Button>(Resource.Id.buttonMapView).SetTextColor(Color.Black);
							
				this.FindViewById(Resource.Id.locationwebview).Visibility = Android.Views.ViewStates.Gone;
				this.FindViewById<ListView>(Resource.Id.locationlistview).Visibility = Android.Views.ViewStates.Visible;
			}
		}

		public void InitializeLocations()
		{
			// Posted to the UI thread so it can be called from the permission callback as well as
			// from OnCreate.
			RunOnUiThread(() =>
			{
				WebView webView = FindViewById<WebView>(Resource.Id.locationwebview);
				
				Utility.ReflectionUtil.SetSoftwareLayer(FindViewById(Resource.Id.locationwebview));
				
				this.FindViewById<WebView>(Resource.Id.locationwebview).SetWebViewClient (new LocWebViewClient());
				this.FindViewById<WebView>(Resource.Id.locationwebview).SetWebChromeClient (new MyWebChromeClient(this));
				
				this.FindViewById<WebView>(Resource.Id.locationwebview).Settings.JavaScriptEnabled = true;

				// The bridge must be registered before LoadUrl so the page's scripts can reach it
				// as soon as they run.
				this.FindViewById<WebView>(Resource.Id.locationwebview).AddJavascriptInterface (new JSMapLocationClass(this, this.FindViewById<TextView>(Resource.Id.textview_mapstatus)), "JSMapLocationClass");
				
				webView.LoadUrl("file:///android_asset/locationmap.html");
				
				// Shown until the page calls doneloading.
				this.FindViewById<TextView>(Resource.Id.textview_mapstatus).Visibility = ViewStates.Visible;
				
				this.FindViewById<ListView>(Resource.Id.locationlistview).Adapter = new LocationAdapter2(this);
								
				this.FindViewById<ListView>(Resource.Id.locationlistview).ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>((object sender, AdapterView.ItemClickEventArgs e) =>
				{
					int iPosition = e.Position;
					
					// e.Position is a row in the distance-sorted adapter, so it is mapped back to
					// the index in Globals.Locations.All before being returned.
					int iOrdinal = ((LocationAdapter2)this.FindViewById<ListView>(Resource.Id.locationlistview).Adapter).GetLocationItem(iPosition);
					
					var returnIntent = new Intent();
					returnIntent.PutExtra("ordinal",iOrdinal);
					
					SetResult(Result.Ok,returnIntent);     
					Finish();
				});

				FindViewById<WebView>(Resource.Id.locationwebview).Visibility = Android.Views.ViewStates.Visible;
				
				// Runs after the WebView is made visible and may override it: with no active
				// network the list is shown instead of the map.
				DisplayLocationsFromNetworkConnectivity();
				
				FindViewById<RelativeLayout>(Resource.Id.relativelayout2).RemoveView(llMask);
			});
		}

		public void CheckLocationPermissions()
		{
			// Runtime permission checks apply only above API 22; older versions grant permissions
			// at install.
			if(Android.OS.Build.VERSION.SdkInt > Android.OS.BuildVersionCodes.LollipopMr1)
			{
				string[] perms =
				{
					"android.permission.ACCESS_COARSE_LOCATION", 
				};
				
				if(this.CheckSelfPermission("android.permission.ACCESS_COARSE_LOCATION") != Android.Content.PM.Permission.Granted)
				{
					Android.Support.V4.App.ActivityCompat.RequestPermissions(this, perms, 0);
				}
				else
				{
					this.InitializeLocations();
				}
			}
			else
			{
				this.InitializeLocations(); // we don't need any permission
			}
		}
		
		/// <summary>
		/// Initialization proceeds whatever grantResults holds, so the screen loads even if the
		/// permission is refused.
		/// </summary>
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			this.InitializeLocations();
		}

		public void DisplayLocationsFromNetworkConnectivity()
		{
			ConnectivityManager connectivityManager = (ConnectivityManager)this.GetSystemService(ConnectivityService);

			// Only checks that some network is active, not that it can reach the map service.
			if(connectivityManager.ActiveNetworkInfo != null)
			{	
				FindViewById<WebView>(Resource.Id.locationwebview).Visibility = ViewStates.Visible;
				FindViewById<ListView>(Resource.Id.locationlistview).Visibility = ViewStates.Gone;
			}
			else
			{
				FindViewById<WebView>(Resource.Id.locationwebview).Visibility = ViewStates.Gone;
				FindViewById<ListView>(Resource.Id.locationlistview).Visibility = ViewStates.Visible;
			}
		}
		
		/// <summary>
		/// Same result as a list tap: Result.Ok with the "ordinal" extra, then the activity closes.
		/// </summary>
		public void PinClicked(int iOrdinal)
		{					
			var returnIntent = new Intent();
			returnIntent.PutExtra("ordinal",iOrdinal);
			
			SetResult(Result.Ok,returnIntent);     
			Finish();
		}
		
		public override void Packages_UpdatesChanged(object sender, EventArgs e)
		{
			OnLoadItems();
		}

		public void OnLoadItems()
		{
			// Is only for when new locations are downloaded
			FindViewById<TextView>(Resource.Id.textview_mapstatus).Visibility = ViewStates.Visible;
			
			// The reloaded page is expected to call doneloading again to hide the status text.
			this.FindViewById<WebView>(Resource.Id.locationwebview).Reload();
		}
		
		void LocationMapActivity_Click (object sender, EventArgs e)
		{
		}

		public override void OnBackPressed ()
		{
			if(m_bCanExit)
			{
				base.OnBackPressed ();
			}
		}

		/// <summary>
		/// Any child activity finishing with Ok closes this one with Ok too, without an "ordinal"
		/// extra.
		/// </summary>
		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
        {
            if (resultCode == Result.Ok)
            {
                SetResult (Result.Ok);
                Finish();
            }
        }
	}
	
	public class LocationAdapter2 : BaseAdapter<Norralor.Models.Location>
    {
        Activity m_context;
        List<Norralor.Models.Location> locations;

        public LocationAdapter2(Activity context) : base()
        {
            this.m_context = context;
			// Starts as the shared list; when there is a fix, OrderBy(...).ToList() replaces it
			// with a new sorted list, so Globals.Locations.All keeps its order. Without a fix the
			// shared list is used unsorted and Distance is not recomputed.
			locations = Globals.Locations.All;
						
			if(Globals.GPSLocation != null)
			{
				LocationChangedArgs gargs = Globals.GPSLocation.GetLastKnownLocation();
				
				if(gargs != null)
				{
					// Calculate distances and sort
					foreach(Norralor.Models.Location location in locations)
					{
						// Writes Distance onto the shared location objects, so other users of
						// Globals.Locations.All see the updated values.
						location.Distance = LLocation.GetDistance(location.Lat, location.Lng, gargs.Latitude, gargs.Longitude);
					}
					
					locations = locations.OrderBy(o => o.Distance).ToList();
				}
			}
        }

        public override long GetItemId(int position)
        {
            return position;
        }
		
		/// <summary>
		/// Matches on Id against the unsorted global list; returns -1 if the Id is no longer
		/// present.
		/// </summary>
		public int GetLocationItem(int iItem)
		{
			// Get the index of the item in all systems
			
			string sItem = locations[iItem].Id;
			
			for(int i = 0; i < Globals.Locations.All.Count; i++)
			{
				if(Globals.Locations.All[i].Id.Equals(sItem))
				{
					return i;
				}
			}
			
			return -1;
		}

		public override Norralor.Models.Location this[int position]
		{
			get 
			{ 
				return locations[position];
			}
		}

		public override int Count
		{
			get 
			{ 
				return locations.Count; 
			}
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			View v = convertView;
			
			if (v == null)
            {
				v = m_context.LayoutInflater.Inflate (Resource.Layout.LocationListItemView, null);
			}
			
			// Odd rows get a grey background and even rows white, set on every call because
			// recycled views keep their old colour.
			if(position % 2 == 1)
			{
				v.SetBackgroundColor(Color.Rgb(208, 208, 208));
			}
			else
			{
				v.SetBackgroundColor(Color.White);
			}
			
			v.FindViewById<TextView>(Resource.Id.listitemtextview).SetTextColor(Norralor.Resources.ColorCaption);
			v.FindViewById<TextView>(Resource.Id.m_tvMiles).SetTextColor(Norralor.Resources.ColorCaption);
			
			v.FindViewById<TextView> (Resource.Id.listitemtextview).Text = locations[position].Title;
			v.FindViewById<TextView> (Resource.Id.address1TextView).Text = locations[position].Info.Address.Address1;
			v.FindViewById<TextView> (Resource.Id.addressTextView).Text = locations[position].Info.Address.City + ", " + locations[position].Info.Address.State + " " + locations[position].Info.Address.Zip;
			
			// The distance is truncated, not rounded: 3.8 is shown as "3 mi".
			v.FindViewById<TextView> (Resource.Id.m_tvMiles).Text = ((int)locations[position].Distance).ToString() + " mi";

			return v;
		}
    }
}
