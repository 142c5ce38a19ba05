/*
 * Connection settings for an LDAP directory: server, container, credentials, SSL flag, domain,
 * port and a Guid Id. IDirectoryService's CreateOrUpdateLDAPConnection and RemoveLDAPConnection
 * take it.
 */
using System;

namespace ActiveDirectory.Core.ActiveDirectory
{
    public class DirectoryConfiguration
    {
        public string Server { get; set; }
        public string Container { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool UseSSL { get; set; }
        public string Domain { get; set; }
        public Guid Id { get; set; }
        public int Port { get; set; }
    }
}
