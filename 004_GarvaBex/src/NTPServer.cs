/*
 * Keeps a fixed list of four NTP servers, each an id paired with a host name, and tests a
 * user-entered host against a server's host without regard to case.
 */
using System;
using System.Collections.Generic;

namespace GarvaBex
{
    public class NTPServer
    {
        public string Id;
        public string Url;
        public static List<NTPServer> Servers = new List<NTPServer>() 
        {
            new NTPServer("1", "ru.pool.ntp.org"),
            new NTPServer("2", "pool.ntp.org"),
            new NTPServer("3", "ntp4.ntp-servers.net"),
            new NTPServer("4", "ntp4.vniiftri.ru")
        };
        public NTPServer(string id, string url)
        {
            Id = id;
            Url = url;
        }

        /// <summary>
        /// userUrl must be non-null; the match is exact apart from letter case.
        /// </summary>
        public bool IsValid(string userUrl)
        {
            return userUrl.Equals(Url, StringComparison.OrdinalIgnoreCase);
        }
    }
}
