// Stand-in for Android.Locations (no GPS here): one "gps" provider whose position the host sets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Android.OS;

namespace Android.Locations
{
	public enum Accuracy
	{
		NoRequirement = 0,
	}

	public enum Power
	{
		NoRequirement = 0,
	}

	public enum Availability
	{
		OutOfService = 0,
		TemporarilyUnavailable = 1,
		Available = 2,
	}

	public class Criteria : Java.Lang.Object
	{
		public Accuracy Accuracy { get; set; }
		public Power PowerRequirement { get; set; }
	}

	public class Location : Java.Lang.Object
	{
		public Location(string provider)
		{
			Provider = provider;
		}

		public string Provider { get; private set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public float Accuracy { get; set; }
	}

	public interface ILocationListener
	{
		void OnLocationChanged(Location location);
		void OnProviderDisabled(string provider);
		void OnProviderEnabled(string provider);
		void OnStatusChanged(string provider, Availability status, Bundle extras);
	}

	/// <summary>Keeps the listeners and the last position (in the device's data folder, as a device keeps its last fix between runs); the host sets the position.</summary>
	public sealed class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";

		readonly List<ILocationListener> m_listeners = new List<ILocationListener>();
		Location m_last;

		internal LocationManager()
		{
			string[] fix = File.Exists(FixFile) ? File.ReadAllText(FixFile).Split(' ') : null;
			if (fix != null)
				m_last = new Location(GpsProvider) { Latitude = double.Parse(fix[0], CultureInfo.InvariantCulture), Longitude = double.Parse(fix[1], CultureInfo.InvariantCulture), Accuracy = float.Parse(fix[2], CultureInfo.InvariantCulture) };
		}

		static string FixFile
		{
			get { return Path.Combine(Content.Context.DeviceDataPath, "gps"); }
		}

		public string GetBestProvider(Criteria criteria, bool enabledOnly)
		{
			// Always "gps", whatever the criteria, unlike Android, which can return another
			// provider or null.
			return GpsProvider;
		}

		public Location GetLastKnownLocation(string provider)
		{
			return provider == GpsProvider ? m_last : null;
		}

		public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
		{
			lock (m_listeners)
			{
				// minTime and minDistance are ignored, so every SetPosition reaches every
				// listener, unlike Android, which spaces updates by them.
				if (!m_listeners.Contains(listener))
					m_listeners.Add(listener);
			}
		}

		public void RemoveUpdates(ILocationListener listener)
		{
			lock (m_listeners)
				m_listeners.Remove(listener);
		}

		/// <summary>For the host: the device is now at this position; the listeners hear of it.</summary>
		public void SetPosition(double latitude, double longitude, float accuracy)
		{
			Location location = new Location(GpsProvider) { Latitude = latitude, Longitude = longitude, Accuracy = accuracy };
			ILocationListener[] listeners;
			lock (m_listeners)
			{
				m_last = location;
				listeners = m_listeners.ToArray();
			}
			Directory.CreateDirectory(Content.Context.DeviceDataPath);
			File.WriteAllText(FixFile, string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", latitude, longitude, accuracy));
			foreach (ILocationListener listener in listeners)
				listener.OnLocationChanged(location);
		}
	}
}
