// Stand-in for GMap.NET (GMap.NET namespace): the geographic value types the project uses.
// Own code written from the callers in 004_GarvaBex (Circle, Polygon, CalculateDistance, KMLFile, GeofenceHelper).
namespace GMap.NET
{
    /// <summary>A point on the earth in degrees. A value type: callers change copies of it (CalculateDistance.distance).</summary>
    public struct PointLatLng
    {
        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }

        public double Lat { get; set; }
        public double Lng { get; set; }

        public override string ToString() => "{Lat=" + Lat + ", Lng=" + Lng + "}";
    }

    /// <summary>A point in screen pixels.</summary>
    public struct GPoint
    {
        public long X { get; set; }
        public long Y { get; set; }
    }

    /// <summary>A lat/lng rectangle given by its north-west corner, its width (degrees of longitude) and height (degrees of latitude).</summary>
    public struct RectLatLng
    {
        public RectLatLng(double lat, double lng, double widthLng, double heightLat)
        {
            Lat = lat;
            Lng = lng;
            WidthLng = widthLng;
            HeightLat = heightLat;
        }

        public double Lat { get; set; }
        public double Lng { get; set; }
        public double WidthLng { get; set; }
        public double HeightLat { get; set; }

        /// <summary>The centre: half the height south and half the width east of the north-west corner.</summary>
        public PointLatLng LocationMiddle => new PointLatLng(Lat - HeightLat / 2, Lng + WidthLng / 2);
    }
}
