/*
 * Tests of the Menu, Specials, Shop and Services modules. Open reaches each module from the
 * dashboard flyout by finding its title in the screen dump. The expected strings copy the dump's
 * indentation and line breaks, so spaces and newlines in them matter. Some tests edit the sample
 * package's XML files before ToDashboard, so the app loads the changed content. Those tests then
 * check both the screen and the entries in AppManager.Content.Diagnostics. Image gives the full
 * path the app shows for an image in the v2 package.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android;
using Cyvetix.Folio;
using folio_android.Activities;
using Xunit;

namespace Folio.Tests
{
	public class MenuScreensTests
	{
		[Fact]
		public void MenusListTheLocationsMenusByGroupWithAnItemsDetail()
		{
			using (var app = new AppHost())
			{
				app.ToDashboard();

				string screen = Open("Menu");
				Assert.Contains("btnBottomMenu1: Lunch", screen);
				Assert.Contains("header: Mains | Served 11 to 3", screen);
				Assert.Contains("0: Burger | Beef burger | $9.50 | " + Image(app, "dish.png"), screen);

				// the menu list (specials appended), then the group filter of the Specials menu
				Host.Tap("btnBottomMenu1");
				// The Specials menu follows the location's own menus in this list.
				Assert.Contains("lstMenus\n        0: Lunch\n        1: Dinner\n        2: Specials\n", Host.Screen());
				Host.PickRow("lstMenus", 2);
				Host.Tap("btnBottomSubMenu1");
				Assert.Contains("lstSubMenus\n        0: All\n        1: Today\n        2: Weekend\n", Host.Screen());
				Host.PickRow("lstSubMenus", 2);
				screen = Host.Screen();
				Assert.Contains("btnBottomSubMenu1: Weekend", screen);
				// The Weekend group leaves Brunch as the only item. It shows the unchecked
				// checkbox drawable, and Soup from Today is gone.
				Assert.Contains("header: Weekend\n      0: Brunch | Eggs and toast | $12.00 | @drawable/unchecked_checkbox\n", screen);
				Assert.DoesNotContain("Soup", screen);

				Host.PickRow("RootContainer", 0);
				screen = Host.Screen();
				// The description is rendered into a web panel loaded from about:blank, and this
				// detail has no photo view.
				Assert.Contains("txt_title: Brunch\n      txt_price: $12.00\n      webPanel: about:blank \"about:blank\"\n        text: Eggs and toast\n", screen);
				Assert.DoesNotContain("img_photo", screen);

				// another location's menus
				Back();
				Back();
				// Setting location index 1 directly switches to the second location, whose menu
				// has Trout and no Burger.
				Norralor.Globals.Locations.SetCurrentLocation(1);
				screen = Open("Menu");
				Assert.Contains("0: Trout | From the lake | $15.00", screen);
				Assert.DoesNotContain("Burger", screen);
			}
		}

		[Fact]
		public void SpecialsShowAGalleryWithItsIndicatorGroupsAndTheFullMenuLink()
		{
			using (var app = new AppHost())
			{
				app.ToDashboard();

				string screen = Open("Specials");
				Assert.Contains("0*: $5.00 | Today | Soup | Soup of the week | " + Image(app, "photo1.png"), screen);
				Assert.Contains("1: Brunch | $12.00 | Weekend | Eggs and toast", screen);
				var indicator = Host.CurrentActivity.FindViewById(folio_android.Resource.Id.SpecialsPagerIndicator);
				// Page reads the indicator's page count: two specials give two pages, and picking
				// gallery row 1 moves its current page to 1.
				Assert.Equal(2, Page(indicator, "Pages"));
				Host.PickRow("SpecialsGallery", 1);
				Assert.Equal(1, Page(indicator, "CurrentPage"));

				// the group popup from the menu key
				Host.Menu();
				Assert.Contains("SpecialsPopupMenu\n    ListView\n      0: All\n      1: Today\n      2: Weekend\n", Host.Screen());
				Host.PickRow("SpecialsPopupMenu", 1);
				screen = Host.Screen();
				Assert.Contains("SpecialsMenuLabel: Today", screen);
				Assert.DoesNotContain("Brunch", screen);
				// Filtering to Today leaves a single special, so the indicator drops to one page.
				Assert.Equal(1, Page(indicator, "Pages"));

				// the full menu, and back to all specials
				Host.Tap("SpecialsSubMenuLabel");
				Assert.IsType<MenusActivity>(Host.CurrentActivity);
				Back();
				// Coming back from the full menu resets the filter to All, with both pages again.
				Assert.Contains("SpecialsMenuLabel: All", Host.Screen());
				Assert.Equal(2, Page(indicator, "Pages"));
			}
		}

		[Fact]
		public void ProductsAndServicesListTheirListingsByGroupWithADetail()
		{
			using (var app = new AppHost())
			{
				app.ToDashboard();

				string screen = Open("Shop");
				Assert.Contains("header: Shirts | Cotton\n      0: T-shirt | T-shirt of the week | $15.00 | " + Image(app, "preview.png"), screen);
				Host.Tap("btnBottomMenuButton");
				Assert.Contains("menuList\n        0: Shop\n", Host.Screen());
				Host.Tap("btnBottomSubMenuButton");
				Host.PickRow("submenuList", 1);
				Assert.Contains("btnBottomSubMenuButton: Shirts", Host.Screen());
				Host.PickRow("MainLayout", 0);
				Assert.Contains("DetailImage: " + Image(app, "preview.png") + "\n      DetailHeader: T-shirt\n      DetailText0: $15.00\n      webView: about:blank \"about:blank\"\n        text: T-shirt of the week\n", Host.Screen());
				Back();
				Back();

				screen = Open("Services");
				// Services rows show no image path after the price, unlike Shop rows.
				Assert.Contains("header: Catering | For parties\n      0: Party tray | Party tray of the week | $40.00\n", screen);
				Host.Tap("btn_submenu_location");
				Assert.Contains("lv_submenu\n        0: All\n        1: Catering\n", Host.Screen());
				Host.PickRow("lv_submenu", 1);
				Host.PickRow("llStationsMainLayout", 0);
				screen = Host.Screen();
				Assert.Contains("btn_submenu_location: Catering", screen);
				Assert.Contains("llStationsListing\n      wvStationItemTitle: Party tray\n      wvStationItemPrice: $40.00\n      wvStationMenuContent: about:blank \"about:blank\"\n        text: Party tray of the week\n", screen);
			}
		}

		[Fact]
		public void DescriptionLinksOpenModulesDialBrowseAndClose()
		{
			using (var app = new AppHost())
			{
				app.ToDashboard();
				Open("Menu");
				Host.PickRow("RootContainer", 1);
				Assert.Contains("link: folio://modules/va-specials1 Specials", Host.Screen());

				Host.FollowLink("webPanel", "folio://modules/va-specials1");
				Assert.IsType<SpecialsActivity>(Host.CurrentActivity);
				Back();

				// tel: asks first; No dials nothing
				int sent = Host.SentIntents.Count;
				Host.FollowLink("webPanel", "tel:555-0101");
				Assert.Contains("message: Would you like to call 555-0101?", Host.Screen());
				Host.Tap("No");
				// Answering No must leave the sent-intent count unchanged.
				Assert.Equal(sent, Host.SentIntents.Count);
				Host.FollowLink("webPanel", "tel:555-0101");
				Host.Tap("Yes");
				Assert.Equal(Android.Content.Intent.ActionDial, Host.SentIntents.Last().Action);
				Assert.Equal("tel:555-0101", Host.SentIntents.Last().Data.ToString());

				// other links: the in-app browser with its buttons
				Host.FollowLink("webPanel", "http://www.example.com/");
				Assert.Contains("browser_webview: http://www.example.com/", Host.Screen());
				Host.FollowLink("browser_webview", "http://www.example.com/about");
				Host.Tap("browser_backward");
				string screen = Host.Screen();
				// Back in the in-app browser returns to the first page, and the forward button
				// shows up once there is a page to go forward to.
				Assert.Contains("browser_webview: http://www.example.com/ ", screen);
				Assert.Contains("browser_forward", screen);
				Host.Tap("browser_forward");
				Host.Tap("browser_reload");
				Assert.Contains("browser_webview: http://www.example.com/about ", Host.Screen());
				Host.Tap("browser_cancel");
				Assert.DoesNotContain("browser_webview", Host.Screen());

				Host.FollowLink("webPanel", "folio://root");
				Assert.IsType<Main>(Host.CurrentActivity);
			}
		}

		/// <summary>
		/// Only the second location's menu file is emptied, so the first location still shows
		/// Burger. The second location shows an empty list with no rows and no menu button, and the
		/// parser's complaint about the missing menu element lands in the diagnostics.
		/// </summary>
		[Fact]
		public void ALocationWhoseMenuFileHasNoMenusShowsNoItems()
		{
			using (var app = new AppHost())
			{
				string file = Path.Combine(app.Store, "packages", "samplepackage10001-menu", "contents", "locations", "loc2", "menu.xml");
				// Singleline lets .* cross line breaks, and the greedy match runs from the first
				// <menus> to the last </menus>, replacing every menu.
				File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), "<menus>.*</menus>", "<menus/>", RegexOptions.Singleline));
				app.ToDashboard();
				Assert.Contains("Burger", Open("Menu"));
				Back();

				Norralor.Globals.Locations.SetCurrentLocation(1);
				string screen = Open("Menu");

				Assert.Contains("    StickyListHeadersListView\n", screen);
				Assert.DoesNotMatch(@"\d: ", screen);
				Assert.DoesNotContain("btnBottomMenu1: ", screen);
				Assert.Contains(AppManager.Content.Diagnostics.Items, d => d.Text.Contains("threw exception 'Does not contain any 'menu''"));
			}
		}

		[Fact]
		public void TheMenuFileKeepsItsOptionalPartsAndDropsAMenuMissingARequiredOne()
		{
			using (var app = new AppHost())
			{
				string file = Path.Combine(app.Store, "packages", "samplepackage10001-menu", "contents", "locations", "loc1", "menu.xml");
				// Three edits are made. Burger's sized image becomes a full image plus a
				// Thumbnail, so the list shows dish.png while the detail shows photo1.png. Bread
				// is added with only a name and is still listed. A menu without a uid is added and
				// must be dropped, leaving a MenusParser diagnostic.
				string xml = File.ReadAllText(file)
					.Replace("<menu_item_image_url width=\"8\" height=\"6\">contents/images/dish.png</menu_item_image_url>",
						"<menu_item_image_url type=\"full\">contents/images/photo1.png</menu_item_image_url><menu_item_image_url type=\"Thumbnail\">contents/images/dish.png</menu_item_image_url>")
					.Replace("</menu_items>", "<menu_item><menu_item_name>Bread</menu_item_name></menu_item></menu_items>")
					.Replace("</menus>", "<menu name=\"No uid\"><menu_groups/></menu></menus>");
				File.WriteAllText(file, xml);
				app.ToDashboard();

				string screen = Open("Menu");
				Assert.Contains("0: Burger | Beef burger | $9.50 | " + Image(app, "dish.png") + " | @drawable/unchecked_checkbox\n", screen);
				Assert.Contains("2: Bread | @drawable/unchecked_checkbox\n", screen);
				Host.Tap("btnBottomMenu1");
				Assert.Contains("lstMenus\n        0: Lunch\n        1: Dinner\n        2: Specials\n", Host.Screen());
				Assert.DoesNotContain("No uid", Host.Screen());
				Assert.Contains(AppManager.Content.Diagnostics.Items, d => d.Text.Contains("MenusParser threw exception"));

				Back();
				Host.PickRow("RootContainer", 0);
				Assert.Contains("img_photo: " + Image(app, "photo1.png"), Host.Screen());
			}
		}

		[Fact]
		public void WithTheMenuModuleDisabledSpecialsHideTheFullMenuLink()
		{
			using (var app = new AppHost())
			{
				string file = Path.Combine(app.Store, "packages", "samplepackage10001-v2", "content.xml");
				// The search text includes the file's newline and tabs exactly, so only the Menu
				// module's enabled option is flipped to false.
				AppHost.Replace(file,
					"title=\"Menu\">\n\t\t\t\t<options><option key=\"enabled\">true", "title=\"Menu\">\n\t\t\t\t<options><option key=\"enabled\">false");
				app.ToDashboard();

				Assert.DoesNotContain("SpecialsSubMenuLabel", Open("Specials"));
			}
		}

		static void Back()
		{
			Host.Back();
			// RunUntilIdle lets the previous screen finish resuming before the next dump is read.
			Host.RunUntilIdle();
		}

		/// <summary>Opens a module from the dashboard's flyout by its title.</summary>
		static string Open(string title)
		{
			Host.Tap("title");
			// Searching only from the flyout's part of the dump keeps a matching line earlier on
			// the screen from being taken.
			string flyout = Host.Screen().Substring(Host.Screen().IndexOf("left_drawer"));
			// The trailing newline makes the title match the whole row, so "Menu" can't match a
			// longer title that starts with it.
			Host.PickRow("left_drawer", int.Parse(Regex.Match(flyout, @"(\d+): " + title + "\n").Groups[1].Value));
			return Host.Screen();
		}

		/// <summary>The page indicator's pages or current page (the control is internal to the app).</summary>
		static int Page(Android.Views.View indicator, string property)
		{
			// If the property is missing, GetProperty returns null and this throws instead of
			// returning a count.
			return (int)indicator.GetType().GetProperty(property).GetValue(indicator);
		}

		static string Image(AppHost app, string name)
		{
			// The images live in the v2 package's contents folder, and the app shows them by their
			// full path.
			return Path.Combine(app.PackagesFolder, "samplepackage10001-v2", "contents", "images", name);
		}
	}
}
