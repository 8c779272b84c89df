namespace GarvaBex
{
    /// <summary>
    /// Данные геозоны, которые маркер на карте несёт в Tag
    /// </summary>
    public class GeofenceFields
    {
        public int Id;
        public double CenterLat;
        public double CenterLon;
        public int Radius;
        public int Speed;
        public int IndexInGeoList;

        public GeofenceFields(int id, double lat, double lon, int radius, int speed)
        {
            Id = id;
            CenterLat = lat;
            CenterLon = lon;
            Radius = radius;
            Speed = speed;
        }

        public GeofenceFields(int id, double lat, double lon, int speed) : this(id, lat, lon, 0, speed)
        {
        }
    }
}
