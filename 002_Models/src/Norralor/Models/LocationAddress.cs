/*
 * Postal address with coordinates; every text field defaults to an empty string.
 */
using System;

namespace Norralor.Models
{
	public class LocationAddress
	{
		public string Address1 { get; set; }
		public string Address2 { get; set; }
		public string City { get; set; }
		public string State { get; set; }
		public string Zip { get; set; }


		public float Lat { get; set; }
		public float Lng { get; set; }

		public LocationAddress()
		{
			Address1 = "";
			Address2 = "";
			City = "";
			State = "";
			Zip = "";
		}


		/// <summary>
		/// Trim removes only outer spaces, e.g. "Austin", "TX", "78701" gives "Austin, TX" here and
		/// "Austin, TX 78701" from CityStateZip.
		/// </summary>
		public string CityState
		{
			get { return (City + ", " + State).Trim (); }
		}

		public string CityStateZip
		{
			get { return (CityState + " " + Zip).Trim (); }
		}
	}
}
