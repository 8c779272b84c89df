// Stand-in for FortProtocols.MTInfo of the maker's server library: one decoded terminal record with its named sensors.
using System;
using System.Collections.Generic;

namespace FortProtocols
{
    public class MTInfo
    {
        public DateTime SRVDate { get; set; }
        public DateTime MTDate { get; set; } = DateTime.MinValue;
        public string IMEI { get; set; }
        public Dictionary<string, object> Sensors { get; } = new Dictionary<string, object>();

        public void addSensor(string name, double value) { Sensors[name] = value; }
        public void addSensor(string name, string value) { Sensors[name] = value; }
        public void addSensorUInt64(string name, ulong value) { Sensors[name] = value; }

        public double getSensorValue(string name)
        {
            if (Sensors.TryGetValue(name, out object value))
            {
                if (value is double d) return d;
                if (value is ulong u) return u;
            }
            return double.NaN;
        }
    }
}
