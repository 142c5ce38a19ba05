/*
 * Connector describes one connector: its identifiers, name, whether it is active, its last sync
 * time, and the machine it runs on, with that machine's address, name, time zone, local clock and
 * app version.
 */
using System;

namespace SelveVik.AD.Shared
{
    public class Connector
    {
        public string ConnectionId { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public string GateKeeperFamily { get; set; }
        /// <summary>
        /// Nullable, so a connector can exist with no sync time at all.
        /// </summary>
        public DateTime? LastSync { get; set; }
        public string LocalIpAdress { get; set; }
        public string MachineName { get; set; }
        public string TimeZoneId { get; set; }
        public DateTime LocalTime { get; set; }
        public Guid ConnectorId { get; set; }
        public string AppVersion { get; set; }
    }
}
