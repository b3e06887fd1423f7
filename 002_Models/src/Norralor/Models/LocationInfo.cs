/*
 * Groups a location's address, contact, amenities and opening times; the constructor creates each
 * part, so none is null on a new instance.
 */
using System.Collections.Generic;

namespace Norralor.Models
{
	public class LocationInfo
	{
		public LocationAddress Address { get; set; }
		public LocationContact Contact { get; set; }
		public LocationAmenities Amenities { get; set; }
		public List<InfoOperatingTime> OperatingTimes { get; set; }

		public LocationInfo()
		{
			Address = new LocationAddress ();
			Contact = new LocationContact ();
			Amenities = new LocationAmenities ();
			OperatingTimes = new List<InfoOperatingTime> ();
		}
	}
}
