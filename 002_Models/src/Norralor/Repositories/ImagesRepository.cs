/*
 * Builds Image items from the module's XML. For the current location it reads images groups with
 * an empty location first and then those tagged with the location's id. Each image child becomes
 * an Image with a group title, paths, a description and a pixel size, and parsing failures are
 * logged as warnings instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor.Repositories
{
    public class ImagesRepository : ModuleItemRepository
    {
        public ImagesRepository()
            : base()
        {

        }

        /// <summary>
        /// Returns an empty list when there is no current location. Shared groups are parsed before
        /// location groups, so they come first in the list. Both calls add into the same list, so
        /// an exception in the second call still returns the shared images.
        /// </summary>
        protected override List<ModuleItem> LoadItems(Module module)
        {
            var items = new List<ModuleItem>();

            try
            {
                TrackParsingBegin(module);

                if (Globals.Locations.Current != null)
                {
                    ParseImagesForLocation(module, "", ref items);
                    var locId = Globals.Locations.Current.Id;
                    ParseImagesForLocation(module, locId, ref items);
                }

            }
            catch (Exception ex)
            {
                Diagnostics.WriteWarning("'{0}' threw exception '{1}'", GetParsingName(), ex.Message);
            }

            return items;
        }

        protected void ParseImagesForLocation(Module module, string locationId, ref List<ModuleItem> items)
        {
            IEnumerable<XElement> elements = from el in module.XmlNode.Elements("images")
                                             where LoadAttribute(el, "location", false) == locationId
                                             select el;

            foreach (var element in elements)
            {
                // enumerate each image element
                foreach (var imgElement in TryParseItems(element, "image"))
                {
                    var image = new Image();
                    image.Group = LoadAttribute(element, "title", false);
                    image.YouTubeId = LoadAttribute(imgElement, "youtubeid", false);
                    image.ThumbPath = LoadAttribute(imgElement, "full", true);
                    // The raw "full" value is kept in PartialPath before ThumbPath is replaced by
                    // the path resolved against module.Path, so this order must stay.
                    image.PartialPath = image.ThumbPath;
                    image.ThumbPath = MakeFileValue(module.Path, image.ThumbPath, "");
                    image.Description = LoadAttribute(imgElement, "title", false);
                    image.Medium = LoadAttribute(imgElement, "medium", false);

                    // Width falls back to 480 when the value is empty or not an integer: "abc"
                    // gives 480, while "640" gives 640. The explicit reset is needed because a
                    // failed TryParse leaves 0.
                    string valWidth = LoadAttribute(imgElement, "width", false, "480");
                    Int32 numWidth = 0;
                    if (!String.IsNullOrEmpty(valWidth))
                    {
                        if (!Int32.TryParse(valWidth, out numWidth))
                        {
                            numWidth = 480;
                        }
                    }
                    else
                    {
                        numWidth = 480;
                    }
                    image.OriginalWidth = numWidth;

                    // Height reuses numWidth and follows the same rule, with 320 as the fallback.
                    valWidth = LoadAttribute(imgElement, "height", false, "320");
                    if (!String.IsNullOrEmpty(valWidth))
                    {
                        if (!Int32.TryParse(valWidth, out numWidth))
                        {
                            numWidth = 320;
                        }
                    }
                    else
                    {
                        numWidth = 320;
                    }
                    image.OriginalHeight = numWidth;

                    items.Add(image);
                }
            }
        }

        protected override ModuleItem GetDefaultItem(Module module)
        {
            return new Image();
        }


    }
}
