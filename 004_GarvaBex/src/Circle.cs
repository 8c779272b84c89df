/*
 * Represents a circular geofence with a center, radius, color and speed, and draws it as a GMap
 * circle marker whose Tag holds a GeofenceFields record. Edits build a fresh marker and swap it
 * into GeofenceHelper.CircleOverlay, matching the old one by its Tag object. The hit tests and the
 * quadrant test read the center and radius from that Tag rather than from the Lat, Lon and Radius
 * properties.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using GMap.NET;
using GMap.NET.WindowsForms;

namespace GarvaBex
{
	public class Circle : Shape
	{
		private int _radius;
		private GMapMarkerCircle _circlePolygon;

		public int Radius
		{
			get { return _radius; }
			set { _radius = value; }
		}

		public GMapMarkerCircle СirclePolygon
		{
			get { return _circlePolygon; }
			set { _circlePolygon = value; }
		}

		#region Constructors

		public Circle(int id, double lat, double lon, string name, int rad, Color color, int speed) : base()
		{
			Id = id;
			Lat = lat;
			Lon = lon;
			Name = name;
			Radius = rad;
			Color = color;
			Speed = speed;
			GeofenceType = GeofenceType.CIRCLE;
			// This must run last, because CreateGmapCircle copies the already-assigned Id, center,
			// radius, color and speed into the marker and its tag.
			_circlePolygon = CreateGmapCircle();
		}
		#endregion


		#region Test function
		/// <summary>
		/// Builds 1080 points at bearings of 0 to 1079 degrees, so the ring is traced three times
		/// over.
		/// </summary>
		static List<PointLatLng> GeneratePoints(double lat, double lon, int radius)
		{
			//center of map
			var start = new PointLatLng(lat, lon);

			// http://en.wikipedia.org/wiki/Great-circle_distance
			const int points = 1080;

			var ret = new List<PointLatLng>();
            for (int i = 0; i < points; i++)
            {
                // angle is the bearing 
                // 1 is a 1 degree angle
                ret.Add(FindPointAtDistanceFrom(start, i * 1.0 * (Math.PI / 180.0), radius));
            }
            return ret;
		}
		#endregion


		/// <summary>
		/// Distance is in metres, since the Earth radius constant is 6371.01 km times 1000; e.g.
		/// 6371.01 m gives an angular distance of 0.001 rad. The returned longitude is not wrapped
		/// into ±180.
		/// </summary>
		public static PointLatLng FindPointAtDistanceFrom(PointLatLng startPoint, double initialBearingRadians, double distance)
		{
			const double radiusEarthKilometres = 6371.01 * 1000;
			var distRatio = distance / radiusEarthKilometres;
			var distRatioSine = Math.Sin(distRatio);
			var distRatioCosine = Math.Cos(distRatio);

			var startLatRad = DegreesToRadians(startPoint.Lat);
			var startLonRad = DegreesToRadians(startPoint.Lng);

			var startLatCos = Math.Cos(startLatRad);
			var startLatSin = Math.Sin(startLatRad);

			var endLatRads = Math.Asin((startLatSin * distRatioCosine) + (startLatCos * distRatioSine * Math.Cos(initialBearingRadians)));

			var endLonRads = startLonRad + Math.Atan2(Math.Sin(initialBearingRadians) * distRatioSine * startLatCos, distRatioCosine - startLatSin * Math.Sin(endLatRads));

			return new PointLatLng(RadiansToDegrees(endLatRads), RadiansToDegrees(endLonRads));
		}
		#region Functions
		public static double RadiansToDegrees(double radians)
		{
			var degrees = radians * (180.0 / Math.PI);
			return degrees;
		}
		public static double DegreesToRadians(double degrees)
		{
			var radians = degrees * (Math.PI / 180.0);
			return radians;
		}

		public GMapMarkerCircle CreateGmapCircle()
		{
			// Fill uses alpha 20 of the shape color, so the area stays almost transparent while
			// the 2-pixel stroke is opaque.
			var polygon = new GMapMarkerCircle(new PointLatLng(Lat, Lon), Radius)
			{
				ToolTipMode = MarkerTooltipMode.OnMouseOver,
				Fill = new SolidBrush(Color.FromArgb(20, Color)),
				Stroke = new Pen(Color, 2)
			};
			var tag = new GeofenceFields(Id, Lat, Lon, _radius, Speed);
			polygon.Tag = tag;
			return polygon;
		}
		public override void EditGeofence(GMapMarkerCircle p, GeofenceFields fields)
		{
			// The new marker keeps the old tooltip and takes the passed fields object itself as
			// its Tag.
			var newPoly = new GMapMarkerCircle( new PointLatLng(fields.CenterLat, fields.CenterLon), fields.Radius)
			{
				ToolTipText = p.ToolTipText,
				Tag = fields,
				Fill = new SolidBrush(Color.FromArgb(20, Color)),
				Stroke = new Pen(Color, 2)
			};
			// The marker is replaced before Lat, Lon and Radius are updated.
			FindAndReplace(p, newPoly);
			Lat = fields.CenterLat;
			Lon = fields.CenterLon;
			Radius = fields.Radius;
		}
		public void FindAndReplace(GMapMarkerCircle p, GMapMarkerCircle newPoly)
		{
			// Compares Tag references, not values. With no match nothing changes, and
			// _circlePolygon keeps the old marker.
			for (var i = 0; i < GeofenceHelper.CircleOverlay.Markers.Count; i++)
			{
				if (GeofenceHelper.CircleOverlay.Markers[i].Tag == p.Tag)
				{
					_circlePolygon = newPoly;
					GeofenceHelper.CircleOverlay.Markers[i] = _circlePolygon;
					return;
				}
			}
		}
		public override void ChangeColor(Shape p, Color c)
		{
			Color = c;
			((Circle)p)._circlePolygon.Stroke.Color = Color;
			((Circle)p)._circlePolygon.Fill = new SolidBrush(Color.FromArgb(20, Color));
		}
		public override void ChangeCenter(GMapMarkerCircle p, double newLat, double newLon)
		{
			// Keeps the current Radius and Speed, and records the new center only in the marker's
			// tag.
			var newPoly = new GMapMarkerCircle(new PointLatLng(newLat, newLon), Radius)
			{
				ToolTipText = p.ToolTipText,
				Tag = new GeofenceFields(Id, newLat, newLon, Radius, Speed)
			};
			FindAndReplace(p, newPoly);
		}


		public bool PointIsInside(double lat, double lon)
		{
			var tag = (GeofenceFields)_circlePolygon.Tag;
			var radius = tag.Radius;
			PointLatLng p = new PointLatLng();
			p.Lat = tag.CenterLat;
			p.Lng = tag.CenterLon;
			PointLatLng test = new PointLatLng();
			test.Lat = lat;
			test.Lng = lon;
			// Strict comparison, so a point exactly on the border counts as outside.
			if (GeofenceHelper.GetDistance(p, test) < radius)
				return true;
			return false;
		}
		public bool PointIsInsideRing(double lat, double lon)
		{
			var tag = (GeofenceFields)_circlePolygon.Tag;
			var radius = tag.Radius;
			PointLatLng p = new PointLatLng();
			p.Lat = tag.CenterLat;
			p.Lng = tag.CenterLon;
			PointLatLng test = new PointLatLng();
			test.Lat = lat;
			test.Lng = lon;
			double dist = GeofenceHelper.GetDistance(p, test);
			// Accepts the outer tenth of the radius, e.g. radius 1000 gives 900 to 1000 inclusive.
			if (dist >= radius * 9 / 10 && dist <= radius)
				return true;
			return false;
		}



		public int NumberOfQuadrant(double lat, double lon)
		{
			PointLatLng p = new PointLatLng();
			var t = (GeofenceFields)_circlePolygon.Tag;
			p.Lat = t.CenterLat;
			p.Lng = t.CenterLon;
            PointLatLng test = new PointLatLng { Lat = lat, Lng = lon };
			// 1 = north-east, 2 = north-west, 3 = south-west, 4 = south-east. A point level with
			// the center in latitude or longitude returns 0.
			if (test.Lat - p.Lat > 0 && test.Lng - p.Lng > 0)
				return 1;
			else if (test.Lat - p.Lat > 0 && test.Lng - p.Lng < 0)
				return 2;
			else if (test.Lat - p.Lat < 0 && test.Lng - p.Lng < 0)
				return 3;
			else if (test.Lat - p.Lat < 0 && test.Lng - p.Lng > 0)
				return 4;
			return 0;
		}


        public static int NearestCircleId(double lat, double lon, List<GMapMarkerCircle> circlesID, MapState mapState)
        {
            var pointID = new Dictionary<GMapMarkerCircle, int>();
            // A single candidate is returned whatever the map state.
            if (circlesID.Count == 1)
                return ((GeofenceFields)circlesID[0].Tag).Id;
            if (circlesID.Count > 1 && mapState != MapState.OverRing)
            {
                foreach (var t in circlesID)
                {
                    var tag = (GeofenceFields)t.Tag;
                    // Distances are truncated to int, so circles within the same whole unit tie;
                    // Aggregate then keeps the later entry.
                    pointID.Add(t, (int)GeofenceHelper.GetDistance(new PointLatLng(lat, lon), new PointLatLng(tag.CenterLat, tag.CenterLon)));
                }
                return (((GeofenceFields)pointID.Aggregate((x, y) => x.Value < y.Value ? x : y).Key.Tag).Id);
            }
            // Reached for an empty list, or for several circles while the map is in the OverRing
            // state.
            return -1;
        }
		#endregion
	}
}
