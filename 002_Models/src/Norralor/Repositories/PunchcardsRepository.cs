/*
 * Builds Punchcard items from the module's cards elements that either match the current location's
 * id or carry no location. Each card gets an id, a folder resolved against the module path, and
 * either a business id or a location id taken from options. Its metadata key/value pairs and its
 * options are loaded too, and errors are logged as warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor.Repositories
{
    public class PunchcardsRepository : ModuleItemRepository
    {
        public PunchcardsRepository() : base()
        {

        }

        protected override List<ModuleItem> LoadItems(Module module)
        {
            var items = new List<ModuleItem>();

            try
            {
                TrackParsingBegin(module);

                if (Globals.Locations.Current != null)
                {
                    var locId = Globals.Locations.Current.Id;
                    // One pass covers both cases, because the query below also accepts cards
                    // elements with an empty location.
                    ParseCardsForLocation(module, locId, ref items);
                }
            }
            catch (Exception ex)
            {
                Diagnostics.WriteWarning("'{0}' threw exception '{1}'", GetParsingName(), ex.Message);
            }

            return items;
        }

        protected void ParseCardsForLocation(Module module, string locationId, ref List<ModuleItem> items)
        {
            IEnumerable<XElement> elements = from el in module.XmlNode.Elements("cards")
                                             where LoadAttribute(el, "location", false) == locationId || string.IsNullOrEmpty(LoadAttribute(el, "location", false))
                                             select el;

            foreach (var element in elements)
            {
                // enumerate each punchcard
                foreach (var card in TryParseItems(element, "card"))
                {
                    var punchcard = new Punchcard();
                    punchcard.Id = LoadAttribute(card, "id");
                    punchcard.Folder = LoadAttribute(card, "folder");
                    punchcard.Folder = MakePathValue(module.Path, punchcard.Folder, "");

                    // The owner comes from the parent cards element. A group without a location
                    // belongs to the business and takes the shell's dto-business option. A located
                    // group takes the dto-location option of the location it matched. In each case
                    // the other id is left empty.
                    if (String.IsNullOrEmpty(LoadAttribute(element, "location", false)))
                    {
                        punchcard.BusinessId = Globals.Shell.Options.GetAsString("dto-business");
                        punchcard.LocationId = "";
                    }
                    else
                    {
                        punchcard.BusinessId = "";
                        punchcard.LocationId = Globals.Locations.GetById(locationId).Options.GetAsString("dto-location");
                    }

                    // Each meta child under the card's metadata element gives a key from its
                    // attribute and a value from its text.
                    foreach (var node in TryParseItems(card.Element("metadata"), "meta"))
                    {
                        string key = LoadAttribute(node, "key");
                        string val = node.Value;
                        punchcard.Metadata.Set(key, val);
                    }

                    LoadOptions(card, ref punchcard.Options);

                    items.Add(punchcard);
                }
            }
        }

        protected override ModuleItem GetDefaultItem(Module module)
        {
            return new Punchcard();
        }
    }
}
