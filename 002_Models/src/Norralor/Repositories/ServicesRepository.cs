/*
 * Loads services through ServicesParser from the XML file named by the current location's
 * services-file option, reading its omf/menus/menu elements into the result. With no current
 * location or no such option the list is empty. Any exception is logged as a warning, and the
 * items parsed so far are returned.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor.Repositories
{
    public class ServicesRepository : ModuleItemRepository
    {
        public ServicesRepository()
            : base()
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
                    ServicesParser parser = new ServicesParser();

                    if (Globals.Locations.Current.Options.HasFile("services-file"))
                    {
                        // Services use the menu file layout of omf, then menus, then menu; a
                        // different root element makes the load end in the catch.
                        XDocument doc = XDocument.Load(Globals.Locations.Current.Options.GetAsFile("services-file"));

                        parser.LoadFromXml(doc.Element("omf").Element("menus").Elements("menu"),
                            module.PackageId, module.Path, ref items);
                    }
                }
            }
            catch (Exception ex)
            {
                Diagnostics.WriteWarning("'{0}' threw exception '{1}'", GetParsingName(), ex.Message);
            }

            return items;
        }

        protected override ModuleItem GetDefaultItem(Module module)
        {
            return new Service();
        }

    }
}
