/*
 * Plain data holder for one row of the events list: a flag marks header rows, which carry header
 * text and an ID, while other rows carry an event, a description string and a background color
 * that starts white.
 */
using com.refractored.components.stickylistheaders;
using Norralor;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Cyvetix.And;
using Cymetra.And;
using Cymetra.And.Packaging;
using folio_android.Controls;
using folio_android.Utility;
using Java.Text;
using Locale = Java.Text.DateFormatSymbols;

namespace folio_android.Activities
{
	public class EventListItem
	{
        public EventListItem()
        { }

		public bool bIsHeader;
		public Norralor.Models.Event eventItem;
		public string sHeaderText;
		public string sStrippedDescription;
		public int iHeaderID;
		public Color backgroundColor = Color.White;
	}
}
