/*
 * Maps module type strings to drawable icons and finds modules, either in the loaded content's
 * shell sections or among card views already added to a layout. A card is recognised by a string
 * Tag of the form "type~id", and its module view is the first child of the card's
 * widget_container. Type matching is case-insensitive only for icons; the other lookups compare
 * exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Graphics;

using Cyvetix.Folio;
using Cyvetix.Folio.Api;

using Norralor.Models;

using Cymetra;

using folio_android.Controls;
using folio_android.Widgets;

using Android.Util;

// Looks up modules of a particular type within the application model
// and among the card views of a layout
namespace folio_android.Utility
{
	class ModuleHelper
	{
		/// <summary>
		/// Several types share an icon: va-html and va-url; va-lists and orderlist; and va-coupons,
		/// va-products and va-services. Any other type returns -1.
		/// </summary>
		public static int GetIconIDForModule(string sType)
		{
			string sTypeLower = sType.ToLower();
			if(sTypeLower.Equals("va-menu"))
			{
				return Resource.Drawable.moduleicon_menu;
			}
			else if(sTypeLower.Equals("va-events"))
			{
				return Resource.Drawable.moduleicon_events;
			}
			else if(sTypeLower.Equals("va-locations"))
			{
				return Resource.Drawable.moduleicon_locations;
			}
			else if(sTypeLower.Equals("va-specials"))
			{
				return Resource.Drawable.moduleicon_specials;
			}
			else if(sTypeLower.Equals("va-coupons"))
			{
				return Resource.Drawable.moduleicon_coupons;
			}
			else if(sTypeLower.Equals("va-punchcards"))
			{
				return Resource.Drawable.moduleicon_punchcards;
			}
			else if(sTypeLower.Equals("va-images"))
			{
				return Resource.Drawable.moduleicon_images;
			}
			else if(sTypeLower.Equals("va-lists"))
			{
				return Resource.Drawable.moduleicon_lists;
			}
			else if(sTypeLower.Equals("va-html"))
			{
				return Resource.Drawable.moduleicon_html;
			}
			else if(sTypeLower.Equals("va-url"))
			{
				return Resource.Drawable.moduleicon_html;
			}
            else if (sTypeLower.Equals("orderlist"))
            {
                return Resource.Drawable.moduleicon_lists;
            }
            else if (sTypeLower.Equals("va-products"))
            {
                return Resource.Drawable.moduleicon_coupons;
            }
            else if (sTypeLower.Equals("va-services"))
			{
				return Resource.Drawable.moduleicon_coupons;
			}

			return -1;
		}

		public static List<Module> FindModulesByType(string sType)
		{
			List<Module> modules = new List<Module>();

			// Sections are sorted by Order, so results follow section order and then module order
			// within each section.
			foreach (Cyvetix.Folio.Api.Section section in AppManager.Content.Shell.Sections.OrderBy(o=>o.Order).ToList())
			{
				foreach(Cyvetix.Folio.Api.Module module in section.Modules)
				{
					if (module.Type.Equals(sType))
					{
						modules.Add(module);
					}
				}
			}

			return modules;
		}

		public static List<GenericModule> FindLayoutModulesByType(ViewGroup vgWidgets, string sType)
		{
			List<GenericModule> modules = new List<GenericModule>();

			for (int i = 0; i < vgWidgets.ChildCount; i++)
			{
				View child = vgWidgets.GetChildAt(i);

				if(child.Tag != null)
				{
					// A non-string Tag throws on this cast; splitting "menu~12" yields the type
					// "menu".
					var tagParts = ((string)child.Tag).Split('~');
					string sCardType = tagParts[0];
					if (sCardType != null && sCardType.Equals(sType))
					{
						LinearLayout llMain = child.FindViewById<LinearLayout>(Resource.Id.widget_container);

						// Cards whose container is still empty are skipped.
						if (llMain.ChildCount > 0)
						{
							GenericModule view = (GenericModule)llMain.GetChildAt(0);
							modules.Add(view);
						}
					}
				}
			}

			return modules;
		}

		public static GenericModule FindLayoutModuleByID(ViewGroup llWidgets, string sModuleID)
		{
			for (int i = 0; i < llWidgets.ChildCount; i++)
			{
				View child = llWidgets.GetChildAt(i);
				string sTag = (string)child.Tag;
				if (sTag != null)
				{
					var tagParts = sTag.Split('~');
					// Only tags with exactly one '~' qualify, so "html~42" matches ID "42" while a
					// tag with no ID part is ignored.
					if(tagParts != null && tagParts.Length == 2)
					{
						if (tagParts[1].Equals(sModuleID))
						{
							LinearLayout llMain = child.FindViewById<LinearLayout>(Resource.Id.widget_container);
							if (llMain.ChildCount > 0)
							{
								GenericModule view = (GenericModule)llMain.GetChildAt(0);
								return view;
							}
						}
					}
				}
			}
			// Returns null when no card has that ID or when the matching card's container is
			// empty.
			return null;
		}

		public static List<string> GetModuleIDByType(string sType)
		{
			List<string> modules = new List<string>();

			// Unlike FindModulesByType, sections are not sorted here, so IDs follow the
			// collection's own order.
			foreach (Cyvetix.Folio.Api.Section section in AppManager.Content.Shell.Sections.ToList())
			{
				foreach(Cyvetix.Folio.Api.Module module in section.Modules)
				{
					if (module.Type.Equals(sType))
					{
						modules.Add(module.Id);
					}
				}
			}
			return modules;
		}
	}
}
