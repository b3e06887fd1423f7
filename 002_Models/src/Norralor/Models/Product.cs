/*
 * Product module item split into groups, whose listings carry a price, a group reference and sized
 * image URLs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvetix.Folio.Api;
using Cymetra;

namespace Norralor.Models
{
	public class Product
		: ModuleItem
	{
		public string Name { get; set; }
		public string Uid { get; set; }

		public List<ProductGroup> Groups { get; set; }
	}



	public class ProductGroup
	{
		public string Name { get; set; }
		public string Description { get; set;}
		public string Uid { get; set; }

		public List<ProductListing> Items { get; set; }
	}



	public class ProductListing
	{
		public string Uid { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string Price { get; set; }
		public string Group { get; set; }
		public string GroupUid { get; set; }
		public List<ImageUrl> Images { get; set; }

		/// <summary>
		/// Images is the only list created here; Groups and Items stay null until they are
		/// assigned.
		/// </summary>
		public ProductListing()
		{
			Images = new List<ImageUrl> ();
		}

		/// <summary>
		/// Falls back from the exact type to an untyped image to the first image. E.g. asking for
		/// Thumbnail with [Full] returns that Full entry, and with an empty list it returns null.
		/// </summary>
		public ImageUrl FindImage(ImageUrlType type)
		{
			var result = Images.Where (iu => iu.Type == type)
				.FirstOrDefault ();

			if(result == null)
			{
				result = Images.Where (iu => iu.Type == ImageUrlType.None)
					.FirstOrDefault ();

				if(result == null)
				{
					result = Images.FirstOrDefault ();
				}
			}

			return result;
		}

		/// <summary>
		/// Display price comes from Formatting.FormatPriceForDisplay applied to the raw Price.
		/// </summary>
		public string PriceForDisplay
		{
			get { return Formatting.FormatPriceForDisplay (Price); }
		}
	}
}
