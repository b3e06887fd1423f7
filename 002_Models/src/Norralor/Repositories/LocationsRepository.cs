/*
 * Exposes every location in Globals.Locations as this module's items without reading the module's
 * XML. A missing locations collection yields an empty list, and errors are logged as warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor.Repositories
{
    public class LocationsRepository : ModuleItemRepository
    {
        public LocationsRepository()
            : base()
        {

        }

        protected override List<ModuleItem> LoadItems(Module module)
        {
            var items = new List<ModuleItem>();

            try
            {
                TrackParsingBegin(module);
                
                if (Globals.Locations != null)
                {
                    // Each entry of Globals.Locations.All is added in its order; module is used
                    // only for parse tracking.
                    items.AddRange(Globals.Locations.All);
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
            return new Location();
        }


    }
}
