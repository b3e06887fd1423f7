using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Timers;
using Java.IO;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor.Repositories
{
	public class HtmlRepository : ModuleItemRepository
	{
		public HtmlRepository()
		{
		}

		/// <summary>
		/// Location-neutral modules (location "") are added first and the current location's
		/// modules after them, so shared content comes first. Nothing loads when there is no
		/// current location.
		/// </summary>
		protected override List<ModuleItem> LoadItems(Module module)
		{
			var items = new List<ModuleItem>();

			try
			{
				// NOTE: This call MUST be synchronous
				TrackParsingBegin(module);

				// load html for the all-content section
				if (Globals.Locations.Current != null)
				{
					ParseHtmlForLocation(module, "", ref items);

					// load html for the specific location
					var locationId = Globals.Locations.Current.Id;
					ParseHtmlForLocation(module, locationId, ref items);
				}
			}
			catch (Exception ex)
			{
				Diagnostics.WriteWarning("'{0}' threw exception '{1}'", GetParsingName(), ex.Message);
			}

			return items;
		}

		/// <summary>
		/// For a non-empty id, only the first htmlmodule's location attribute decides whether
		/// comma-list handling is used. If that list contains the id, every htmlmodule is added,
		/// whatever its own location. If it doesn't, nothing is added. An empty id always uses
		/// exact matching below.
		/// </summary>
		protected void ParseHtmlForLocation(Module module, string locationId, ref List<ModuleItem> items)
		{
			//If we go to get content for a specific location, it must be a comma delimited list of ids. In that case
			// we only need to go once after we determine that at least id it right. We do this whether or not a 
			// html module has a comma delimited list or a single id....
			if (!String.IsNullOrEmpty (locationId)) {
				// Throws when there is no htmlmodule or it has no location. Modules already added
				// for the shared section stay in the list that LoadItems returns.
				string firstDelimitedId = module.XmlNode.Elements ("htmlmodule").FirstOrDefault ().Attribute ("location").Value;
				if (firstDelimitedId.IndexOf (',') != -1) {
					//It's delimited. We have to determine if the id we're using for this location is the same as one of the inner
					//elements. We do this via linq.
					if (firstDelimitedId.Split (',').Where (n => n.Equals (locationId)).FirstOrDefault () == null) {
						//rejigger this so we exit loop after the first call if a nonsense id.
						return;
					}

					//we get through linq above, ok, we're locationid matches the style in the xml....
					foreach (var htmlnode in module.XmlNode.Elements ("htmlmodule")) {
						var htmlModule = new Norralor.Models.HtmlModule ();
						// The title is optional here but required in the exact-match branch below.
						htmlModule.Title = LoadAttribute (htmlnode, "title", false, "");
						htmlModule.Items = new List<string> ();
						foreach (XElement itemNode in TryParseItems(htmlnode, "item", false))
						{
							string iValue = LoadChildValue (itemNode, "body", true, "");
							// Empty bodies are skipped, so Items holds only non-empty HTML.
							if (!string.IsNullOrEmpty (iValue))
								htmlModule.Items.Add (iValue);
						}
						items.Add (htmlModule);
					}
					return;
				}
			}
			//this wasn't delimited. we carry on as we were... if we get here we're DEFINITELY NOT DELIMITED!
			var htmlnodes = module.XmlNode.Elements ("htmlmodule").Where(n => n.Attribute ("location").Value == locationId);
			foreach (var htmlnode in htmlnodes)
			{
				var htmlModule = new Norralor.Models.HtmlModule ();
				htmlModule.Title = LoadAttribute (htmlnode, "title", true, "");
				htmlModule.Items = new List<string> ();
				foreach (XElement itemNode in TryParseItems(htmlnode, "item", false))
				{
					string iValue = LoadChildValue (itemNode, "body", true, "");
					if (!string.IsNullOrEmpty (iValue))
						htmlModule.Items.Add (iValue);
				}
				items.Add (htmlModule);
			}
		}


		protected override ModuleItem GetDefaultItem(Module module)
		{
			return new Models.HtmlModule { };
		}
	}
}
