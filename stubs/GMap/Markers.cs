// Stand-in for GMap.NET (GMap.NET.WindowsForms.Markers namespace): the pin marker and its kinds.
// Own code written from the callers in 004_GarvaBex (GeofenceHelper, KMLFile).
namespace GMap.NET.WindowsForms.Markers
{
    public enum GMarkerGoogleType { red, red_dot }

    /// <summary>A pin of the given kind at one point.</summary>
    public class GMarkerGoogle : GMapMarker
    {
        public GMarkerGoogle(PointLatLng position, GMarkerGoogleType type) : base(position)
        {
            Type = type;
        }

        public GMarkerGoogleType Type { get; }
    }
}
