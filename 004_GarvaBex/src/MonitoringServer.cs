/*
 * Describes a monitoring server by id, host and port, all kept as strings, plus a static list of
 * known servers. IsValid compares a user's host and port to one entry.
 */
using System.Collections.Generic;

namespace GarvaBex
{
    public class MonitoringServer
    {
        public string Id;
        public string Url;
        public string Port;

        public MonitoringServer(string id, string url, string port)
        {
            Id = id;
            Url = url;
            Port = port;
        }

        /// <summary>
        /// The port is compared as text, so "65511" does not match " 65511" or "065511".
        /// </summary>
        public bool IsValid(string userUrl, string userPort)
        {
            return
                (userUrl.Equals(Url, System.StringComparison.OrdinalIgnoreCase)
                && userPort.Equals(Port, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The ids skip values (1, 2, 4, 9), so they are not list positions.
        /// </summary>
        public static List<MonitoringServer> Servers = new List<MonitoringServer>
        {
            new MonitoringServer("1", "dev.monitoring.example", "65511"),
            new MonitoringServer("2", "dev2.monitoring.example", "65511"),
            new MonitoringServer("4", "fmr.monitoring.example", "65511"),
            new MonitoringServer("9", "10.77.60.254", "30197"),
        };
    }
}
