/*
 * Checks that an on-premises LDAP server can be reached and bound to, and reports what it found as
 * an IDirectoryDomain. It connects over LDAPS or LDAP and binds with Negotiate or, failing that, a
 * simple bind. It then marks the result connected and verified and derives the container from the
 * domain name. A root DSE read may then replace the container, domain and host name with the
 * server's own values, and failures of that read are ignored. The connection is opened and
 * disposed within the one call, so nothing is shared between calls.
 */
using ActiveDirectory.Core.ActiveDirectory;
using SelveVik.ActiveDirectory.Exceptions;
using LdapForNet;
using LdapForNet.Native;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SelveVik.ActiveDirectory.Implementations
{
    public class OnPremiseConnectionValidator
    {
        public async Task<IDirectoryDomain> ValidateOnPremiseADAsync(string server, string domain, int port, string username = null, string password = null, bool useSSL = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            var connection = new LdapConnection();
            var connectionInfo = new DirectoryDomain();
            try
            {
                // Ports 636 (LDAPS) and 3269 (global catalog over SSL) force a secure connection
                // even when useSSL is false. Any other port uses plain LDAP unless useSSL is set.
                var isSecure = useSSL || port == 636 || port == 3269;
                connection.Connect(server, port, isSecure ? Native.LdapSchema.LDAPS : Native.LdapSchema.LDAP);

                var cred = new LdapCredential
                {
                    UserName = username,
                    Password = password,
                    Realm = domain
                };

                // Set after Connect and before any bind or search, so it can only govern the
                // operations that follow.
                connection.Timeout = TimeSpan.FromSeconds(10);
                try
                {
                    // Negotiate is tried first; any failure, not only rejected credentials, falls
                    // back to a simple bind with the same credentials, but only over a secure
                    // connection and with a username and password, since a simple bind sends the
                    // password as it is and one without a password is anonymous.
                    await connection.BindAsync(Native.LdapAuthType.Negotiate, cred);
                    connectionInfo.BindType = "Negotiate";
                }
                catch (Exception) when (isSecure && !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                {
                    await connection.BindAsync(Native.LdapAuthType.Simple, cred);
                    connectionInfo.BindType = "Simple";
                }

                // Reached only when one of the binds succeeded; a failed bind throws and skips all
                // of these assignments.
                connectionInfo.IsUserVerified = true;
                connectionInfo.IsConnected = true;
                connectionInfo.Domain = domain;
                connectionInfo.DnsHostName = server;
                // Builds a fallback container from the domain name, for example "corp.local"
                // becomes "DC=corp,DC=local". A null domain throws here; that is not an
                // LdapException, so it passes through unchanged.
                var dcs = domain.Split(".");
                for (var i = 0; i < dcs.Length; i++)
                {
                    dcs[i] = "DC=" + dcs[i];
                }
                connectionInfo.Container = string.Join(",", dcs);

                try
                {
                    // A base-scope search with no base DN reads the server's root DSE. If that
                    // entry has defaultNamingContext, it replaces the derived container and the
                    // domain is rebuilt from it. dnsHostName likewise replaces the server name.
                    // Any error here is swallowed, so the values set above remain.
                    var rootDse = connection.Search(null, "(objectclass=*)", null, Native.LdapSearchScope.LDAP_SCOPE_BASE).FirstOrDefault();
                    if (rootDse != null)
                    {
                        connectionInfo.Container = rootDse.Attributes.ContainsKey("defaultNamingContext") ? rootDse.Attributes["defaultNamingContext"][0].ToString() : connectionInfo.Container;
                        connectionInfo.Domain = !string.IsNullOrEmpty(connectionInfo.Container) ? GetDomainFromContainer(connectionInfo.Container) : connectionInfo.Domain;
                        connectionInfo.DnsHostName = rootDse.Attributes.ContainsKey("dnsHostName") ? rootDse.Attributes["dnsHostName"][0].ToString() : connectionInfo.DnsHostName;
                    }
                }
                catch (Exception)
                {
                }
                return connectionInfo;
            }
            catch (LdapException ex)
            {
                // Library errors are turned into DirectoryException carrying the result code and
                // the library's message; other exceptions pass through unchanged.
                throw new DirectoryException(ex.ResultCode, ex.Message);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on every path, including success, so the returned object holds no live
                // connection.
                connection?.Dispose();
            }
        }

        private string GetDomainFromContainer(string container)
        {
            // Reverses the container built above: "DC=corp,DC=local" becomes "corp.local". Replace
            // is case-sensitive, so only the upper-case "DC=" prefix is removed.
            return container.Replace("DC=", "").Replace(",", ".");
        }
    }
}
