// Stand-in for GMap.NET (GMap.NET.MapProviders namespace): only the OpenStreetMap provider's projection, used for distances
// (GeofenceHelper.GetDistance). No tiles are fetched. Own code written from the callers in 004_GarvaBex.
using System;

namespace GMap.NET.MapProviders
{
    public static class GMapProviders
    {
        public static readonly GMapProvider OpenStreetMap = new GMapProvider(new MercatorProjection());
    }

    public class GMapProvider
    {
        public GMapProvider(MercatorProjection projection)
        {
            Projection = projection;
        }

        public MercatorProjection Projection { get; }
    }

    /// <summary>The projection of the OpenStreetMap tiles, on the WGS-84 ellipsoid.</summary>
    public class MercatorProjection
    {
        /// <summary>Semi-major axis of WGS-84, metres.</summary>
        public double Axis => 6378137;

        /// <summary>Great-circle (haversine) distance in kilometres on a sphere of radius Axis.</summary>
        public double GetDistance(PointLatLng p1, PointLatLng p2)
        {
            double lat1 = p1.Lat * Math.PI / 180, lat2 = p2.Lat * Math.PI / 180;
            double dLat = lat2 - lat1, dLng = (p2.Lng - p1.Lng) * Math.PI / 180;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)) * Axis / 1000;
        }
    }
}
