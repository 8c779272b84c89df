// Stand-in for GMap.NET (GMap.NET.WindowsForms namespace): map control, overlays, markers, polygons, routes.
// Keeps what the callers set; draws no tiles. Own code written from the callers in 004_GarvaBex
// (GeofenceHelper, Circle, Polygon, Shape, KMLFile).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace GMap.NET.WindowsForms
{
    /// <summary>A plain control holding the map settings and its overlays; it draws no map.</summary>
    public class GMapControl : Control
    {
        public GMapControl()
        {
            Overlays.CollectionChanged += (s, e) => Invalidate();
        }

        public ObservableCollection<GMapOverlay> Overlays { get; } = new ObservableCollection<GMapOverlay>();
        public float Bearing { get; set; }
        public bool CanDragMap { get; set; }
        public bool MarkersEnabled { get; set; }
        public bool PolygonsEnabled { get; set; }
        public int MinZoom { get; set; }
        public int MaxZoom { get; set; }
        public double Zoom { get; set; }
        public bool ShowTileGridLines { get; set; }
        public bool ShowCenter { get; set; }
        public PointLatLng Position { get; set; }
    }

    /// <summary>A named layer of markers and polygons.</summary>
    public class GMapOverlay
    {
        public GMapOverlay(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public ObservableCollection<GMapMarker> Markers { get; } = new ObservableCollection<GMapMarker>();
        public ObservableCollection<GMapPolygon> Polygons { get; } = new ObservableCollection<GMapPolygon>();

        /// <summary>Removes every marker and polygon.</summary>
        public void Clear()
        {
            Markers.Clear();
            Polygons.Clear();
        }
    }

    public enum MarkerTooltipMode { Never, OnMouseOver }

    /// <summary>Base of everything placed at one point of the map.</summary>
    public abstract class GMapMarker
    {
        protected GMapMarker(PointLatLng position)
        {
            Position = position;
        }

        public PointLatLng Position { get; set; }
        public object Tag { get; set; }
        public string ToolTipText { get; set; }
        public MarkerTooltipMode ToolTipMode { get; set; }
    }

    /// <summary>A line through its points.</summary>
    public class GMapRoute
    {
        public GMapRoute(List<PointLatLng> points, string name)
        {
            Points = new List<PointLatLng>(points);
            Name = name;
        }

        public string Name { get; }
        public List<PointLatLng> Points { get; }
        public Pen Stroke { get; set; }
        public object Tag { get; set; }
    }

    /// <summary>A closed area given by its vertices.</summary>
    public class GMapPolygon : GMapRoute
    {
        public GMapPolygon(List<PointLatLng> points, string name) : base(points, name)
        {
        }

        public Brush Fill { get; set; }
        public bool IsHitTestVisible { get; set; }
    }
}
