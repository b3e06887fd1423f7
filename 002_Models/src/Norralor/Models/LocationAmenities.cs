/*
 * Amenity details for a location: cuisine, dress code, parking, capacity and yes/no service flags.
 */
namespace Norralor.Models
{
	public class LocationAmenities
	{
		public string CuisineTypePrimary { get; set; }
		public string CuisineTypeSecondary { get; set; }
		public string DressCode { get; set; }
		public string Parking { get; set; }
		public string AgeLevelPreference { get; set; }
		public int SeatingQuantity { get; set; }
		public int MaxGroupSize { get; set; }
		public bool SmokingAllowed { get; set; }
		public bool DeliveryAvailable { get; set; }
		public bool TakeoutAvailable { get; set; }
		public bool ReservationsAvailable { get; set; }
		public bool CateringAvailable { get; set; }
		public bool PetsAllowed { get; set; }
		public bool WheelchairAccessible { get; set; }

		public bool DisplayAmenities { get; set; }

		/// <summary>
		/// A new instance has empty strings, zero counts and every service flag false, while
		/// DisplayAmenities alone starts true. Such an instance therefore reports no amenities yet
		/// still has DisplayAmenities set, unless the parser or a caller changes it.
		/// </summary>
		public LocationAmenities()
		{
			CuisineTypePrimary = "";
			CuisineTypeSecondary = "";
			DressCode = "";
			Parking = "";
			AgeLevelPreference = "";
			SeatingQuantity = 0;
			MaxGroupSize = 0;
			SmokingAllowed = false;
			DeliveryAvailable = false;
			TakeoutAvailable = false;
			ReservationsAvailable = false;
			CateringAvailable = false;
			PetsAllowed = false;
			WheelchairAccessible = false;
			DisplayAmenities = true;
		}
	}
}
