/*
 * HeartBeat reports a machine's address, name, time zone, local clock and app version, using the
 * same field names that Connector uses.
 */
using System;

namespace SelveVik.AD.Shared
{
    public class HeartBeat
    {
        public string LocalIpAdress { get; set; }
        public string MachineName { get; set; }
        public string TimeZoneId { get; set; }
        public DateTime LocalTime { get; set; }
        public string AppVersion { get; set; }
    }
}
