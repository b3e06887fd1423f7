/*
 * Builds ListItem objects from the module's XML list elements, first for lists with an empty
 * location and then for the current location's id, reading each listitem child's title and body.
 * Errors are logged as warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor.Repositories
{
    class ListsRepository : ModuleItemRepository
    {
        public ListsRepository()
            : base()
        {

        }

        /// <summary>
        /// No current location gives an empty list. Otherwise shared lists come before location
        /// lists in the result, and items added before an exception are still returned.
        /// </summary>
        protected override List<ModuleItem> LoadItems(Module module)
        {
            var items = new List<ModuleItem>();

            try
            {
                TrackParsingBegin(module);

                if (Globals.Locations.Current != null)
                {
                    ParseListsForLocation(module, "", ref items);
                    var locId = Globals.Locations.Current.Id;
                    ParseListsForLocation(module, locId, ref items);
                }

            }
            catch (Exception ex)
            {
                Diagnostics.WriteWarning("'{0}' threw exception '{1}'", GetParsingName(), ex.Message);
            }

            return items;
        }

        protected void ParseListsForLocation(Module module, string locationId, ref List<ModuleItem> items)
        {
            // The location is read straight from the attribute, not through LoadAttribute, so
            // shared lists must carry location="" to match the first pass.
            IEnumerable<XElement> elements = from el in module.XmlNode.Elements("list")
                                             where el.Attribute("location").Value == locationId
                                             select el;

            foreach (var element in elements)
            {
                // enumerate each list item
                foreach (var listElement in TryParseItems(element, "listitem"))
                {
                    var listItem = new ListItem();
                    // Title and body come from child elements, not attributes.
                    listItem.Title = LoadChildValue(listElement, "title", false);
                    listItem.Body = LoadChildValue(listElement, "body", false);

                    items.Add(listItem);
                }
            }
        }

        protected override ModuleItem GetDefaultItem(Module module)
        {
            return new ListItem();
        }


    }
}
