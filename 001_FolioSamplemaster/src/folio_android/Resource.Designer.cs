#pragma warning disable 1591

namespace folio_android {
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public static void UpdateIdValues() {
			global::com.refractored.components.stickylistheaders.Resource.String.ApplicationName = global::folio_android.Resource.String.ApplicationName;
			global::com.refractored.components.stickylistheaders.Resource.String.Hello = global::folio_android.Resource.String.Hello;
			global::Cyvetix.And.Resource.String.ApplicationName = global::folio_android.Resource.String.ApplicationName;
			global::Cyvetix.And.Resource.String.Hello = global::folio_android.Resource.String.Hello;
			global::Cyvetix.Folio.Resource.String.ApplicationName = global::folio_android.Resource.String.ApplicationName;
			global::Cyvetix.Folio.Resource.String.Hello = global::folio_android.Resource.String.Hello;
			global::Cymetra.And.Assets.Resource.String.ApplicationName = global::folio_android.Resource.String.ApplicationName;
			global::Cymetra.And.Assets.Resource.String.Hello = global::folio_android.Resource.String.Hello;
			global::Cymetra.And.Controls.Resource.String.ApplicationName = global::folio_android.Resource.String.ApplicationName;
			global::Cymetra.And.Controls.Resource.String.Hello = global::folio_android.Resource.String.Hello;
			global::Cymetra.And.Resource.String.ApplicationName = global::folio_android.Resource.String.ApplicationName;
			global::Cymetra.And.Resource.String.Hello = global::folio_android.Resource.String.Hello;
			global::Cymetra.And.Loggr.Resource.String.ApplicationName = global::folio_android.Resource.String.ApplicationName;
			global::Cymetra.And.Loggr.Resource.String.Hello = global::folio_android.Resource.String.Hello;
			global::Cymetra.And.Viewer.Resource.String.ApplicationName = global::folio_android.Resource.String.ApplicationName;
			global::Cymetra.And.Viewer.Resource.String.Hello = global::folio_android.Resource.String.Hello;
			global::MData.Resource.String.ApplicationName = global::folio_android.Resource.String.ApplicationName;
			global::MData.Resource.String.Hello = global::folio_android.Resource.String.Hello;
			global::Norralor.And.Common.Resource.String.ApplicationName = global::folio_android.Resource.String.ApplicationName;
			global::Norralor.And.Common.Resource.String.Hello = global::folio_android.Resource.String.Hello;
			global::SQLite.Net.Platform.XamarinAndroid.Resource.String.ApplicationName = global::folio_android.Resource.String.ApplicationName;
			global::SQLite.Net.Platform.XamarinAndroid.Resource.String.Hello = global::folio_android.Resource.String.Hello;
			global::SQLite.Net.Platform.XamarinAndroidN.Resource.String.ApplicationName = global::folio_android.Resource.String.ApplicationName;
			global::SQLite.Net.Platform.XamarinAndroidN.Resource.String.Hello = global::folio_android.Resource.String.Hello;
			global::ZXing.Mobile.Resource.Id.contentFrame = global::folio_android.Resource.Id.contentFrame;
			global::ZXing.Mobile.Resource.Layout.zxingscanneractivitylayout = global::folio_android.Resource.Layout.zxingscanneractivitylayout;
			global::ZXing.Mobile.Resource.Layout.zxingscannerfragmentlayout = global::folio_android.Resource.Layout.zxingscannerfragmentlayout;
		}
		
		public Resource() {
		}
		
		public partial class Animation {
			
			// aapt resource value: 0x7f040000
			public const int in_from_bottom = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int lv_slide_left = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int lv_slide_right = 2130968578;
			
			// aapt resource value: 0x7f040003
			public const int out_to_bottom = 2130968579;
			
			static Animation() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Animation() {
			}
		}
		
		public partial class Array {
			
			// aapt resource value: 0x7f090000
			public const int notifytimes = 2131296256;
			
			static Array() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Array() {
			}
		}
		
		public partial class Attribute {
			
			// aapt resource value: 0x7f010003
			public const int buttonSize = 2130771971;
			
			// aapt resource value: 0x7f010002
			public const int circleCrop = 2130771970;
			
			// aapt resource value: 0x7f010004
			public const int colorScheme = 2130771972;
			
			// aapt resource value: 0x7f010001
			public const int imageAspectRatio = 2130771969;
			
			// aapt resource value: 0x7f010000
			public const int imageAspectRatioAdjust = 2130771968;
			
			// aapt resource value: 0x7f010005
			public const int scopeUris = 2130771973;
			
			// aapt resource value: 0x7f010006
			public const int url = 2130771974;
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public partial class Color {
			
			// aapt resource value: 0x7f060008
			public const int common_google_signin_btn_text_dark = 2131099656;
			
			// aapt resource value: 0x7f060000
			public const int common_google_signin_btn_text_dark_default = 2131099648;
			
			// aapt resource value: 0x7f060001
			public const int common_google_signin_btn_text_dark_disabled = 2131099649;
			
			// aapt resource value: 0x7f060002
			public const int common_google_signin_btn_text_dark_focused = 2131099650;
			
			// aapt resource value: 0x7f060003
			public const int common_google_signin_btn_text_dark_pressed = 2131099651;
			
			// aapt resource value: 0x7f060009
			public const int common_google_signin_btn_text_light = 2131099657;
			
			// aapt resource value: 0x7f060004
			public const int common_google_signin_btn_text_light_default = 2131099652;
			
			// aapt resource value: 0x7f060005
			public const int common_google_signin_btn_text_light_disabled = 2131099653;
			
			// aapt resource value: 0x7f060006
			public const int common_google_signin_btn_text_light_focused = 2131099654;
			
			// aapt resource value: 0x7f060007
			public const int common_google_signin_btn_text_light_pressed = 2131099655;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f020000
			public const int arrow_outline_yellow_down = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int arrow_outline_yellow_up = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int blank_menu = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int blank_Splash = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int blue_dot = 2130837508;
			
			// aapt resource value: 0x7f020005
			public const int Calendar = 2130837509;
			
			// aapt resource value: 0x7f020006
			public const int Calendar2x = 2130837510;
			
			// aapt resource value: 0x7f020007
			public const int calendaradd38 = 2130837511;
			
			// aapt resource value: 0x7f020008
			public const int calendarrem38 = 2130837512;
			
			// aapt resource value: 0x7f020009
			public const int checkmark_24 = 2130837513;
			
			// aapt resource value: 0x7f02000a
			public const int close_32 = 2130837514;
			
			// aapt resource value: 0x7f02000b
			public const int common_full_open_on_phone = 2130837515;
			
			// aapt resource value: 0x7f02000c
			public const int common_google_signin_btn_icon_dark = 2130837516;
			
			// aapt resource value: 0x7f02000d
			public const int common_google_signin_btn_icon_dark_disabled = 2130837517;
			
			// aapt resource value: 0x7f02000e
			public const int common_google_signin_btn_icon_dark_focused = 2130837518;
			
			// aapt resource value: 0x7f02000f
			public const int common_google_signin_btn_icon_dark_normal = 2130837519;
			
			// aapt resource value: 0x7f020010
			public const int common_google_signin_btn_icon_dark_pressed = 2130837520;
			
			// aapt resource value: 0x7f020011
			public const int common_google_signin_btn_icon_light = 2130837521;
			
			// aapt resource value: 0x7f020012
			public const int common_google_signin_btn_icon_light_disabled = 2130837522;
			
			// aapt resource value: 0x7f020013
			public const int common_google_signin_btn_icon_light_focused = 2130837523;
			
			// aapt resource value: 0x7f020014
			public const int common_google_signin_btn_icon_light_normal = 2130837524;
			
			// aapt resource value: 0x7f020015
			public const int common_google_signin_btn_icon_light_pressed = 2130837525;
			
			// aapt resource value: 0x7f020016
			public const int common_google_signin_btn_text_dark = 2130837526;
			
			// aapt resource value: 0x7f020017
			public const int common_google_signin_btn_text_dark_disabled = 2130837527;
			
			// aapt resource value: 0x7f020018
			public const int common_google_signin_btn_text_dark_focused = 2130837528;
			
			// aapt resource value: 0x7f020019
			public const int common_google_signin_btn_text_dark_normal = 2130837529;
			
			// aapt resource value: 0x7f02001a
			public const int common_google_signin_btn_text_dark_pressed = 2130837530;
			
			// aapt resource value: 0x7f02001b
			public const int common_google_signin_btn_text_light = 2130837531;
			
			// aapt resource value: 0x7f02001c
			public const int common_google_signin_btn_text_light_disabled = 2130837532;
			
			// aapt resource value: 0x7f02001d
			public const int common_google_signin_btn_text_light_focused = 2130837533;
			
			// aapt resource value: 0x7f02001e
			public const int common_google_signin_btn_text_light_normal = 2130837534;
			
			// aapt resource value: 0x7f02001f
			public const int common_google_signin_btn_text_light_pressed = 2130837535;
			
			// aapt resource value: 0x7f020020
			public const int coupons = 2130837536;
			
			// aapt resource value: 0x7f020021
			public const int CurrentBadge = 2130837537;
			
			// aapt resource value: 0x7f020022
			public const int ForkAndSpoon = 2130837538;
			
			// aapt resource value: 0x7f020023
			public const int ForkAndSpoon2x = 2130837539;
			
			// aapt resource value: 0x7f020024
			public const int Heart = 2130837540;
			
			// aapt resource value: 0x7f020025
			public const int Heart2x = 2130837541;
			
			// aapt resource value: 0x7f020026
			public const int Home = 2130837542;
			
			// aapt resource value: 0x7f020027
			public const int Home2x = 2130837543;
			
			// aapt resource value: 0x7f020028
			public const int html_20x20 = 2130837544;
			
			// aapt resource value: 0x7f020029
			public const int html_40x40 = 2130837545;
			
			// aapt resource value: 0x7f02002a
			public const int icon = 2130837546;
			
			// aapt resource value: 0x7f02002b
			public const int item_add = 2130837547;
			
			// aapt resource value: 0x7f02002c
			public const int item_sub = 2130837548;
			
			// aapt resource value: 0x7f02002d
			public const int leftarrow = 2130837549;
			
			// aapt resource value: 0x7f02002e
			public const int LeftArrow2x = 2130837550;
			
			// aapt resource value: 0x7f02002f
			public const int list_20x20 = 2130837551;
			
			// aapt resource value: 0x7f020030
			public const int list_40x40 = 2130837552;
			
			// aapt resource value: 0x7f020031
			public const int listing_20x20 = 2130837553;
			
			// aapt resource value: 0x7f020032
			public const int listing_40x40 = 2130837554;
			
			// aapt resource value: 0x7f020033
			public const int Location = 2130837555;
			
			// aapt resource value: 0x7f020034
			public const int loyalthclub = 2130837556;
			
			// aapt resource value: 0x7f020035
			public const int magnifying_glass = 2130837557;
			
			// aapt resource value: 0x7f020036
			public const int MapButtonBorder = 2130837558;
			
			// aapt resource value: 0x7f020037
			public const int MapPin = 2130837559;
			
			// aapt resource value: 0x7f020038
			public const int MapPin2x = 2130837560;
			
			// aapt resource value: 0x7f020039
			public const int marker_red = 2130837561;
			
			// aapt resource value: 0x7f02003a
			public const int menu = 2130837562;
			
			// aapt resource value: 0x7f02003b
			public const int menuarrow = 2130837563;
			
			// aapt resource value: 0x7f02003c
			public const int menuimg = 2130837564;
			
			// aapt resource value: 0x7f02003d
			public const int MenuToggle = 2130837565;
			
			// aapt resource value: 0x7f02003e
			public const int MenuToggle2x = 2130837566;
			
			// aapt resource value: 0x7f02003f
			public const int notdlgbackground = 2130837567;
			
			// aapt resource value: 0x7f020040
			public const int Photos = 2130837568;
			
			// aapt resource value: 0x7f020041
			public const int Photos2x = 2130837569;
			
			// aapt resource value: 0x7f020042
			public const int pointerleft = 2130837570;
			
			// aapt resource value: 0x7f020043
			public const int pointerright = 2130837571;
			
			// aapt resource value: 0x7f020044
			public const int PunchCard = 2130837572;
			
			// aapt resource value: 0x7f020045
			public const int PunchCard2x = 2130837573;
			
			// aapt resource value: 0x7f020046
			public const int refresh = 2130837574;
			
			// aapt resource value: 0x7f020047
			public const int refresh_32 = 2130837575;
			
			// aapt resource value: 0x7f020048
			public const int right_caret_11x20 = 2130837576;
			
			// aapt resource value: 0x7f020049
			public const int rightarrow = 2130837577;
			
			// aapt resource value: 0x7f02004a
			public const int Sale = 2130837578;
			
			// aapt resource value: 0x7f02004b
			public const int Sale2x = 2130837579;
			
			// aapt resource value: 0x7f02004c
			public const int selectorarrow = 2130837580;
			
			// aapt resource value: 0x7f02004d
			public const int Splash = 2130837581;
			
			// aapt resource value: 0x7f02004e
			public const int splash_rnd = 2130837582;
			
			// aapt resource value: 0x7f02004f
			public const int trash_32 = 2130837583;
			
			// aapt resource value: 0x7f020050
			public const int VideoOverlay = 2130837584;
			
			// aapt resource value: 0x7f020051
			public const int wlocation = 2130837585;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7f0b0000
			public const int adjust_height = 2131427328;
			
			// aapt resource value: 0x7f0b0001
			public const int adjust_width = 2131427329;
			
			// aapt resource value: 0x7f0b0006
			public const int auto = 2131427334;
			
			// aapt resource value: 0x7f0b00fe
			public const int blueDotImg = 2131427582;
			
			// aapt resource value: 0x7f0b0032
			public const int btnAdChoices = 2131427378;
			
			// aapt resource value: 0x7f0b00bd
			public const int btnAddress = 2131427517;
			
			// aapt resource value: 0x7f0b0029
			public const int btnBottomMenuButton = 2131427369;
			
			// aapt resource value: 0x7f0b00ef
			public const int btnBottomSubMenuButton = 2131427567;
			
			// aapt resource value: 0x7f0b010b
			public const int btnCall = 2131427595;
			
			// aapt resource value: 0x7f0b000d
			public const int btnCancel = 2131427341;
			
			// aapt resource value: 0x7f0b012e
			public const int btnCheckUpdate = 2131427630;
			
			// aapt resource value: 0x7f0b010a
			public const int btnClearAll = 2131427594;
			
			// aapt resource value: 0x7f0b006c
			public const int btnCloseYouTubePlayer = 2131427436;
			
			// aapt resource value: 0x7f0b0134
			public const int btnCode = 2131427636;
			
			// aapt resource value: 0x7f0b00bf
			public const int btnContact = 2131427519;
			
			// aapt resource value: 0x7f0b0136
			public const int btnCopyPushToken = 2131427638;
			
			// aapt resource value: 0x7f0b0108
			public const int btnDismissAll = 2131427592;
			
			// aapt resource value: 0x7f0b0121
			public const int btnEmail = 2131427617;
			
			// aapt resource value: 0x7f0b0035
			public const int btnEmailCancel = 2131427381;
			
			// aapt resource value: 0x7f0b0034
			public const int btnEmailContinue = 2131427380;
			
			// aapt resource value: 0x7f0b0135
			public const int btnEnterCode = 2131427637;
			
			// aapt resource value: 0x7f0b001c
			public const int btnFlash = 2131427356;
			
			// aapt resource value: 0x7f0b0106
			public const int btnFollowLink = 2131427590;
			
			// aapt resource value: 0x7f0b00c0
			public const int btnHours = 2131427520;
			
			// aapt resource value: 0x7f0b00be
			public const int btnInfo = 2131427518;
			
			// aapt resource value: 0x7f0b00ab
			public const int btnListView = 2131427499;
			
			// aapt resource value: 0x7f0b0144
			public const int btnMainMenu = 2131427652;
			
			// aapt resource value: 0x7f0b00aa
			public const int btnMapView = 2131427498;
			
			// aapt resource value: 0x7f0b0012
			public const int btnNever = 2131427346;
			
			// aapt resource value: 0x7f0b0011
			public const int btnNo = 2131427345;
			
			// aapt resource value: 0x7f0b000c
			public const int btnOK = 2131427340;
			
			// aapt resource value: 0x7f0b0031
			public const int btnPrivacyPolicy = 2131427377;
			
			// aapt resource value: 0x7f0b0116
			public const int btnRefresh = 2131427606;
			
			// aapt resource value: 0x7f0b006d
			public const int btnRefreshYouTubePlayer = 2131427437;
			
			// aapt resource value: 0x7f0b00a6
			public const int btnSwitchView = 2131427494;
			
			// aapt resource value: 0x7f0b011d
			public const int btnToggleFlash = 2131427613;
			
			// aapt resource value: 0x7f0b0036
			public const int btnTogglePrivacy = 2131427382;
			
			// aapt resource value: 0x7f0b0137
			public const int btnToggleUpdateSpeed = 2131427639;
			
			// aapt resource value: 0x7f0b0153
			public const int btnWhatsNew = 2131427667;
			
			// aapt resource value: 0x7f0b0010
			public const int btnYes = 2131427344;
			
			// aapt resource value: 0x7f0b00fd
			public const int caretImg = 2131427581;
			
			// aapt resource value: 0x7f0b0126
			public const int cbCloserLocations = 2131427622;
			
			// aapt resource value: 0x7f0b0155
			public const int contentFrame = 2131427669;
			
			// aapt resource value: 0x7f0b00cc
			public const int content_frame = 2131427532;
			
			// aapt resource value: 0x7f0b0007
			public const int dark = 2131427335;
			
			// aapt resource value: 0x7f0b00cb
			public const int drawerLayout = 2131427531;
			
			// aapt resource value: 0x7f0b0133
			public const int etCode = 2131427635;
			
			// aapt resource value: 0x7f0b0030
			public const int etEmailAddress = 2131427376;
			
			// aapt resource value: 0x7f0b0039
			public const int etPIN = 2131427385;
			
			// aapt resource value: 0x7f0b0118
			public const int gPunchcards = 2131427608;
			
			// aapt resource value: 0x7f0b0145
			public const int gSpecials = 2131427653;
			
			// aapt resource value: 0x7f0b004e
			public const int hsl = 2131427406;
			
			// aapt resource value: 0x7f0b0075
			public const int ibBack = 2131427445;
			
			// aapt resource value: 0x7f0b0071
			public const int ibClose = 2131427441;
			
			// aapt resource value: 0x7f0b0076
			public const int ibForward = 2131427446;
			
			// aapt resource value: 0x7f0b0072
			public const int ibRefresh = 2131427442;
			
			// aapt resource value: 0x7f0b0003
			public const int icon_only = 2131427331;
			
			// aapt resource value: 0x7f0b0067
			public const int imgBackground = 2131427431;
			
			// aapt resource value: 0x7f0b003e
			public const int ivAddNotification = 2131427390;
			
			// aapt resource value: 0x7f0b0068
			public const int ivBottomMenuButton = 2131427432;
			
			// aapt resource value: 0x7f0b0046
			public const int ivBottomSubMenuButton = 2131427398;
			
			// aapt resource value: 0x7f0b0140
			public const int ivCenteredMenuStar = 2131427648;
			
			// aapt resource value: 0x7f0b00df
			public const int ivCheckmark = 2131427551;
			
			// aapt resource value: 0x7f0b0100
			public const int ivClose = 2131427584;
			
			// aapt resource value: 0x7f0b0024
			public const int ivCouponItemImage = 2131427364;
			
			// aapt resource value: 0x7f0b00c3
			public const int ivCurrentLocation = 2131427523;
			
			// aapt resource value: 0x7f0b00e3
			public const int ivDetailStar = 2131427555;
			
			// aapt resource value: 0x7f0b002c
			public const int ivEmailTitleImage = 2131427372;
			
			// aapt resource value: 0x7f0b00e1
			public const int ivFullSizeImage = 2131427553;
			
			// aapt resource value: 0x7f0b0062
			public const int ivImage = 2131427426;
			
			// aapt resource value: 0x7f0b00b4
			public const int ivMap = 2131427508;
			
			// aapt resource value: 0x7f0b00b6
			public const int ivMapImage = 2131427510;
			
			// aapt resource value: 0x7f0b0050
			public const int ivMenuHelp = 2131427408;
			
			// aapt resource value: 0x7f0b0052
			public const int ivMenuHelpBottom = 2131427410;
			
			// aapt resource value: 0x7f0b00dd
			public const int ivMenuImage = 2131427549;
			
			// aapt resource value: 0x7f0b00ea
			public const int ivMenuItemImage = 2131427562;
			
			// aapt resource value: 0x7f0b00d8
			public const int ivMenuStar = 2131427544;
			
			// aapt resource value: 0x7f0b00f7
			public const int ivModuleImage = 2131427575;
			
			// aapt resource value: 0x7f0b00d2
			public const int ivMore = 2131427538;
			
			// aapt resource value: 0x7f0b00fa
			public const int ivNewFeatures = 2131427578;
			
			// aapt resource value: 0x7f0b0113
			public const int ivPCItemImage = 2131427603;
			
			// aapt resource value: 0x7f0b00e9
			public const int ivRightArrow = 2131427561;
			
			// aapt resource value: 0x7f0b0057
			public const int ivScrollHelpBottom = 2131427415;
			
			// aapt resource value: 0x7f0b0056
			public const int ivScrollHelpTop = 2131427414;
			
			// aapt resource value: 0x7f0b0045
			public const int ivSelectDate = 2131427397;
			
			// aapt resource value: 0x7f0b013c
			public const int ivSpecialImage = 2131427644;
			
			// aapt resource value: 0x7f0b014d
			public const int ivTBImage = 2131427661;
			
			// aapt resource value: 0x7f0b0066
			public const int ivVideoOverlay = 2131427430;
			
			// aapt resource value: 0x7f0b0059
			public const int ivWidgetHelp = 2131427417;
			
			// aapt resource value: 0x7f0b003b
			public const int layoutEventItemDetail = 2131427387;
			
			// aapt resource value: 0x7f0b0008
			public const int light = 2131427336;
			
			// aapt resource value: 0x7f0b0081
			public const int llAmenitiesContainer = 2131427457;
			
			// aapt resource value: 0x7f0b0028
			public const int llBottomBar = 2131427368;
			
			// aapt resource value: 0x7f0b00bc
			public const int llButtonBar = 2131427516;
			
			// aapt resource value: 0x7f0b000f
			public const int llButtons = 2131427343;
			
			// aapt resource value: 0x7f0b0048
			public const int llCalendar = 2131427400;
			
			// aapt resource value: 0x7f0b00b5
			public const int llCaptionArea = 2131427509;
			
			// aapt resource value: 0x7f0b00a2
			public const int llContacts = 2131427490;
			
			// aapt resource value: 0x7f0b004a
			public const int llContainer = 2131427402;
			
			// aapt resource value: 0x7f0b0033
			public const int llEmailButtons = 2131427379;
			
			// aapt resource value: 0x7f0b0074
			public const int llFBContainer = 2131427444;
			
			// aapt resource value: 0x7f0b00eb
			public const int llItemContainer = 2131427563;
			
			// aapt resource value: 0x7f0b00ec
			public const int llLeftButton = 2131427564;
			
			// aapt resource value: 0x7f0b00f9
			public const int llModuleContainer = 2131427577;
			
			// aapt resource value: 0x7f0b00d0
			public const int llMore = 2131427536;
			
			// aapt resource value: 0x7f0b000a
			public const int llNotifySection = 2131427338;
			
			// aapt resource value: 0x7f0b00ee
			public const int llRightButton = 2131427566;
			
			// aapt resource value: 0x7f0b005e
			public const int llScanner = 2131427422;
			
			// aapt resource value: 0x7f0b0120
			public const int llSettingsEmail = 2131427616;
			
			// aapt resource value: 0x7f0b0123
			public const int llSettingsLocation = 2131427619;
			
			// aapt resource value: 0x7f0b012d
			public const int llSettingsUpdate = 2131427629;
			
			// aapt resource value: 0x7f0b0127
			public const int llSettingsVersions = 2131427623;
			
			// aapt resource value: 0x7f0b00e2
			public const int llTopArea = 2131427554;
			
			// aapt resource value: 0x7f0b0027
			public const int llTopBar = 2131427367;
			
			// aapt resource value: 0x7f0b00cf
			public const int llWidgets = 2131427535;
			
			// aapt resource value: 0x7f0b00d3
			public const int lvFlyoutMenu = 2131427539;
			
			// aapt resource value: 0x7f0b00a3
			public const int lvHours = 2131427491;
			
			// aapt resource value: 0x7f0b0061
			public const int lvHtmlItemList = 2131427425;
			
			// aapt resource value: 0x7f0b0069
			public const int lvImages = 2131427433;
			
			// aapt resource value: 0x7f0b0111
			public const int lvItems = 2131427601;
			
			// aapt resource value: 0x7f0b007a
			public const int lvList = 2131427450;
			
			// aapt resource value: 0x7f0b00c9
			public const int lvLocationInfo = 2131427529;
			
			// aapt resource value: 0x7f0b00a8
			public const int lvLocations = 2131427496;
			
			// aapt resource value: 0x7f0b00f1
			public const int lvMenuList = 2131427569;
			
			// aapt resource value: 0x7f0b0109
			public const int lvNotifications = 2131427593;
			
			// aapt resource value: 0x7f0b010c
			public const int lvOrderList = 2131427596;
			
			// aapt resource value: 0x7f0b00f3
			public const int lvSubMenuList = 2131427571;
			
			// aapt resource value: 0x7f0b00fb
			public const int lvTextLayout = 2131427579;
			
			// aapt resource value: 0x7f0b00f6
			public const int moduleTitleArea = 2131427574;
			
			// aapt resource value: 0x7f0b00d4
			public const int newFeatures = 2131427540;
			
			// aapt resource value: 0x7f0b0002
			public const int none = 2131427330;
			
			// aapt resource value: 0x7f0b0065
			public const int pbWait = 2131427429;
			
			// aapt resource value: 0x7f0b004b
			public const int pnlEventID = 2131427403;
			
			// aapt resource value: 0x7f0b006f
			public const int pnlImages = 2131427439;
			
			// aapt resource value: 0x7f0b0119
			public const int pnlPINType = 2131427609;
			
			// aapt resource value: 0x7f0b0146
			public const int pnlSpecials = 2131427654;
			
			// aapt resource value: 0x7f0b0147
			public const int pnlSubSpecials = 2131427655;
			
			// aapt resource value: 0x7f0b014a
			public const int progContainer = 2131427658;
			
			// aapt resource value: 0x7f0b014c
			public const int progressBar1 = 2131427660;
			
			// aapt resource value: 0x7f0b014f
			public const int rlBBtnBar = 2131427663;
			
			// aapt resource value: 0x7f0b0044
			public const int rlBottomBar = 2131427396;
			
			// aapt resource value: 0x7f0b00dc
			public const int rlBottomSection = 2131427548;
			
			// aapt resource value: 0x7f0b001b
			public const int rlButtons = 2131427355;
			
			// aapt resource value: 0x7f0b013d
			public const int rlCenteredLayout = 2131427645;
			
			// aapt resource value: 0x7f0b013f
			public const int rlCenteredTitleLayout = 2131427647;
			
			// aapt resource value: 0x7f0b0132
			public const int rlCodeMask = 2131427634;
			
			// aapt resource value: 0x7f0b002e
			public const int rlContainer = 2131427374;
			
			// aapt resource value: 0x7f0b00c1
			public const int rlCurrentLocation = 2131427521;
			
			// aapt resource value: 0x7f0b002b
			public const int rlEmailTitle = 2131427371;
			
			// aapt resource value: 0x7f0b0047
			public const int rlEventContainer = 2131427399;
			
			// aapt resource value: 0x7f0b005f
			public const int rlHtmlItems = 2131427423;
			
			// aapt resource value: 0x7f0b00fc
			public const int rlImageContainer = 2131427580;
			
			// aapt resource value: 0x7f0b013b
			public const int rlImageSection = 2131427643;
			
			// aapt resource value: 0x7f0b0073
			public const int rlIntBBtnBar = 2131427443;
			
			// aapt resource value: 0x7f0b0070
			public const int rlIntBTopBar = 2131427440;
			
			// aapt resource value: 0x7f0b00c8
			public const int rlLocationInfo = 2131427528;
			
			// aapt resource value: 0x7f0b0125
			public const int rlLocationWarning = 2131427621;
			
			// aapt resource value: 0x7f0b00c7
			public const int rlMapArea = 2131427527;
			
			// aapt resource value: 0x7f0b00b3
			public const int rlMapLayout = 2131427507;
			
			// aapt resource value: 0x7f0b004f
			public const int rlMenuHelp = 2131427407;
			
			// aapt resource value: 0x7f0b00e0
			public const int rlMenuItemLayout = 2131427552;
			
			// aapt resource value: 0x7f0b00e7
			public const int rlMenuItemRoot = 2131427559;
			
			// aapt resource value: 0x7f0b00f0
			public const int rlMenuListMask = 2131427568;
			
			// aapt resource value: 0x7f0b00f5
			public const int rlModuleItemRoot = 2131427573;
			
			// aapt resource value: 0x7f0b0105
			public const int rlNotBottom = 2131427589;
			
			// aapt resource value: 0x7f0b0009
			public const int rlRoot = 2131427337;
			
			// aapt resource value: 0x7f0b0054
			public const int rlScrollHelp = 2131427412;
			
			// aapt resource value: 0x7f0b00c4
			public const int rlSpecificLocation = 2131427524;
			
			// aapt resource value: 0x7f0b00f2
			public const int rlSubMenuListMask = 2131427570;
			
			// aapt resource value: 0x7f0b003c
			public const int rlTitleArea = 2131427388;
			
			// aapt resource value: 0x7f0b013a
			public const int rlTitleLayout = 2131427642;
			
			// aapt resource value: 0x7f0b00d7
			public const int rlTopSection = 2131427543;
			
			// aapt resource value: 0x7f0b0058
			public const int rlWidgetHelp = 2131427416;
			
			// aapt resource value: 0x7f0b006a
			public const int rlYouTube = 2131427434;
			
			// aapt resource value: 0x7f0b006b
			public const int rlYouTubeControlBar = 2131427435;
			
			// aapt resource value: 0x7f0b011e
			public const int rootLayout = 2131427614;
			
			// aapt resource value: 0x7f0b0049
			public const int scrollView = 2131427401;
			
			// aapt resource value: 0x7f0b0107
			public const int spacer = 2131427591;
			
			// aapt resource value: 0x7f0b000b
			public const int spnNotifyTime = 2131427339;
			
			// aapt resource value: 0x7f0b0004
			public const int standard = 2131427332;
			
			// aapt resource value: 0x7f0b00ce
			public const int svContent = 2131427534;
			
			// aapt resource value: 0x7f0b011f
			public const int svSettings = 2131427615;
			
			// aapt resource value: 0x7f0b014b
			public const int textView1 = 2131427659;
			
			// aapt resource value: 0x7f0b005b
			public const int tv = 2131427419;
			
			// aapt resource value: 0x7f0b00ad
			public const int tvAddress = 2131427501;
			
			// aapt resource value: 0x7f0b00b0
			public const int tvAddress1 = 2131427504;
			
			// aapt resource value: 0x7f0b0087
			public const int tvAgeLevelPreference = 2131427463;
			
			// aapt resource value: 0x7f0b0086
			public const int tvAgeLevelPreferenceTitle = 2131427462;
			
			// aapt resource value: 0x7f0b00c6
			public const int tvAnotherLocation = 2131427526;
			
			// aapt resource value: 0x7f0b0128
			public const int tvAppVersion = 2131427624;
			
			// aapt resource value: 0x7f0b0017
			public const int tvAutoScan = 2131427351;
			
			// aapt resource value: 0x7f0b011c
			public const int tvBottomInstruction = 2131427612;
			
			// aapt resource value: 0x7f0b012c
			public const int tvBuildInfo = 2131427628;
			
			// aapt resource value: 0x7f0b0077
			public const int tvCaption = 2131427447;
			
			// aapt resource value: 0x7f0b00b7
			public const int tvCaptionText = 2131427511;
			
			// aapt resource value: 0x7f0b0038
			public const int tvCashier = 2131427384;
			
			// aapt resource value: 0x7f0b0095
			public const int tvCateringAvailable = 2131427477;
			
			// aapt resource value: 0x7f0b0094
			public const int tvCateringAvailableTitle = 2131427476;
			
			// aapt resource value: 0x7f0b013e
			public const int tvCenteredPrice = 2131427646;
			
			// aapt resource value: 0x7f0b0142
			public const int tvCenteredTime = 2131427650;
			
			// aapt resource value: 0x7f0b0141
			public const int tvCenteredTitle = 2131427649;
			
			// aapt resource value: 0x7f0b00af
			public const int tvCityState = 2131427503;
			
			// aapt resource value: 0x7f0b00b1
			public const int tvCityStateZip = 2131427505;
			
			// aapt resource value: 0x7f0b0023
			public const int tvContactEmail = 2131427363;
			
			// aapt resource value: 0x7f0b0021
			public const int tvContactName = 2131427361;
			
			// aapt resource value: 0x7f0b0022
			public const int tvContactPhone = 2131427362;
			
			// aapt resource value: 0x7f0b0020
			public const int tvContactTitle = 2131427360;
			
			// aapt resource value: 0x7f0b0026
			public const int tvCouponItemDesc = 2131427366;
			
			// aapt resource value: 0x7f0b0025
			public const int tvCouponItemName = 2131427365;
			
			// aapt resource value: 0x7f0b012f
			public const int tvCurrentContentVersion = 2131427631;
			
			// aapt resource value: 0x7f0b00c2
			public const int tvCurrentLocation = 2131427522;
			
			// aapt resource value: 0x7f0b0131
			public const int tvDataOverride = 2131427633;
			
			// aapt resource value: 0x7f0b001d
			public const int tvDate = 2131427357;
			
			// aapt resource value: 0x7f0b003d
			public const int tvDateTime = 2131427389;
			
			// aapt resource value: 0x7f0b008f
			public const int tvDeliveryAvailable = 2131427471;
			
			// aapt resource value: 0x7f0b008e
			public const int tvDeliveryAvailableTitle = 2131427470;
			
			// aapt resource value: 0x7f0b0042
			public const int tvDesc = 2131427394;
			
			// aapt resource value: 0x7f0b003a
			public const int tvDescription = 2131427386;
			
			// aapt resource value: 0x7f0b00b2
			public const int tvDirections = 2131427506;
			
			// aapt resource value: 0x7f0b0149
			public const int tvDisplayType = 2131427657;
			
			// aapt resource value: 0x7f0b00ac
			public const int tvDistance = 2131427500;
			
			// aapt resource value: 0x7f0b0083
			public const int tvDressCode = 2131427459;
			
			// aapt resource value: 0x7f0b0082
			public const int tvDressCodeTitle = 2131427458;
			
			// aapt resource value: 0x7f0b0122
			public const int tvEmail = 2131427618;
			
			// aapt resource value: 0x7f0b002f
			public const int tvEmailDesc = 2131427375;
			
			// aapt resource value: 0x7f0b002d
			public const int tvEmailTitleText = 2131427373;
			
			// aapt resource value: 0x7f0b0037
			public const int tvEnterPIN = 2131427383;
			
			// aapt resource value: 0x7f0b00e4
			public const int tvFSMenuItemName = 2131427556;
			
			// aapt resource value: 0x7f0b00e5
			public const int tvFSMenuItemPrice = 2131427557;
			
			// aapt resource value: 0x7f0b010e
			public const int tvItem = 2131427598;
			
			// aapt resource value: 0x7f0b00ba
			public const int tvItemAddress1 = 2131427514;
			
			// aapt resource value: 0x7f0b00bb
			public const int tvItemCityStateZip = 2131427515;
			
			// aapt resource value: 0x7f0b00b9
			public const int tvItemTitle = 2131427513;
			
			// aapt resource value: 0x7f0b0130
			public const int tvLastUpdateDate = 2131427632;
			
			// aapt resource value: 0x7f0b012a
			public const int tvLayoutName = 2131427626;
			
			// aapt resource value: 0x7f0b0060
			public const int tvListHeader = 2131427424;
			
			// aapt resource value: 0x7f0b007d
			public const int tvLocAddrInfoAddress1 = 2131427453;
			
			// aapt resource value: 0x7f0b007e
			public const int tvLocAddrInfoCityStateZip = 2131427454;
			
			// aapt resource value: 0x7f0b0080
			public const int tvLocAddrInfoDirFromHere = 2131427456;
			
			// aapt resource value: 0x7f0b007f
			public const int tvLocAddrInfoDirToHere = 2131427455;
			
			// aapt resource value: 0x7f0b007c
			public const int tvLocAddrInfoTitle = 2131427452;
			
			// aapt resource value: 0x7f0b009e
			public const int tvLocContactFaxNumber = 2131427486;
			
			// aapt resource value: 0x7f0b009d
			public const int tvLocContactFaxTitle = 2131427485;
			
			// aapt resource value: 0x7f0b009b
			public const int tvLocContactPhoneNumber = 2131427483;
			
			// aapt resource value: 0x7f0b009a
			public const int tvLocContactPhoneTitle = 2131427482;
			
			// aapt resource value: 0x7f0b00a0
			public const int tvLocContactWebTitle = 2131427488;
			
			// aapt resource value: 0x7f0b00a1
			public const int tvLocContactWebsite = 2131427489;
			
			// aapt resource value: 0x7f0b00a4
			public const int tvLocHoursDay = 2131427492;
			
			// aapt resource value: 0x7f0b00a5
			public const int tvLocHoursTimes = 2131427493;
			
			// aapt resource value: 0x7f0b0104
			public const int tvLocation = 2131427588;
			
			// aapt resource value: 0x7f0b0124
			public const int tvLocationHeader = 2131427620;
			
			// aapt resource value: 0x7f0b00a9
			public const int tvMapStatus = 2131427497;
			
			// aapt resource value: 0x7f0b008b
			public const int tvMaxGroupSize = 2131427467;
			
			// aapt resource value: 0x7f0b008a
			public const int tvMaxGroupSizeTitle = 2131427466;
			
			// aapt resource value: 0x7f0b00d6
			public const int tvMenuHeaderDesc = 2131427542;
			
			// aapt resource value: 0x7f0b0051
			public const int tvMenuHelp = 2131427409;
			
			// aapt resource value: 0x7f0b0053
			public const int tvMenuHelpBottom = 2131427411;
			
			// aapt resource value: 0x7f0b00db
			public const int tvMenuItemDesc = 2131427547;
			
			// aapt resource value: 0x7f0b00d5
			public const int tvMenuItemHeader = 2131427541;
			
			// aapt resource value: 0x7f0b00da
			public const int tvMenuItemName = 2131427546;
			
			// aapt resource value: 0x7f0b00d9
			public const int tvMenuItemPrice = 2131427545;
			
			// aapt resource value: 0x7f0b00de
			public const int tvMenuName = 2131427550;
			
			// aapt resource value: 0x7f0b00e8
			public const int tvMenuTitle = 2131427560;
			
			// aapt resource value: 0x7f0b000e
			public const int tvMessage = 2131427342;
			
			// aapt resource value: 0x7f0b00d1
			public const int tvMore = 2131427537;
			
			// aapt resource value: 0x7f0b0110
			public const int tvMoreItems = 2131427600;
			
			// aapt resource value: 0x7f0b010f
			public const int tvNoItems = 2131427599;
			
			// aapt resource value: 0x7f0b0115
			public const int tvPCItemDesc = 2131427605;
			
			// aapt resource value: 0x7f0b0114
			public const int tvPCItemName = 2131427604;
			
			// aapt resource value: 0x7f0b0085
			public const int tvParking = 2131427461;
			
			// aapt resource value: 0x7f0b0084
			public const int tvParkingTitle = 2131427460;
			
			// aapt resource value: 0x7f0b0097
			public const int tvPetsAllowed = 2131427479;
			
			// aapt resource value: 0x7f0b0096
			public const int tvPetsAllowedTitle = 2131427478;
			
			// aapt resource value: 0x7f0b00ae
			public const int tvPhone = 2131427502;
			
			// aapt resource value: 0x7f0b0018
			public const int tvPlaceCode = 2131427352;
			
			// aapt resource value: 0x7f0b00ff
			public const int tvPostDate = 2131427583;
			
			// aapt resource value: 0x7f0b010d
			public const int tvPrice = 2131427597;
			
			// aapt resource value: 0x7f0b0093
			public const int tvReservationsAvailable = 2131427475;
			
			// aapt resource value: 0x7f0b0092
			public const int tvReservationsAvailableTitle = 2131427474;
			
			// aapt resource value: 0x7f0b0016
			public const int tvScan = 2131427350;
			
			// aapt resource value: 0x7f0b012b
			public const int tvScreenInfo = 2131427627;
			
			// aapt resource value: 0x7f0b0055
			public const int tvScrollHelp = 2131427413;
			
			// aapt resource value: 0x7f0b0089
			public const int tvSeatingQuantity = 2131427465;
			
			// aapt resource value: 0x7f0b0088
			public const int tvSeatingQuantityTitle = 2131427464;
			
			// aapt resource value: 0x7f0b0041
			public const int tvSeeAll = 2131427393;
			
			// aapt resource value: 0x7f0b0103
			public const int tvSeenDate = 2131427587;
			
			// aapt resource value: 0x7f0b0043
			public const int tvSelectedDate = 2131427395;
			
			// aapt resource value: 0x7f0b0101
			public const int tvSendDate = 2131427585;
			
			// aapt resource value: 0x7f0b008d
			public const int tvSmokingAllowed = 2131427469;
			
			// aapt resource value: 0x7f0b008c
			public const int tvSmokingAllowedTitle = 2131427468;
			
			// aapt resource value: 0x7f0b014e
			public const int tvTBText = 2131427662;
			
			// aapt resource value: 0x7f0b0091
			public const int tvTakeoutAvailable = 2131427473;
			
			// aapt resource value: 0x7f0b0090
			public const int tvTakeoutAvailableTitle = 2131427472;
			
			// aapt resource value: 0x7f0b0129
			public const int tvTemplateVersion = 2131427625;
			
			// aapt resource value: 0x7f0b0139
			public const int tvTime = 2131427641;
			
			// aapt resource value: 0x7f0b003f
			public const int tvTitle = 2131427391;
			
			// aapt resource value: 0x7f0b011b
			public const int tvTopInstruction = 2131427611;
			
			// aapt resource value: 0x7f0b001a
			public const int tvUseFlash = 2131427354;
			
			// aapt resource value: 0x7f0b00c5
			public const int tvUseLocation = 2131427525;
			
			// aapt resource value: 0x7f0b0152
			public const int tvWhatsNewTitle = 2131427666;
			
			// aapt resource value: 0x7f0b0099
			public const int tvWheelchairAccessable = 2131427481;
			
			// aapt resource value: 0x7f0b0098
			public const int tvWheelchairAccessableTitle = 2131427480;
			
			// aapt resource value: 0x7f0b005a
			public const int tvWidgetHelp = 2131427418;
			
			// aapt resource value: 0x7f0b00b8
			public const int vBottom = 2131427512;
			
			// aapt resource value: 0x7f0b0019
			public const int vBottomBar = 2131427353;
			
			// aapt resource value: 0x7f0b00ca
			public const int vDarkness = 2131427530;
			
			// aapt resource value: 0x7f0b001e
			public const int vDateIcon = 2131427358;
			
			// aapt resource value: 0x7f0b00ed
			public const int vDivider = 2131427565;
			
			// aapt resource value: 0x7f0b0013
			public const int vLeftBar = 2131427347;
			
			// aapt resource value: 0x7f0b009c
			public const int vLocSep = 2131427484;
			
			// aapt resource value: 0x7f0b009f
			public const int vLocSep2 = 2131427487;
			
			// aapt resource value: 0x7f0b001f
			public const int vPersonSep = 2131427359;
			
			// aapt resource value: 0x7f0b0014
			public const int vRightBar = 2131427348;
			
			// aapt resource value: 0x7f0b00f8
			public const int vSep = 2131427576;
			
			// aapt resource value: 0x7f0b0015
			public const int vTopBar = 2131427349;
			
			// aapt resource value: 0x7f0b0117
			public const int vpiIndicator = 2131427607;
			
			// aapt resource value: 0x7f0b0064
			public const int wiImage = 2131427428;
			
			// aapt resource value: 0x7f0b0005
			public const int wide = 2131427333;
			
			// aapt resource value: 0x7f0b0079
			public const int wvBody = 2131427449;
			
			// aapt resource value: 0x7f0b0143
			public const int wvCenteredDesc = 2131427651;
			
			// aapt resource value: 0x7f0b0063
			public const int wvContent = 2131427427;
			
			// aapt resource value: 0x7f0b002a
			public const int wvCoupons = 2131427370;
			
			// aapt resource value: 0x7f0b0138
			public const int wvDesc = 2131427640;
			
			// aapt resource value: 0x7f0b0040
			public const int wvEventDescription = 2131427392;
			
			// aapt resource value: 0x7f0b004c
			public const int wvEventLinkViewer = 2131427404;
			
			// aapt resource value: 0x7f0b004d
			public const int wvFBLogin = 2131427405;
			
			// aapt resource value: 0x7f0b00e6
			public const int wvFSMenuItemDescription = 2131427558;
			
			// aapt resource value: 0x7f0b005c
			public const int wvHtmlViewer = 2131427420;
			
			// aapt resource value: 0x7f0b0078
			public const int wvIntBrowser = 2131427448;
			
			// aapt resource value: 0x7f0b005d
			public const int wvLinkViewer = 2131427421;
			
			// aapt resource value: 0x7f0b007b
			public const int wvList = 2131427451;
			
			// aapt resource value: 0x7f0b00a7
			public const int wvMap = 2131427495;
			
			// aapt resource value: 0x7f0b00f4
			public const int wvMenuLinkViewer = 2131427572;
			
			// aapt resource value: 0x7f0b0102
			public const int wvMessage = 2131427586;
			
			// aapt resource value: 0x7f0b011a
			public const int wvPCLinkViewer = 2131427610;
			
			// aapt resource value: 0x7f0b0112
			public const int wvPunchcard = 2131427602;
			
			// aapt resource value: 0x7f0b0148
			public const int wvSpecialLinkViewer = 2131427656;
			
			// aapt resource value: 0x7f0b00cd
			public const int wvTitle = 2131427533;
			
			// aapt resource value: 0x7f0b0150
			public const int wvViewer = 2131427664;
			
			// aapt resource value: 0x7f0b0151
			public const int wvWebView = 2131427665;
			
			// aapt resource value: 0x7f0b0154
			public const int wvWhatsNew = 2131427668;
			
			// aapt resource value: 0x7f0b006e
			public const int wvYouTubePlayer = 2131427438;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Integer {
			
			// aapt resource value: 0x7f080000
			public const int google_play_services_version = 2131230720;
			
			static Integer() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f030000
			public const int AddEventDetails = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int AskLocationChange = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int BarcodeOverlay = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int CalenderItem = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int ContactInfoLayout = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int CouponModuleLayout = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int Coupons = 2130903046;
			
			// aapt resource value: 0x7f030007
			public const int Email = 2130903047;
			
			// aapt resource value: 0x7f030008
			public const int EnterPINLayout = 2130903048;
			
			// aapt resource value: 0x7f030009
			public const int EventHeaderLayout = 2130903049;
			
			// aapt resource value: 0x7f03000a
			public const int EventItemDetailLayout = 2130903050;
			
			// aapt resource value: 0x7f03000b
			public const int EventItemLayout = 2130903051;
			
			// aapt resource value: 0x7f03000c
			public const int EventModuleLayout = 2130903052;
			
			// aapt resource value: 0x7f03000d
			public const int Events = 2130903053;
			
			// aapt resource value: 0x7f03000e
			public const int FBLogin = 2130903054;
			
			// aapt resource value: 0x7f03000f
			public const int HelpLayout = 2130903055;
			
			// aapt resource value: 0x7f030010
			public const int HtmlListItemLayout = 2130903056;
			
			// aapt resource value: 0x7f030011
			public const int HtmlModule = 2130903057;
			
			// aapt resource value: 0x7f030012
			public const int HtmlWidgetModuleLayout = 2130903058;
			
			// aapt resource value: 0x7f030013
			public const int ImageItemLayout = 2130903059;
			
			// aapt resource value: 0x7f030014
			public const int Images = 2130903060;
			
			// aapt resource value: 0x7f030015
			public const int in_from_bottom = 2130903061;
			
			// aapt resource value: 0x7f030016
			public const int int_browser = 2130903062;
			
			// aapt resource value: 0x7f030017
			public const int ListItemLayout = 2130903063;
			
			// aapt resource value: 0x7f030018
			public const int ListModuleItemLayout = 2130903064;
			
			// aapt resource value: 0x7f030019
			public const int ListModuleLayout = 2130903065;
			
			// aapt resource value: 0x7f03001a
			public const int Lists = 2130903066;
			
			// aapt resource value: 0x7f03001b
			public const int LocationAddressInfo = 2130903067;
			
			// aapt resource value: 0x7f03001c
			public const int LocationAmenitiesInfo = 2130903068;
			
			// aapt resource value: 0x7f03001d
			public const int LocationContactInfo = 2130903069;
			
			// aapt resource value: 0x7f03001e
			public const int LocationHoursInfo = 2130903070;
			
			// aapt resource value: 0x7f03001f
			public const int LocationHoursInfoItem = 2130903071;
			
			// aapt resource value: 0x7f030020
			public const int LocationMap = 2130903072;
			
			// aapt resource value: 0x7f030021
			public const int LocationMapItem = 2130903073;
			
			// aapt resource value: 0x7f030022
			public const int LocationModuleLayout = 2130903074;
			
			// aapt resource value: 0x7f030023
			public const int LocationPopup = 2130903075;
			
			// aapt resource value: 0x7f030024
			public const int LocationPopupItem = 2130903076;
			
			// aapt resource value: 0x7f030025
			public const int Locations = 2130903077;
			
			// aapt resource value: 0x7f030026
			public const int Main = 2130903078;
			
			// aapt resource value: 0x7f030027
			public const int MenuAdapterItem = 2130903079;
			
			// aapt resource value: 0x7f030028
			public const int MenuBottomMenuItem = 2130903080;
			
			// aapt resource value: 0x7f030029
			public const int MenuItemDetailLayout = 2130903081;
			
			// aapt resource value: 0x7f03002a
			public const int MenuItemLayout = 2130903082;
			
			// aapt resource value: 0x7f03002b
			public const int MenuModuleLayout = 2130903083;
			
			// aapt resource value: 0x7f03002c
			public const int Menus = 2130903084;
			
			// aapt resource value: 0x7f03002d
			public const int ModuleLayout = 2130903085;
			
			// aapt resource value: 0x7f03002e
			public const int NewFeatureLayout = 2130903086;
			
			// aapt resource value: 0x7f03002f
			public const int NotificationAdapterItem = 2130903087;
			
			// aapt resource value: 0x7f030030
			public const int NotificationDetail = 2130903088;
			
			// aapt resource value: 0x7f030031
			public const int Notifications = 2130903089;
			
			// aapt resource value: 0x7f030032
			public const int OrderList = 2130903090;
			
			// aapt resource value: 0x7f030033
			public const int OrderListModuleItemLayout = 2130903091;
			
			// aapt resource value: 0x7f030034
			public const int OrderListModuleLayout = 2130903092;
			
			// aapt resource value: 0x7f030035
			public const int out_to_bottom = 2130903093;
			
			// aapt resource value: 0x7f030036
			public const int ProductAdapterItem = 2130903094;
			
			// aapt resource value: 0x7f030037
			public const int Products = 2130903095;
			
			// aapt resource value: 0x7f030038
			public const int ProductsModuleLayout = 2130903096;
			
			// aapt resource value: 0x7f030039
			public const int PunchcardItemLayout = 2130903097;
			
			// aapt resource value: 0x7f03003a
			public const int PunchcardModuleLayout = 2130903098;
			
			// aapt resource value: 0x7f03003b
			public const int Punchcards = 2130903099;
			
			// aapt resource value: 0x7f03003c
			public const int ScannerOverlay = 2130903100;
			
			// aapt resource value: 0x7f03003d
			public const int ServiceAdapterItem = 2130903101;
			
			// aapt resource value: 0x7f03003e
			public const int Services = 2130903102;
			
			// aapt resource value: 0x7f03003f
			public const int ServicesModuleLayout = 2130903103;
			
			// aapt resource value: 0x7f030040
			public const int Settings = 2130903104;
			
			// aapt resource value: 0x7f030041
			public const int SpecialItemLayout = 2130903105;
			
			// aapt resource value: 0x7f030042
			public const int Specials = 2130903106;
			
			// aapt resource value: 0x7f030043
			public const int SpecialsModuleLayout = 2130903107;
			
			// aapt resource value: 0x7f030044
			public const int Splash = 2130903108;
			
			// aapt resource value: 0x7f030045
			public const int TopBar = 2130903109;
			
			// aapt resource value: 0x7f030046
			public const int UrlLayout = 2130903110;
			
			// aapt resource value: 0x7f030047
			public const int UrlWidgetModuleLayout = 2130903111;
			
			// aapt resource value: 0x7f030048
			public const int WebsiteViewer = 2130903112;
			
			// aapt resource value: 0x7f030049
			public const int WhatsNewPopup = 2130903113;
			
			// aapt resource value: 0x7f03004a
			public const int WidgetLayout = 2130903114;
			
			// aapt resource value: 0x7f03004b
			public const int zxingscanneractivitylayout = 2130903115;
			
			// aapt resource value: 0x7f03004c
			public const int zxingscannerfragmentlayout = 2130903116;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class String {
			
			// aapt resource value: 0x7f070013
			public const int App_Name = 2131165203;
			
			// aapt resource value: 0x7f070012
			public const int ApplicationName = 2131165202;
			
			// aapt resource value: 0x7f070011
			public const int Hello = 2131165201;
			
			// aapt resource value: 0x7f070000
			public const int common_google_play_services_enable_button = 2131165184;
			
			// aapt resource value: 0x7f070001
			public const int common_google_play_services_enable_text = 2131165185;
			
			// aapt resource value: 0x7f070002
			public const int common_google_play_services_enable_title = 2131165186;
			
			// aapt resource value: 0x7f070003
			public const int common_google_play_services_install_button = 2131165187;
			
			// aapt resource value: 0x7f070004
			public const int common_google_play_services_install_text = 2131165188;
			
			// aapt resource value: 0x7f070005
			public const int common_google_play_services_install_title = 2131165189;
			
			// aapt resource value: 0x7f070006
			public const int common_google_play_services_notification_ticker = 2131165190;
			
			// aapt resource value: 0x7f070010
			public const int common_google_play_services_unknown_issue = 2131165200;
			
			// aapt resource value: 0x7f070007
			public const int common_google_play_services_unsupported_text = 2131165191;
			
			// aapt resource value: 0x7f070008
			public const int common_google_play_services_update_button = 2131165192;
			
			// aapt resource value: 0x7f070009
			public const int common_google_play_services_update_text = 2131165193;
			
			// aapt resource value: 0x7f07000a
			public const int common_google_play_services_update_title = 2131165194;
			
			// aapt resource value: 0x7f07000b
			public const int common_google_play_services_updating_text = 2131165195;
			
			// aapt resource value: 0x7f07000c
			public const int common_google_play_services_wear_update_text = 2131165196;
			
			// aapt resource value: 0x7f07000d
			public const int common_open_on_phone = 2131165197;
			
			// aapt resource value: 0x7f07000e
			public const int common_signin_button_text = 2131165198;
			
			// aapt resource value: 0x7f07000f
			public const int common_signin_button_text_long = 2131165199;
			
			// aapt resource value: 0x7f070019
			public const int default_web_client_id = 2131165209;
			
			// aapt resource value: 0x7f070017
			public const int firebase_database_url = 2131165207;
			
			// aapt resource value: 0x7f070016
			public const int gcm_defaultSenderId = 2131165206;
			
			// aapt resource value: 0x7f07001b
			public const int google_api_key = 2131165211;
			
			// aapt resource value: 0x7f07001a
			public const int google_app_id = 2131165210;
			
			// aapt resource value: 0x7f070018
			public const int google_storage_bucket = 2131165208;
			
			// aapt resource value: 0x7f070015
			public const int locationMsg = 2131165205;
			
			// aapt resource value: 0x7f070014
			public const int teststring = 2131165204;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public partial class Style {
			
			// aapt resource value: 0x7f0a0000
			public const int Theme_Splash = 2131361792;
			
			// aapt resource value: 0x7f0a0001
			public const int TransparentDialog = 2131361793;
			
			// aapt resource value: 0x7f0a0002
			public const int intBrowserStyle = 2131361794;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
		
		public partial class Xml {
			
			// aapt resource value: 0x7f050000
			public const int analytics = 2131034112;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
		
		public partial class Styleable {
			
			public static int[] LoadingImageView = new int[] {
					2130771968,
					2130771969,
					2130771970};
			
			// aapt resource value: 2
			public const int LoadingImageView_circleCrop = 2;
			
			// aapt resource value: 1
			public const int LoadingImageView_imageAspectRatio = 1;
			
			// aapt resource value: 0
			public const int LoadingImageView_imageAspectRatioAdjust = 0;
			
			public static int[] SignInButton = new int[] {
					2130771971,
					2130771972,
					2130771973};
			
			// aapt resource value: 0
			public const int SignInButton_buttonSize = 0;
			
			// aapt resource value: 1
			public const int SignInButton_colorScheme = 1;
			
			// aapt resource value: 2
			public const int SignInButton_scopeUris = 2;
			
			public static int[] WebImage = new int[] {
					2130771974};
			
			// aapt resource value: 0
			public const int WebImage_url = 0;
			
			static Styleable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Styleable() {
			}
		}
	}
}
#pragma warning restore 1591
