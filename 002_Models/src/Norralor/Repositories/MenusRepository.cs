/*
 * Loads menus for the current location from the file named by that location. When the location
 * also has a specials-file option, the menus from that file are appended using the same
 * MenusParser and list. Any exception is logged as a warning, and the menus loaded so far are
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor.Repositories
{
    public class MenusRepository : ModuleItemRepository
    {
        public MenusRepository()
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
                    var parser = new MenusParser();
                    
                    // The XML comes from Globals.Locations.Current.File, not from module.XmlNode;
                    // a missing omf root ends the load through the catch.
                    var doc = XDocument.Load(Globals.Locations.Current.File);

                    parser.LoadFromXml(TryParseItems(doc.Element("omf").Element("menus"), "menu"),
                        module.PackageId, module.Path, ref items);

                    if (Globals.Locations.Current.Options.HasFile("specials-file"))
                    {
                        // Specials are added after the main menus, so the specials file shows up
                        // in this module as well as in SpecialsRepository.
                        doc = XDocument.Load(Globals.Locations.Current.Options.GetAsFile("specials-file"));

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
            return new Menu();
        }

    }
}
