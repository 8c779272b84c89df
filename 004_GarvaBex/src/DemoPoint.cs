using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;

namespace GarvaBex
{
    /// <summary>
    /// Демо-точка: геозона без радиуса, на карте - маркер
    /// </summary>
    public class DemoPoint : Shape
    {
        public DemoPoint(int id, double lat, double lon, string name, int speed)
        {
            Id = id;
            Lat = lat;
            Lon = lon;
            Name = name;
            Speed = speed;
            GeofenceType = GeofenceType.DEMO_POINT;
        }

        public GMapMarker CreateGoogleMarker(string name, GMarkerGoogleType type)
        {
            return new GMarkerGoogle(new PointLatLng(Lat, Lon), type)
            {
                ToolTipText = name,
                ToolTipMode = MarkerTooltipMode.OnMouseOver,
                Tag = new GeofenceFields(Id, Lat, Lon, Speed)
            };
        }
    }
}
