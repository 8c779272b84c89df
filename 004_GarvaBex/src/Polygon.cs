/*
 * Models a geofence polygon on a GMap.NET map: the constructor stores the points, sets Lat/Lon to
 * the centre of their bounding box, and builds a filled GMapPolygon. Both overlay builders tag
 * their result with GeofenceFields from Id, Lat, Lon and Speed. IsPointInPolygon tests containment
 * by counting edge crossings.
 */
using GMap.NET;
using GMap.NET.WindowsForms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GarvaBex
{
    public class Polygon : Shape
    {
        /// <summary>
        /// Set by the constructor or the GPolygon setter; later changes to Points or Color are not
        /// applied to it.
        /// </summary>
        private GMapPolygon _polygon;

        List<PointLatLng> _points = new List<PointLatLng>();
        public List<PointLatLng> Points
        {
            get
            {
                return _points;
            }

            set
            {
                _points = value;
            }
        }
        public int PointsCount
        {
            get
            {
                return Points.Count;
            }
        }

        public GMapPolygon GPolygon
        {
            get
            {
                return _polygon;
            }

            set
            {
                _polygon = value;
            }
        }

        /// <summary>
        /// Points needs at least one entry, because the centre calculation takes Max/Min over them.
        /// </summary>
        public Polygon(int id, string name, List<PointLatLng> points, Color color, int speed)
        {
            Id = id;
            Name = name;

            _points = points;
            Color = color;
            Speed = speed;

            GeofenceType = GeofenceType.POLYGON;

            // Runs before CreateGmapPolygon because the overlay's tag captures Lat and Lon.
            UpdatePolygonLatLon();

            GPolygon = CreateGmapPolygon();
        }

        public GMapRoute CreateGmapRoute()
        {
            GMapRoute line = new GMapRoute(Points, Name);

            line.Stroke = new Pen(Color, 2);
            var tag = new GeofenceFields(Id, Lat, Lon, 0, Speed);
            line.Tag = tag;
            return line;
        }

        public GMapPolygon CreateGmapPolygon()
        {
            GMapPolygon polygon = new GMapPolygon(Points, Name);

            polygon.Fill = new SolidBrush(Color.FromArgb(20, Color));
            polygon.Stroke = new Pen(Color, 2);
            
            polygon.IsHitTestVisible = true;
            var tag = new GeofenceFields(Id, Lat, Lon, 0, Speed);
            polygon.Tag = tag;
            return polygon;
        }

        /// <summary>
        /// Gives the bounding-box middle, not the centroid: latitudes 10..20 and longitudes 30..50
        /// give (15, 40).
        /// </summary>
        PointLatLng GetPolygonCenter()
        {
            double maxLat = Points.Max(item => item.Lat);
            double minLon = Points.Min(item => item.Lng);

            double height = maxLat - Points.Min(item => item.Lat);
            double width = Points.Max(item => item.Lng) - minLon;

            RectLatLng recView = new RectLatLng(maxLat, minLon, width, height);

            return recView.LocationMiddle;
        }

        public void UpdatePolygonLatLon()
        {
            PointLatLng center = GetPolygonCenter();

            Lat = center.Lat;
            Lon = center.Lng;
        }

        public override void ChangeColor(Shape p, Color c)
        {
            Color = c;
        }

        public bool IsPointInPolygon(double lat, double lon)
        {
            var list = new List<PointLatLng>(_points);
            // Repeating the first point closes the ring so the last edge runs back to the start.
            list.Add(list[0]);

            bool isIn = false;
            int currentI = 0;

            do
            {
                bool oneb = lat > list[currentI].Lat;
                bool twob = lat <= list[currentI + 1].Lat;
                // Passes only when lat lies strictly above one endpoint latitude and at or below
                // the other, so the edge spans lat.
                if (!((oneb && !twob) || (twob && !oneb)))
                {
                    // Each crossing edge whose longitude at this lat lies on this side of lon
                    // flips isIn; an odd count means inside.
                    if (lon - list[currentI].Lng < (lat - list[currentI].Lat) * (list[currentI + 1].Lng - list[currentI].Lng) / (list[currentI + 1].Lat - list[currentI].Lat))
                    {
                        isIn = !isIn;
                    }
                }
                currentI++;
            } while (currentI < Points.Count);

            return isIn;
        }
    }
}
