/*
 * Tests of the location screens. The details screen is reached by backing out of the first-run
 * picker, and the picker's map page is driven through calls on its JavaScript interface. Results
 * are read from screen dumps, from values the web views' script classes return, from the intents
 * the app sends, and from Norralor.Globals.Locations.Current. The sample has two locations,
 * Downtown first and Lakeside second, so the script argument "1" picks Lakeside.
 */
using System;
using System.IO;
using System.Linq;
using Android;
using Android.Content;
using Android.Locations;
using Xunit;

namespace Folio.Tests
{
	public class LocationsTests
	{
		// The first run opens the picker over the location screen (over Main); back keeps the first location, Downtown
		static void OpenLocationScreen(AppHost app)
		{
			app.Launch();
			Host.Back();
			Host.RunUntilIdle();
			Assert.IsType<folio_android.Activities.LocationsActivity>(Host.CurrentActivity);
		}

		[Fact]
		public void TheLocationScreenShowsTheMapTabsAndActionsOfTheLocation()
		{
			using (var app = new AppHost())
			{
				OpenLocationScreen(app);
				// The count is taken first so that Skip(sent) checks only the intents sent by this
				// test's taps.
				int sent = Host.SentIntents.Count;

				Assert.Equal("39.799", AppHost.CallJsWithDecimalComma("wLocationMap", "JSLocationClass", "getlatitude"));
				Assert.Equal("-89.644", AppHost.CallJsWithDecimalComma("wLocationMap", "JSLocationClass", "getlongitude"));
				// Once the page reports it is done loading, the map's status text goes away.
				Host.CallJs("wLocationMap", "JSLocationClass", "doneloading");
				Assert.DoesNotContain("tvMapStatus", Host.Screen());
				Assert.Contains("tvInfoAddressAddress: 1 Main St", Host.Screen());
				Host.Tap("tvInfoAddressDirections");
				Host.Tap("tvInfoAddressDirectionsFromHere");
				Host.Tap("btnHours");
				Assert.Contains(DateTime.Now.DayOfWeek + " (Today) | ", Host.Screen());
				Host.Tap("btnContact");
				Assert.Contains("tvInfoContactName: Ann Lee (Manager)", Host.Screen());
				Host.Tap("tvInfoContactLocationPhone");
				Assert.Contains("message: Would you like to call 555-0101?", Host.Screen());
				// Answering No sends nothing, so the later Yes accounts for the only dial intent.
				Host.Tap("No");
				Host.Tap("tvInfoContactLocationPhone");
				Host.Tap("Yes");
				Host.Tap("tvInfoContactEmail");
				Host.Tap("tvInfoContactLocationWebsite");

				var intents = Host.SentIntents.Skip(sent).ToList();
				// The five intents are: directions, directions from here, the dial, the email
				// chooser, and the website.
				Assert.Equal(5, intents.Count);
				Assert.Equal("http://maps.google.com/maps?f=d&source=s_d&hl=en&z=14&daddr=1+Main+St,+Springfield,+IL+62701&output=embed", intents[0].Data.ToString());
				Assert.Equal(intents[0].Data.ToString(), intents[1].Data.ToString());	// from here: the maps' start is the device's position
				Assert.Equal(Intent.ActionDial + " tel:555-0101", intents[2].Action + " " + intents[2].Data);
				// Email goes out through a chooser, so the mail intent itself sits in ExtraIntent,
				// with its recipients as an ExtraEmail array.
				var mail = (Intent)intents[3].Extras.Get(Intent.ExtraIntent);
				Assert.Equal(new[] { "ann@example.com" }, mail.Extras.Get(Intent.ExtraEmail));
				Assert.Equal("http://www.example.com/", intents[4].Data.ToString());
			}
		}

		[Fact]
		public void UsingAnotherLocationMakesItCurrentForTheDashboardAndTheServer()
		{
			using (var app = new AppHost())
			{
				app.Launch();

				Host.CallJs("locationwebview", "JSMapLocationClass", "locationclicked", "1");
				Assert.Contains("tvInfoAddressLocationName: Lakeside", Host.Screen());
				Host.Tap("tvLocSUseLocation");

				Assert.IsType<folio_android.Activities.Main>(Host.CurrentActivity);
				Assert.Equal("Lakeside", Norralor.Globals.Locations.Current.Title);
				Assert.Contains("tvMapTopInfo: 9 Lake Rd", Host.Screen());
				Assert.Contains("All day", Host.Screen());
				Assert.Contains("\"Location\":\"2002\"", File.ReadAllText(Path.Combine(app.Store, "directory.json")));
			}
		}

		[Fact]
		public void TheLocationFileGivesTheAmenities()
		{
			using (var app = new AppHost())
			{
				OpenLocationScreen(app);

				Host.Tap("btnInfo");

				string screen = Host.Screen();
				Assert.Contains("tvInfoInfoDressCode: Casual", screen);
				Assert.Contains("tvInfoInfoSeatingQuantity: 40", screen);
				Assert.Contains("tvInfoInfoSmokingAllowed: No", screen);
				Assert.Contains("tvInfoInfoTakeoutAvailable: Yes", screen);
				Assert.Contains("tvInfoInfoWheelchairAccessible: Yes", screen);
			}
		}

		/// <summary>
		/// The GPS position is set close to Lakeside before the picker opens, so the picker centers
		/// on it and lists Lakeside at 0 miles ahead of Downtown at 4.
		/// </summary>
		[Fact]
		public void ThePickerListsTheLocationsByMilesFromTheGpsPosition()
		{
			using (var app = new AppHost())
			{
				OpenLocationScreen(app);
				((LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService)).SetPosition(39.751, -89.601, 10);

				Host.Tap("tvLocSAnotherLocation");
				Assert.Equal("39.751", AppHost.CallJsWithDecimalComma("locationwebview", "JSMapLocationClass", "getlatitude"));
				// The midpoint is about the mean of the two points: (39.799 + 39.75) / 2 = 39.7745
				// and (-89.644 + -89.6) / 2 = -89.622. The regex allows for the digits after that.
				Assert.Matches(@"^\{'latitude':39\.77\d+,'longitude':-89\.62\d+\}$", AppHost.CallJsWithDecimalComma("locationwebview", "JSMapLocationClass", "getmidpoint", "39.799", "-89.644", "39.75", "-89.6"));
				Host.Tap("buttonMapView");

				string screen = Host.Screen();
				Assert.Contains("0: Lakeside | 9 Lake Rd | Springfield, IL 62702 | 0 mi", screen);
				Assert.Contains("1: Downtown | 1 Main St | Springfield, IL 62701 | 4 mi", screen);
			}
		}

		/// <summary>
		/// Picking Lakeside twice, each time from a fresh picker, leaves the details screen showing
		/// Lakeside's map, hours and contact (it has no fax row). Backing out without using it
		/// leaves Downtown as the current location.
		/// </summary>
		[Fact]
		public void APickedLocationsTabsAndMapShowItUntilItIsUsed()
		{
			using (var app = new AppHost())
			{
				OpenLocationScreen(app);
				Host.Tap("tvLocSAnotherLocation");
				Host.CallJs("locationwebview", "JSMapLocationClass", "locationclicked", "1");
				Host.Tap("tvLocSAnotherLocation");	// one picker each time
				Host.CallJs("locationwebview", "JSMapLocationClass", "locationclicked", "1");
				Assert.IsType<folio_android.Activities.LocationsActivity>(Host.CurrentActivity);

				Assert.Equal("39.75", Host.CallJs("wLocationMap", "JSLocationClass", "getlatitude"));
				Host.Tap("btnHours");
				Assert.Contains("0: Every Day | 8:00 AM-8:00 PM", Host.Screen());
				Host.Tap("btnContact");
				Assert.Contains("tvInfoContactLocationPhone: 555-0201", Host.Screen());
				Assert.DoesNotContain("tvInfoContactLocationFax", Host.Screen());

				Host.Back();
				Host.RunUntilIdle();
				Assert.Equal("Downtown", Norralor.Globals.Locations.Current.Title);
			}
		}
	}
}
