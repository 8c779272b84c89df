/*
 * Computes the distance in metres between two GMap.NET points in two independent ways. distance
 * applies the haversine formula on a sphere of radius 6371 km. Distance places both points on an
 * ellipsoid in Cartesian coordinates and turns the straight chord between them into an arc.
 */
using GMap.NET;

namespace GarvaBex
{
    class CalculateDistance
    {
        /// <summary>
        /// Multiplies by π/180, so 180 gives π.
        /// </summary>
        static double toRadians(double angleIn10thofaDegree)
        {
            return (angleIn10thofaDegree * System.Math.PI) / 180;
        }

        // Function to find the distance  
        public static double distance(PointLatLng p1, PointLatLng p2)
        {
            // toRadians converts from 
            // degrees to radians. 
            p1.Lng = toRadians(p1.Lng);
            p2.Lng = toRadians(p2.Lng);
            p1.Lat = toRadians(p1.Lat);
            p2.Lat = toRadians(p2.Lat);

            // Haversine formula  
            double dlong = p2.Lng - p1.Lng;
            double dlat = p2.Lat - p1.Lat;

            // This is the haversine term sin²(Δlat/2) + cos lat1 · cos lat2 · sin²(Δlng/2), which
            // is 0 for identical points.
            double ans = System.Math.Pow(System.Math.Sin(dlat / 2), 2) +
                         System.Math.Cos(p1.Lat) * System.Math.Cos(p2.Lat) *
                         System.Math.Pow(System.Math.Sin(dlong / 2), 2);

            // Turns the haversine term into the central angle in radians.
            ans = 2 * System.Math.Asin(System.Math.Sqrt(ans));

            // Radius of Earth in  
            // Kilometers, R = 6371 
            // Use R = 3956 for miles 
            double R = 6371;

            // Calculate the result 
            ans = ans * R;
            // Kilometres times 1000 gives metres. A one-degree latitude step is about 0.01745 ×
            // 6371 ≈ 111.2 km, returned as about 111195.
            return ans * 1000;
        }

        public static double Distance(PointLatLng p1, PointLatLng p2)
        {
            double dist = 0;
            try
            {
                // 6378137 and 1/298.2572236 are the WGS84 semi-major axis in metres and its
                // flattening f, and es is the squared eccentricity 2f − f².
                double PiVal = 3.14159265358979;
                double rav = 6378137;// большая полуось
                double nature = 1 / 298.2572236;// сплюснутость эллипсоида
                double es = 2 * nature - nature * nature;
                double sima = System.Math.Sin(p1.Lat * PiVal / 180);
                double kosa = System.Math.Cos(p1.Lat * PiVal / 180);
                double sidla = System.Math.Sin(p1.Lng * PiVal / 180);
                double kodla = System.Math.Cos(p1.Lng * PiVal / 180);
                // This is the prime vertical radius of curvature at the first latitude, used to
                // place the first point at zero height.
                double ras = rav / System.Math.Sqrt(1 - es * sima * sima);
                double xi1 = ras * kosa * kodla;
                double yi1 = ras * kosa * sidla;
                double zi1 = (1 - es) * ras * sima;

                double sima2 = System.Math.Sin(p2.Lat * PiVal / 180);
                double kosa2 = System.Math.Cos(p2.Lat * PiVal / 180);
                double sidla2 = System.Math.Sin(p2.Lng * PiVal / 180);
                double kodla2 = System.Math.Cos(p2.Lng * PiVal / 180);
                double ras2 = rav / System.Math.Sqrt(1 - es * sima2 * sima2);
                double xi2 = ras2 * kosa2 * kodla2;
                double yi2 = ras2 * kosa2 * sidla2;
                double zi2 = (1 - es) * ras2 * sima2;

                // This is the straight-line chord between the two surface points.
                double rr = System.Math.Sqrt((xi1 - xi2) * (xi1 - xi2) + (yi1 - yi2) * (yi1 - yi2) + (zi1 - zi2) * (zi1 - zi2));

                double l = ras;
                // Turns the chord into an arc on a sphere with the first point's radius; a chord
                // equal to l gives 2l·asin(0.5) = l·π/3. Any exception leaves dist at 0.
                dist = 2 * l * System.Math.Asin(0.5 * rr / l);
            }
            catch
            {
                dist = 0;
            }
            return dist;
        }
    }
}
