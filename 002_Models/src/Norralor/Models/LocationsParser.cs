/*
 * Builds a LocationInfo from the restaurant_info element of an omf XML file: address, phone, fax
 * and website, the listed contact people, the amenity fields and one entry per operating day. Text
 * fields are read through the base class's child and attribute readers, the two counts and the day
 * number through LoadChildValue<int>, and the yes/no fields through ParseBool. Any exception while
 * loading or reading is logged as a warning, and the object is still returned with whatever was
 * set before the failure.
 */
using System;
using System.Xml.Linq;
using Cyvetix.ContentParsers;

namespace Norralor.Models
{
	// Reads a location's details from its file, the omf document that also holds its menus (MenusRepository):
	// <omf>
	//   <restaurant_info>
	//     <address_1/> <address_2/> <city_town/> <state_province/> <postal_code/>
	//     <phone/> <fax/> <website_url/>
	//     <contacts> <contact type=""> <first_name/> <last_name/> <email/> <phone/> </contact> </contacts>
	//     <display_amenities/> (true when absent) <cuisine_type_primary/> <cuisine_type_secondary/>
	//     <dress_code/> <parking/> <age_level_preference/> <seating_qty/> <max_group_size/>
	//     <smoking_allowed/> <delivery_available/> <takeout_available/> <reservations_available/>
	//     <catering_available/> <pets_allowed/> <wheelchair_accessible/> (true/false or 1/0)
	//     <operating_days>
	//       <operating_day> <day_of_week/> (1 = Sunday .. 7 = Saturday, 0 every day) <open_time/> <close_time/> (17:30) </operating_day>
	//     </operating_days>
	//   </restaurant_info>
	//   <menus/>
	// </omf>
	public class LocationsParser : Parserbase
	{
		#region Public Methods

		/// <summary>
		/// Passes the content's Diagnostics object on to Parserbase.
		/// </summary>
		public LocationsParser()
			: base(Cyvetix.Folio.AppManager.Content.Diagnostics)
		{
		}

		public LocationInfo LoadLocationInfoFromFile(string path)
		{
			// Created before the try so that it can still be returned when reading fails partway.
			var info = new LocationInfo();

			try
			{
				// Without an omf root, Element gives null and the chained call throws
				// NullReferenceException, so the catch logs it and the LocationInfo comes back
				// empty.
				XElement e = XDocument.Load(path).Element("omf").Element("restaurant_info");

				info.Address.Address1 = LoadChildValue(e, "address_1", false);
				info.Address.Address2 = LoadChildValue(e, "address_2", false);
				info.Address.City = LoadChildValue(e, "city_town", false);
				info.Address.State = LoadChildValue(e, "state_province", false);
				info.Address.Zip = LoadChildValue(e, "postal_code", false);

				info.Contact.Phone = LoadChildValue(e, "phone", false);
				info.Contact.Fax = LoadChildValue(e, "fax", false);
				info.Contact.Website = LoadChildValue(e, "website_url", false);

				// Adds one person per contact element, in document order.
				foreach (XElement c in TryParseItems(e.Element("contacts"), "contact", false))
				{
					info.Contact.People.Add(new InfoContactPerson()
					{
						Type = LoadAttribute(c, "type", false),
						FirstName = LoadChildValue(c, "first_name", false),
						LastName = LoadChildValue(c, "last_name", false),
						Email = LoadChildValue(c, "email", false),
						Phone = LoadChildValue(c, "phone", false)
					});
				}

				LocationAmenities a = info.Amenities;
				a.DisplayAmenities = ParseBool(LoadChildValue(e, "display_amenities", false, "true"));
				a.CuisineTypePrimary = LoadChildValue(e, "cuisine_type_primary", false);
				a.CuisineTypeSecondary = LoadChildValue(e, "cuisine_type_secondary", false);
				a.DressCode = LoadChildValue(e, "dress_code", false);
				a.Parking = LoadChildValue(e, "parking", false);
				a.AgeLevelPreference = LoadChildValue(e, "age_level_preference", false);
				a.SeatingQuantity = LoadChildValue<int>(e, "seating_qty", false, 0);
				a.MaxGroupSize = LoadChildValue<int>(e, "max_group_size", false, 0);
				a.SmokingAllowed = ParseBool(LoadChildValue(e, "smoking_allowed", false));
				a.DeliveryAvailable = ParseBool(LoadChildValue(e, "delivery_available", false));
				a.TakeoutAvailable = ParseBool(LoadChildValue(e, "takeout_available", false));
				a.ReservationsAvailable = ParseBool(LoadChildValue(e, "reservations_available", false));
				a.CateringAvailable = ParseBool(LoadChildValue(e, "catering_available", false));
				a.PetsAllowed = ParseBool(LoadChildValue(e, "pets_allowed", false));
				a.WheelchairAccessible = ParseBool(LoadChildValue(e, "wheelchair_accessible", false));

				// Adds one InfoOperatingTime per operating_day, in document order; the times stay
				// as the file's text (such as 17:30), and WeekDay keeps the file's 0 to 7
				// numbering.
				foreach (XElement d in TryParseItems(e.Element("operating_days"), "operating_day", false))
				{
					info.OperatingTimes.Add(new InfoOperatingTime()
					{
						WeekDay = LoadChildValue<int>(d, "day_of_week", false, 0),
						OpenTime = LoadChildValue(d, "open_time", false),
						CloseTime = LoadChildValue(d, "close_time", false)
					});
				}
			}
			catch (Exception ex)
			{
				// A missing file or malformed XML from XDocument.Load also ends reading here;
				// fields and list entries set before the failure stay in the returned object.
				Diagnostics.WriteWarning("LocationsParser threw exception '{0}' reading '{1}'", ex.Message, path);
			}

			return info;
		}

		public bool ParseBool(string value)
		{
			// Only "1" or "true" in any letter case counts as true: "True" gives true, while
			// "yes", "0" and "" give false.
			return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
		}

		#endregion
	}
}
