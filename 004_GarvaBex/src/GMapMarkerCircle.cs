using System.Drawing;
using GMap.NET;
using GMap.NET.WindowsForms;

namespace GarvaBex
{
    /// <summary>
    /// Маркер-круг геозоны: центр и радиус в метрах, заливка и обводка
    /// </summary>
    public class GMapMarkerCircle : GMapMarker
    {
        public int Radius;
        public Brush Fill = new SolidBrush(Color.FromArgb(20, Color.Green));
        public Pen Stroke = new Pen(Color.Green, 2);

        public GMapMarkerCircle(PointLatLng center, int radius) : base(center)
        {
            Radius = radius;
        }
    }
}
