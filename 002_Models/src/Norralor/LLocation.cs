/*
 * Wraps the Android location service. The constructor fetches the LocationManager, and
 * StartUpdates registers this object as listener on the best enabled provider. The platform then
 * calls OnLocationChanged, which pairs each new fix with the previous one in a LocationChangedArgs
 * and raises LocationChanged. PauseUpdates or StopUpdates unregisters the listener, and
 * GetLastKnownLocation reads a cached fix without waiting. GetDistance is a standalone static
 * helper.
 */
using System;

using Android.Content;
using Android.Locations;
using Android.OS;

using Java.Lang;

namespace Norralor
{
    /// <summary>
    /// Carries the current fix and, when there was one, the previous fix; the Last fields keep 0
    /// and DateTime.MinValue when no earlier fix exists.
    /// </summary>
    public class LocationChangedArgs : EventArgs
    {
        public double Longitude;
        public double Latitude;
        public double Accuracy;
        public DateTime LocationTime;
        public double LastLongitude;
        public double LastLatitude;
        public double LastAccuracy;
        public DateTime LastLocationTime;

    }

    public class LLocation : Java.Lang.Object, ILocationListener
    {
        private LocationManager m_locMgr;
        private Android.Locations.Location m_lastLocation;
        /// <summary>
        /// Starts at construction time but is only copied out once m_lastLocation is set, so this
        /// initial value is never reported.
        /// </summary>
        private DateTime m_lastLocationDT = DateTime.Now;
        public event LocationChangedHandler LocationChanged;

        public LLocation()
        {
            if (m_locMgr != null) return;
            // If the service cannot be cast to LocationManager this stays null, and StartUpdates,
            // PauseUpdates and GetLastKnownLocation then return false or null.
            m_locMgr = Cymetra.App.Current.GetSystemService("location") as LocationManager;
        }

        public bool PauseUpdates()
        {
            if (m_locMgr == null) return false;
            m_locMgr.RemoveUpdates(this);
            return true;
        }

        public bool StopUpdates()
        {
            return PauseUpdates();
        }

        public bool StartUpdates()
        {
            if (m_locMgr == null) return false;

            // get the best provider
            Criteria l_criteria = new Criteria();
            l_criteria.Accuracy = Accuracy.NoRequirement;
            l_criteria.PowerRequirement = Power.NoRequirement;
            // Passing true limits the choice to enabled providers; with no accuracy or power
            // requirement any enabled one may be picked.
            string l_best_locationProvider = m_locMgr.GetBestProvider(l_criteria, true);
            if (l_best_locationProvider == null) return false;
            if (l_best_locationProvider.Length == 0) return false;
            // Asks for updates at most every 5000 ms and only after moving at least 100 metres.
            m_locMgr.RequestLocationUpdates(l_best_locationProvider, 5000, 100.0f, this);
            return true;
        }

        public LocationChangedArgs GetLastKnownLocation()
        {
            if (m_locMgr == null) return null;
            // get the best provider
            Criteria l_criteria = new Criteria();
            l_criteria.Accuracy = Accuracy.NoRequirement;
            l_criteria.PowerRequirement = Power.NoRequirement;
            string l_best_locationProvider = m_locMgr.GetBestProvider(l_criteria, true);
            if (l_best_locationProvider == null) return null;
            if (l_best_locationProvider.Length == 0) return null;
            Location l_location = m_locMgr.GetLastKnownLocation(l_best_locationProvider);
            if (l_location == null) return null;
            LocationChangedArgs l_args = new LocationChangedArgs();
            l_args.Accuracy = l_location.Accuracy;
            l_args.Latitude = l_location.Latitude;
            l_args.Longitude = l_location.Longitude;
            // Both times are the moment of the call, not when the cached fix was taken; the Last
            // coordinates stay 0 and m_lastLocation is left unchanged.
            l_args.LocationTime = DateTime.Now;
            l_args.LastLocationTime = DateTime.Now;
            return l_args;
        }

        public void OnLocationChanged(Android.Locations.Location location)
        {
            LocationChangedArgs l_args = new LocationChangedArgs();
            l_args.Longitude = location.Longitude;
            l_args.Latitude = location.Latitude;
            l_args.Accuracy = location.Accuracy;
            // Time of receipt, not the fix's own time; a second DateTime.Now read below becomes
            // the previous time for the next fix.
            l_args.LocationTime = DateTime.Now;
            if (m_lastLocation != null)
            {
                l_args.LastLongitude = m_lastLocation.Longitude;
                l_args.LastLatitude = m_lastLocation.Latitude;
                l_args.LastAccuracy = m_lastLocation.Accuracy;
                l_args.LastLocationTime = m_lastLocationDT;
            }
            // Saving the fix only after the Last fields are filled makes each event pair the new
            // fix with the one before it.
            m_lastLocation = location;
            m_lastLocationDT = DateTime.Now;
            if (LocationChanged != null) LocationChanged(this, l_args);
        }

        /// <summary>
        /// Required by ILocationListener; provider and status changes are ignored.
        /// </summary>
        public void OnProviderDisabled(string provider)
        {
            return;
        }

        public void OnProviderEnabled(string provider)
        {
            return;
        }

        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
            return;
        }

        private static double Deg2Rad(double deg)
        {
            return ((deg * System.Math.PI) / 180.0);
        }

        private static double Rad2Deg(double rad)
        {
            return rad * 180 / System.Math.PI;
        }

        public static double GetDistance(double latitudeFrom, double longitudeFrom, double latitudeTo, double longitudeTo)
        {
            double l_delta = longitudeFrom - longitudeTo;
            // Spherical law of cosines: the arc angle in degrees is multiplied by 60 and 1.1515.
            // Example: two equator points one degree of longitude apart give acos(cos 1°) = 1°, so
            // 1 × 60 × 1.1515 = 69.09.
            return Rad2Deg(System.Math.Acos(System.Math.Sin(Deg2Rad(latitudeFrom)) * System.Math.Sin(Deg2Rad(latitudeTo)) + System.Math.Cos(Deg2Rad(latitudeFrom)) * System.Math.Cos(Deg2Rad(latitudeTo)) * System.Math.Cos(Deg2Rad(l_delta)))) * 60 * 1.1515;
        }
    }
}
