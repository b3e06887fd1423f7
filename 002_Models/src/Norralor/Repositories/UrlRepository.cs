/*
 * Reads urlmodule elements from the module XML, shared ones with an empty location first and then
 * those for the current location. Each element with a non-empty url child becomes a UrlModule with
 * a browser type. Errors are logged as warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor.Repositories
{
    public class UrlRepository : ModuleItemRepository
    {
        public UrlRepository()
            : base()
        {

        }

        protected override List<ModuleItem> LoadItems(Module module)
        {
            var items = new List<ModuleItem>();

            try
            {
                TrackParsingBegin(module);

                // Unlike the other repositories, a missing current location does not give an empty
                // result: location 0 is made current first, so loading URLs can change the app's
                // current location.
                if (Globals.Locations.Current == null)
                {
                    Globals.Locations.SilentSetCurrentLocation(0);
                }

                if (Globals.Locations.Current != null)
                {
                    ParseUrlForLocation(module, "", ref items);
                    var locId = Globals.Locations.Current.Id;
                    ParseUrlForLocation(module, locId, ref items);
                }

            }
            catch (Exception ex)
            {
                Diagnostics.WriteWarning("'{0}' threw exception '{1}'", GetParsingName(), ex.Message);
            }

            return items;
        }

        protected void ParseUrlForLocation(Module module, string locationId, ref List<ModuleItem> items)
        {
            IEnumerable<XElement> elements = from el in module.XmlNode.Elements("urlmodule")
                                             where LoadAttribute(el, "location", false) == locationId
                                             select el;

            foreach (var element in elements)
            {
                var url = new UrlModule();
                var urlvalue = LoadChildValue(element, "url");

                // Elements with an empty url are skipped, so each element yields zero or one item.
                if (!string.IsNullOrEmpty(urlvalue))
                {
                    url.BrowserType = LoadChildValue(element, "browser", false, "internal");
                    // Falls back to "internal" also when the value read is empty, for example an
                    // empty browser element.
                    if (string.IsNullOrEmpty(url.BrowserType)) url.BrowserType = "internal";
                    url.Url = urlvalue;
                    items.Add(url);
                }

            }
        }

        protected override ModuleItem GetDefaultItem(Module module)
        {
            return new UrlModule();
        }


    }
}
