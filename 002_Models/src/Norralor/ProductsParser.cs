/*
 * Builds Product objects from XML laid out in the same menu_groups, menu_items and
 * menu_item_image_url structure the menu parser reads, nesting ProductGroup and ProductListing
 * objects with their ImageUrl lists, and appends each Product to the caller's list. ParseFloat and
 * ParseImageUrlType turn image attributes into numbers and an enum. An exception anywhere ends the
 * load, is logged, and yields false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cymetra;
using Cymetra.UI;
using Cyvetix.Ios;
using Cyvetix.Folio.Api;
using Cyvetix.ContentParsers;
using System.Xml.Linq;
using Norralor.Models;

namespace Norralor
{
    public class ProductsParser : Parserbase
    {
        #region Public Methods

        public ProductsParser()
            : base(Cyvetix.Folio.AppManager.Content.Diagnostics)
        {
        }

        /// <summary>
        /// Each root XElement becomes one Product; the list is only appended to, and Products
        /// finished before an exception remain in it.
        /// </summary>
        public bool LoadFromXml(IEnumerable<XElement> rootItems, string packageId, string packagePath, ref List<ModuleItem> menuItems)
        {
            try
            {
                if (rootItems != null)
                {

                    foreach (XElement e in rootItems)
                    {


                        // Required attributes (name and uid on the product and on each group) and
                        // the menu_groups and menu_items elements throw NullReferenceException
                        // when missing; the catch turns that into a false return.
                        var menu = new Product()
                        {

                            Name = e.Attribute("name").Value,
                            Uid = e.Attribute("uid").Value,

                            Groups = (from mg in e.Element("menu_groups").Elements("menu_group")
                                      select new ProductGroup()
                                      {
                                          Name = mg.Attribute("name").Value,
                                          Description = (mg.Element("menu_group_description") == null ? "" : mg.Element("menu_group_description").Value),
                                          Uid = mg.Attribute("uid").Value,

                                          Items = (from mi in mg.Element("menu_items").Elements("menu_item")
                                                   select new ProductListing()
                                                   {
                                                       Name = (mi.Element("menu_item_name") == null ? "" : mi.Element("menu_item_name").Value),
                                                       Description = (mi.Element("menu_item_description") == null ? "" : mi.Element("menu_item_description").Value),
                                                       Price = (mi.Element("menu_item_price") == null ? "" : mi.Element("menu_item_price").Value),
                                                       Group = mg.Attribute("name").Value, 
                                                       Uid = (mi.Attribute("uid") == null ? "" : mi.Attribute("uid").Value),
                                                       GroupUid = mg.Attribute("uid").Value,

                                                       Images = (from iu in mi.Descendants("menu_item_image_url")
                                                                 select new ImageUrl()
                                                                 {
                                                                     Url = iu.Value,
                                                                     Width = (iu.Attribute("width") == null ? 0 : ParseFloat(iu.Attribute("width").Value)),
                                                                     Height = (iu.Attribute("height") == null ? 0 : ParseFloat(iu.Attribute("height").Value)),
                                                                     Type = (iu.Attribute("type") == null ? ImageUrlType.None : ParseImageUrlType(iu.Attribute("type").Value))


                                                                 }).ToList()

                                                   }).ToList()

                                      }).ToList()
                        };

                        menuItems.Add(menu);

                    }

                }

                // Logs the total list size, including items present before the call, with the same
                // wording the menu parser writes.
                Diagnostics.WriteInfo("{0} menus were loaded", menuItems.Count);
                return true;

            }
            catch (Exception ex)
            {
                // Only the message is logged; the stack trace and exception type are dropped.
                Diagnostics.WriteWarning("MenusParser threw exception '{0}'", ex.Message);
            }

            return false;
        }


        /// <summary>
        /// Case-insensitive by lower-casing first: "thumbnail" and "full" in any case map to their
        /// enum values; everything else, including null, maps to None.
        /// </summary>
        public ImageUrlType ParseImageUrlType(string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                value = value.ToLower();

                if (value == "thumbnail")
                {
                    return ImageUrlType.Thumbnail;
                }
                else if (value == "full")
                {
                    return ImageUrlType.Full;
                }
            }

            return ImageUrlType.None;
        }

        /// <summary>
        /// Falls back to 0 for null, whitespace or text the current culture cannot parse, e.g.
        /// "abc"; unlike ServicesParser it does not fix the culture.
        /// </summary>
        public float ParseFloat(string value)
        {
            float outVal;

            if (!string.IsNullOrWhiteSpace(value))
            {
                if (float.TryParse(value, out outVal))
                {
                    return outVal;
                }
            }

            return 0;
        }

        #endregion

    }

}
