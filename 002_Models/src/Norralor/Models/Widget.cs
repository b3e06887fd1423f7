/*
 * Dashboard widget with a type, a size, content and a free-form Cell object; Options starts empty
 * and Preload defaults to true.
 */
using System;
using Cyvetix.ContentParsers;

namespace Norralor.Models
{
	public class Widget
	{
		public string Id { get; set; }
		public string Type { get; set; }
		public string Title { get; set; }
		public float Height { get; set; }
		public string Image { get; set; }
		public string Html { get; set; }
		public bool Preload { get; set; }
		public object Cell { get; set; }

		public OptionsList Options = new OptionsList ();

		public Widget()
		{
			Preload = true;
		}
	}
}
