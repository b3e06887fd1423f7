/*
 * Loads product menus through ProductsParser from the XML file named by the current location's
 * products-file option, reading its omf/menus/menu elements into the result list. Without a
 * current location or that option the list stays empty. Exceptions are logged as warnings, and
 * whatever was parsed is returned.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor.Repositories
{
    public class ProductsRepository : ModuleItemRepository
    {
        public ProductsRepository()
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
                    var parser = new ProductsParser();

                    if (Globals.Locations.Current.Options.HasFile("products-file"))
                    {
                        // The products file has the same omf/menus/menu layout as the menu files,
                        // so only the parser differs.
                        XDocument doc = XDocument.Load(Globals.Locations.Current.Options.GetAsFile("products-file"));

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
            return new Product();
        }

    }
}
