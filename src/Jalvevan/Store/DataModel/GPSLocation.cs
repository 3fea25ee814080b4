using System;
using System.Globalization;
using Jalvevan.Server.Config.Generated;

namespace Jalvevan.Store.DataModel
{
    /// <summary>
    /// A position in degrees, with where it came from and the time zone at the time.
    /// </summary>
    public class GPSLocation
    {
        private const double EARTH_RADIUS_KM = 6371;

        public enum LocationSource
        {
            LOCATION_SOURCE_UNKNOWN,
            LOCATION_SOURCE_GPS,
            LOCATION_SOURCE_IP
        }

        public double latitude;
        public double longitude;
        /// <summary>
        /// A LocationSource, as int.
        /// </summary>
        public int locationSrc;
        public string timezone_id;
        /// <summary>
        /// Seconds from UTC.
        /// </summary>
        public int timezone_offset;

        /// <summary>
        /// Great-circle distance in kilometres (haversine).
        /// </summary>
        public double DistanceTo(GPSLocation other)
        {
            double dLat = toRadians(other.latitude - latitude);
            double dLon = toRadians(other.longitude - longitude);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                     + Math.Cos(toRadians(latitude)) * Math.Cos(toRadians(other.latitude))
                     * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EARTH_RADIUS_KM * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        /// <summary>
        /// The server's lat/lon (invariant culture); a value that does not parse gives 0.
        /// </summary>
        public static GPSLocation FromServer(settingsServersServer server)
        {
            var location = new GPSLocation();
            Double.TryParse(server.lat, NumberStyles.Float, CultureInfo.InvariantCulture, out location.latitude);
            Double.TryParse(server.lon, NumberStyles.Float, CultureInfo.InvariantCulture, out location.longitude);
            return location;
        }

        private static double toRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }
    }
}
