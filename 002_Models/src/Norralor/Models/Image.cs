/*
 * Image module item, plus a URL record with a size and a tag marking it thumbnail, full or
 * untyped.
 */
using System;
using Cyvetix.Folio.Api;

namespace Norralor.Models
{
	public class Image 
		: ModuleItem
	{
		public string Group { get; set; }
		public string YouTubeId { get; set; }

		public int OriginalWidth { get; set; }
		public int OriginalHeight { get; set; }

		public string Medium { get; set; }
	}

	public class ImageUrl
	{
		public string Url { get; set; }
		public ImageUrlType Type { get; set; }
		public float Width { get; set; }
		public float Height { get; set; }

		public bool IsLocal
		{
			get
			{
				if(string.IsNullOrEmpty(Url) || Url.Length < 4)
					return true;
				if(Url.Contains("://"))
					return false;

				return true;
			}
		}
	}

	public enum ImageUrlType
	{
		None = 0,
		Thumbnail = 1,
		Full = 2
	}
}
