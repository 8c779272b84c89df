/*
 * Holds the fields every map geofence shares (type, id, colour, speed, position, name) and
 * compares two geofences for equality. The edit methods here are empty virtual hooks that
 * subclasses may override. Equals checks the shared fields first, then the geometry for circles
 * and polygons.
 */
using GMap.NET.WindowsForms;
using System;
using System.Drawing;
using System.Linq;
using GMap.NET.WindowsForms.Markers;

namespace GarvaBex
{
    public class Shape
    {
        private GeofenceType _geofenceType = new GeofenceType();
        private int _id;
        private Color _color = Color.Green;
        private int _speed = 0;
        private double _lat, _lon;
        private string _name = "";
        public GeofenceType GeofenceType
        {
            get { return this._geofenceType; }
            set { this._geofenceType = value; }
        }
        public int Id
        {
            get { return this._id; }
            set { this._id = value; }
        }
        public Color Color
        {
            get { return this._color; }
            set { this._color = value; }
        }
        public int Speed
        {
            get { return this._speed; }
            set { this._speed = value; }
        }
        public double Lat
        {
            get { return this._lat; }
            set { this._lat = value; }
        }
        public double Lon
        {
            get { return this._lon; }
            set { this._lon = value; }
        }
        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        /// <summary>
        /// These base versions do nothing, so calling them on a plain Shape leaves it unchanged.
        /// </summary>
        public virtual void ChangeCenter(GMapMarkerCircle p, double newLat, double newLon)
        { }
        public virtual void ChangeColor(Shape p, Color c)
        { }
        public virtual void EditGeofence(GMapMarkerCircle p, GeofenceFields fields)
        { }
        public int GetTypeValue()
        {
            // Returns the integer value underlying the geofence type.
            return (int)this.GeofenceType;
        }
        public void ChangeSpeed(int newSpeed)
        {
            this.Speed = newSpeed;
        }
        public bool Equals(Shape s2)
        {
            if (this == null || s2 == null)
            {
                return false;
            }
            // Lat and Lon are compared by their ToString text, so two values count as equal
            // exactly when they format the same under the current culture.
            bool retVal = (GeofenceType.Equals(s2.GeofenceType) && Name.Equals(s2.Name) && Lat.ToString().Equals(s2.Lat.ToString()) && Lon.ToString().Equals(s2.Lon.ToString()) && Speed.Equals(s2.Speed));
            if (!retVal) { return retVal; }

            // Both casts rely on the type check above: s2 has the same GeofenceType, so it is cast
            // to Circle too. An object whose class does not fit its type value would throw
            // InvalidCastException.
            if(this.GeofenceType == GeofenceType.CIRCLE)
                retVal = retVal && ((Circle)this).Radius.Equals(((Circle)s2).Radius);

            // SequenceEqual needs the same points in the same order, so a polygon whose points
            // start at a different vertex counts as different.
            if (this.GeofenceType == GeofenceType.POLYGON)
                retVal = retVal && ((Polygon)this).Points.SequenceEqual(((Polygon)s2).Points);

            return retVal;
        }
    }
}
