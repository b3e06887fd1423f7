/*
 * Declares an info-section enum and integer codes 991 to 999 naming app modules.
 */
namespace folio_android.Activities {
	enum CurrentInfo { Address,Info, Contact,  Hours}

	public enum ModuleReturnID {
		Specials = 993,
		Menus = 994,
		OrderList = 995,
		Settings = 996,
		Coupons = 997,
		Punchcards = 998,
		Locations = 999,
		Notifications = 992,
		LocationMap = 991,
	}
}
