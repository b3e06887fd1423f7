/*
 * Location module item with coordinates, a distance that holds -1 until something sets it, and
 * contact details loaded from its File.
 */
using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using Newtonsoft.Json;
using Cymetra.And;

namespace Norralor.Models
{
	public class Location
		: ModuleItem
	{
		private LocationInfo _info;

		private double dDistance = -1.0;

		public string Title { get; set; }

		public string File { get; set; }

		public double Lat { get; set; }

		public double Lng { get; set; }

		public bool HideLocation { get; set; }

		public double Distance
		{
			get { return dDistance; }
			set { dDistance = value; }
		}

		public string DTOLocation { get; set; }

		/// <summary>
		/// Parsed from File on first read and cached after that; ToJSON reads it too, so calling
		/// ToJSON can trigger that load.
		/// </summary>
		public LocationInfo Info
		{
			get 
			{
				if(_info == null)
				{
					var locParser = new Norralor.Models.LocationsParser ();
					_info = locParser.LoadLocationInfoFromFile (File);
				}

				return _info;
			}
		}

		public string ToJSON()
		{
			return "{\"Title\":\""+Title+"\",\"Info\":{\"Contact\":{\"Phone\":\""+Info.Contact.Phone+"\"}}}";
		}
	}
}
