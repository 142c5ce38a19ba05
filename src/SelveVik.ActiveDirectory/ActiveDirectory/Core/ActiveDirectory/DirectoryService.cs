/*
 * Reads and writes Active Directory objects over LDAP with LdapForNet, turning search results for
 * computers, users, organizational units and groups into model objects, and creating, updating and
 * deleting users, setting passwords and changing group membership. Read methods build a filter
 * with escaped input and hand it to GetEntriesAsync, which runs a subtree search on a connection
 * from a static pool keyed by the configuration Id, then pass each entry to a Parse method and
 * drop null results. User creation, user updates and password changes use GetSecureLdapConnection,
 * which reuses a pooled connection only when it was opened with LDAPS and otherwise opens one that
 * the caller disposes. Deletes, membership changes and the heartbeat use the plain pooled
 * connection. Most public methods turn an LdapException into a DirectoryException that carries the
 * same result code and message, while CreateOrUpdateLDAPConnection and RemoveLDAPConnection change
 * the pool directly and report failure as false.
 */
using SelveVik.ActiveDirectory.Exceptions;
using SelveVik.ActiveDirectory.Implementations;
using SelveVik.Extensions;
using LdapForNet;
using LdapForNet.Native;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static LdapForNet.Native.Native;

namespace ActiveDirectory.Core.ActiveDirectory
{
    /// <summary>
    /// Keeps no per-call state beyond the configuration. Pooled connections live in the static
    /// dictionary, so instances built from configurations with the same Id share one pooled
    /// connection.
    /// </summary>
    public sealed class DirectoryService : IDirectoryService
    {
        /// <summary>
        /// Shared by every instance in the process and keyed by DirectoryConfiguration.Id. The bool
        /// records whether the pooled connection was opened with the LDAPS scheme, and
        /// GetSecureLdapConnection reuses an entry only when it is true.
        /// </summary>
        static ConcurrentDictionary<Guid, (bool, LdapConnection)> ldapConnectionPool = new ConcurrentDictionary<Guid, (bool, LdapConnection)>();

        private DirectoryConfiguration _configuration;

        /// <summary>
        /// Only stores the configuration. No connection is opened until the first directory call,
        /// and the configuration's Id picks the pool entry that every later call uses.
        /// </summary>
        public DirectoryService(DirectoryConfiguration directoryConfiguration)
        {
            this._configuration = directoryConfiguration;
        }

        /// <summary>
        /// Returns null for a null or empty name and when the search finds nothing; otherwise only
        /// the first returned entry is parsed. The name is matched exactly against sAMAccountName
        /// after escaping, so an asterisk in it matches literally instead of acting as a wildcard.
        /// </summary>
        public async Task<IDirectoryDevice> GetComputerByNameAsync(string name, string container = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                {
                    return null;
                }

                var filter = $"(&(objectClass=computer)(objectCategory=computer)(sAMAccountName={EscapeFilterValue(name)}))";

                var entryResult = (await this.GetEntriesAsync(filter, container, cancellationToken: cancellationToken)).FirstOrDefault();
                if (entryResult != null)
                {
                    return this.ParseComputerEntry(entryResult);
                }
            }
            catch (LdapForNet.LdapException lfe)
            {
                throw new SelveVik.ActiveDirectory.Exceptions.DirectoryException(lfe.ResultCode, lfe.Message);
            }
            catch (Exception e)
            {
                throw;
            }

            return null;
        }

        /// <summary>
        /// Looks up all names in one search by OR-ing one exact sAMAccountName clause per name. An
        /// empty list returns an empty result without connecting. For names PC1 and PC2 the filter
        /// is
        /// (&amp;(objectClass=computer)(objectCategory=computer)(|(sAMAccountName=PC1)(sAMAccountName=PC2))).
        /// </summary>
        public async Task<IEnumerable<IDirectoryDevice>> GetComputersByNamesAsync(List<string> names, string container = null, CancellationToken cancellationToken = default)
        {
            try
            {
                var computers = new List<DirectoryDevice>();

                if (!names.Any())
                {
                    return computers;
                }

                var filter = "(&(objectClass=computer)(objectCategory=computer)";
                filter += "(|";
                foreach (var name in names)
                {
                    // Each name is escaped on its own, so a parenthesis inside one name cannot
                    // close the OR group early.
                    filter += $"(sAMAccountName={EscapeFilterValue(name)})";
                }
                // The first parenthesis closes the OR group and the second closes the outer AND
                // opened above.
                filter += "))";

                // GetEntriesAsync runs with its default sizeLimit of 100, which becomes the page
                // size of the paged-results control.
                var directoryEntries = await this.GetEntriesAsync(filter, container, cancellationToken: cancellationToken);
                foreach (var entry in directoryEntries)
                {
                    var computer = this.ParseComputerEntry(entry);
                    if (computer != null)
                    {
                        computers.Add(computer);
                    }
                }

                return computers;
            }
            catch (LdapForNet.LdapException lfe)
            {
                throw new SelveVik.ActiveDirectory.Exceptions.DirectoryException(lfe.ResultCode, lfe.Message);
            }
            catch (Exception e)
            {
                throw;
            }

        }

        /// <summary>
        /// Without a query, every computer under the search base is returned. With a query, an
        /// entry matches when any of six attributes contains the escaped query as a substring. For
        /// the query lab each clause reads like (cn=*lab*), and a query of a*b becomes *a\2ab*, so
        /// its asterisk is matched literally.
        /// </summary>
        public async Task<IEnumerable<IDirectoryDevice>> GetComputersAsync(string query = null, string container = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                var filter = "(&(objectClass=computer)(objectCategory=computer)";
                if (!string.IsNullOrEmpty(query))
                {
                    var value = EscapeFilterValue(query);
                    // The two closing parentheses at the end finish the OR group and the outer
                    // AND. The else branch closes only the AND, because no OR group was opened
                    // there.
                    filter += $"(|(sAMAccountName=*{value}*)(displayName=*{value}*)(dNSHostName=*{value}*)(cn=*{value}*)(userPrincipalName=*{value}*)(sn=*{value}*)))";
                }
                else
                {
                    filter += ")";
                }


                var directoryEntries = await this.GetEntriesAsync(filter, container, cancellationToken: cancellationToken);

                var computers = new List<DirectoryDevice>();
                foreach (var entry in directoryEntries)
                {
                    var computer = this.ParseComputerEntry(entry);
                    if (computer != null)
                    {
                        computers.Add(computer);
                    }
                }

                return computers;
            }
            catch (LdapForNet.LdapException lfe)
            {
                throw new SelveVik.ActiveDirectory.Exceptions.DirectoryException(lfe.ResultCode, lfe.Message);
            }
            catch (Exception e)
            {
                throw;
            }

        }

        /// <summary>
        /// Works like GetComputerByNameAsync, but the filter selects person users by exact
        /// sAMAccountName and the first entry goes through ParseUserEntry. A null or empty username
        /// returns null without connecting.
        /// </summary>
        public async Task<IDirectoryUser> GetUserByUsernameAsync(string username, string container = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (string.IsNullOrEmpty(username))
                {
                    return null;
                }

                var filter = $"(&(objectClass=user)(objectCategory=Person)(sAMAccountName={EscapeFilterValue(username)}))";

                var entryResult = (await this.GetEntriesAsync(filter, container, cancellationToken: cancellationToken)).FirstOrDefault();
                if (entryResult != null)
                {
                    return this.ParseUserEntry(entryResult);
                }
            }
            catch (LdapForNet.LdapException lfe)
            {
                throw new SelveVik.ActiveDirectory.Exceptions.DirectoryException(lfe.ResultCode, lfe.Message);
            }
            catch (Exception e)
            {
                throw;
            }

            return null;
        }

        /// <summary>
        /// Batch form of GetUserByUsernameAsync. It puts one OR clause per username into a single
        /// search, returns an empty list before connecting when given no usernames, and drops
        /// entries that fail to parse.
        /// </summary>
        public async Task<IEnumerable<IDirectoryUser>> GetUsersByUsernamesAsync(List<string> usernames, string container = null, CancellationToken cancellationToken = default)
        {
            try
            {
                var users = new List<DirectoryUser>();

                if (!usernames.Any())
                {
                    return users;
                }

                var filter = "(&(objectClass=user)(objectCategory=Person)";
                filter += "(|";
                foreach (var username in usernames)
                {
                    filter += $"(sAMAccountName={EscapeFilterValue(username)})";
                }
                filter += "))";

                var directoryEntries = await this.GetEntriesAsync(filter, container, cancellationToken: cancellationToken);
                foreach (var entry in directoryEntries)
                {
                    var user = this.ParseUserEntry(entry);
                    if (user != null)
                    {
                        users.Add(user);
                    }
                }

                return users;
            }
            catch (LdapForNet.LdapException lfe)
            {
                throw new SelveVik.ActiveDirectory.Exceptions.DirectoryException(lfe.ResultCode, lfe.Message);
            }
            catch (Exception e)
            {
                throw;
            }

        }

        /// <summary>
        /// Substring search over six user attributes. The query is escaped once and reused in every
        /// clause, and with no query every person user under the base is returned.
        /// </summary>
        public async Task<IEnumerable<IDirectoryUser>> GetUsersAsync(string query = null, string container = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                var filter = "(&(objectClass=user)(objectCategory=Person)";
                if (!string.IsNullOrEmpty(query))
                {
                    var value = EscapeFilterValue(query);
                    filter += $"(|(displayName=*{value}*)(email=*{value}*)(samaccountname=*{value}*)(userprincipalname=*{value}*)(givenName=*{value}*)(sn=*{value}*)))";
                }
                else
                {
                    filter += ")";
                }

                var directoryEntries = await this.GetEntriesAsync(filter, container, cancellationToken: cancellationToken);

                var users = new List<DirectoryUser>();
                foreach (var entry in directoryEntries)
                {
                    // Null entries are skipped before parsing; the other list methods pass every
                    // entry straight to their parser.
                    if (entry != null)
                    {
                        var user = this.ParseUserEntry(entry);
                        if (user != null)
                        {
                            users.Add(user);
                        }
                    }
                }

                return users;
            }
            catch (LdapForNet.LdapException lfe)
            {
                throw new SelveVik.ActiveDirectory.Exceptions.DirectoryException(lfe.ResultCode, lfe.Message);
            }
            catch (Exception e)
            {
                throw;
            }

        }

        /// <summary>
        /// Picks one of four filters. The exact strings computers and users, compared
        /// case-sensitively with ==, give an OR filter of organizational units and containers whose
        /// cn holds that word; that fixed text is not escaped. Any other query is escaped and must
        /// appear as a substring of the cn, distinguishedname or name of an organizational unit. No
        /// query returns all organizational units.
        /// </summary>
        public async Task<IEnumerable<IDirectoryOrganizationUnit>> GetOrganizationalUnitsAsync(string query = null, string container = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                string filter = string.Empty;
                if (!string.IsNullOrEmpty(query))
                {
                    if (query == "computers")
                    {
                        // The OU clauses are OR-ed with the container test rather than AND-ed, so
                        // this branch returns every organizational unit. Only plain containers are
                        // narrowed to those with computers in their cn.
                        filter = $"(|(objectClass=organizationalUnit)(objectCategory=OrganizationalUnit)(&(objectClass=container)(cn=*computers*)))";
                    }
                    else if (query == "users")
                    {
                        filter = $"(|(objectClass=organizationalUnit)(objectCategory=OrganizationalUnit)(&(objectClass=container)(cn=*users*)))";
                    }
                    else
                    {
                        var value = EscapeFilterValue(query);
                        filter = $"(&(objectClass=organizationalUnit)(objectCategory=OrganizationalUnit)(|(cn=*{value}*)(distinguishedname=*{value}*)(name=*{value}*)))";
                    }
                }
                else
                {
                    filter = $"(&(objectClass=organizationalUnit)(objectCategory=OrganizationalUnit))";
                }

                var directoryEntries = await this.GetEntriesAsync(filter, container, cancellationToken: cancellationToken);

                var organizationalUnits = new List<DirectoryOrganizationUnit>();
                foreach (var entry in directoryEntries)
                {
                    var organizationalUnit = this.ParseOrgUnitEntry(entry);
                    if (organizationalUnit != null)
                    {
                        organizationalUnits.Add(organizationalUnit);
                    }
                }

                return organizationalUnits;
            }
            catch (LdapForNet.LdapException lfe)
            {
                throw new SelveVik.ActiveDirectory.Exceptions.DirectoryException(lfe.ResultCode, lfe.Message);
            }
            catch (Exception e)
            {
                throw;
            }

        }

        /// <summary>
        /// The base filter matches every group. A query wraps it in an AND with a substring test on
        /// name or distinguishedName, so for sales the filter becomes
        /// (&amp;(objectClass=group)(|(name=*sales*)(distinguishedName=*sales*))).
        /// </summary>
        public async Task<IEnumerable<IDirectoryGroup>> GetGroupsAsync(string query = null, string container = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                var filter = "(objectClass=group)";
                if (!string.IsNullOrEmpty(query))
                {
                    var value = EscapeFilterValue(query);
                    filter = $"(&{filter}(|(name=*{value}*)(distinguishedName=*{value}*)))";
                }

                var directoryEntries = await this.GetEntriesAsync(filter, container, cancellationToken: cancellationToken);

                var groups = new List<DirectoryGroup>();
                foreach (var entry in directoryEntries)
                {
                    // ParseGroupEntry returns null for entries without a distinguished name or
                    // display text, so those groups are left out of the result.
                    var group = this.ParseGroupEntry(entry);
                    if (group != null)
                    {
                        groups.Add(group);
                    }
                }

                return groups;
            }
            catch (LdapForNet.LdapException lfe)
            {
                throw new SelveVik.ActiveDirectory.Exceptions.DirectoryException(lfe.ResultCode, lfe.Message);
            }
            catch (Exception e)
            {
                throw;
            }


        }

        /// <summary>
        /// Replaces unicodePwd on the entry whose DN is userIdOrUserDn and returns true once the
        /// request completes. LDAP errors become a DirectoryException. Any other error is wrapped
        /// with a fixed message, and the original error becomes the inner exception.
        /// </summary>
        public async Task<bool> SetPasswordAsync(string userIdOrUserDn, string newPassword, CancellationToken cancellationToken = default(CancellationToken))
        {
            // isSecure is the ownership flag from GetSecureLdapConnection. It is true only for a
            // connection opened just for this call, which the finally block disposes. A reused
            // pooled connection comes back with false and stays open.
            var (isSecure, ldapConnection) = await GetSecureLdapConnection();
            try
            {
                var modify = new DirectoryModificationAttribute
                {
                    Name = "unicodePwd",
                    LdapModOperation = Native.LdapModOperation.LDAP_MOD_REPLACE
                };
                // The value is the password enclosed in double quotes and encoded with
                // Encoding.Unicode, which is UTF-16 little-endian. For abc the quoted string is
                // five characters long and becomes ten bytes.
                modify.Add(Encoding.Unicode.GetBytes($"\"{newPassword}\""));
                var request = new ModifyRequest(userIdOrUserDn, modify);

                await ldapConnection.SendRequestAsync(request, cancellationToken);

                return true;
            }
            catch (LdapForNet.LdapException lfe)
            {
                throw new SelveVik.ActiveDirectory.Exceptions.DirectoryException(lfe.ResultCode, lfe.Message);
            }
            catch (Exception e)
            {
                throw new Exception("Error setting password via LDAP", e);
            }
            finally
            {
                if (isSecure)
                {
                    ldapConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// The search step shared by every read method. The base is the container argument when it
        /// is non-empty, otherwise the configured default, and the scope is the whole subtree. Only
        /// the entries of the one response read here are returned. A missing response, a response
        /// that is not a SearchResponse, a non-success result code or no entries all give an empty
        /// list. LDAP errors pass through unchanged, and each public caller converts them.
        /// </summary>
        private async Task<IEnumerable<LdapEntry>> GetEntriesAsync(string filter = null, string container = null, int sizeLimit = 100, CancellationToken cancellationToken = new CancellationToken())
        {
            // The connection comes from the pool and is not disposed here, so it stays open for
            // later calls.
            var connection = await GetLdapConnection();
            try
            {
                var request = new SearchRequest(!string.IsNullOrEmpty(container) ? container : _configuration.Container, filter, LdapSearchScope.LDAP_SCOPE_SUBTREE);

                // sizeLimit is handed to the paged-results control as its page size, which is 100
                // by default.
                var pagedSearchControl = new PageResultRequestControl(sizeLimit);
                request.Controls.Add(pagedSearchControl);

                var results = new List<DirectoryEntry>();

                var response = await connection.SendRequestAsync(request, cancellationToken) as SearchResponse;

                if (response != null && response.ResultCode == ResultCode.Success && response.Entries.Any())
                {
                    results.AddRange(response.Entries);
                }

                // Each DirectoryEntry is converted with ToLdapEntry. ToList runs the conversion
                // once here instead of each time the caller enumerates the result.
                return results.Select(_ => _.ToLdapEntry()).ToList();
            }
            catch (LdapForNet.LdapException lfe)
            {
                throw;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Checks a username and password by binding a fresh connection with them. That connection
        /// never enters the pool and is disposed in finally. Empty input returns false without
        /// connecting. A rejected bind raises an LdapException, which is rethrown as a
        /// DirectoryException, so a bad password throws instead of returning false. Any other error
        /// is replaced by an exception with a fixed message and no inner exception.
        /// </summary>
        public async Task<bool> ValidateDomainCredentialAsync(string username, string password, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return false;
            }

            var newConnection = new LdapConnection();
            try
            {
                var cred = new LdapCredential { UserName = username, Password = password };
                // LDAPS is chosen when UseSSL is set or the port is 636 or 3269, the same rule
                // GetLdapConnection uses; otherwise this is plain LDAP on the configured port.
                newConnection.Connect(this._configuration.Server, this._configuration.Port, this._configuration.UseSSL || this._configuration.Port == 636 || this._configuration.Port == 3269 ? LdapSchema.LDAPS : LdapSchema.LDAP, LdapVersion.LDAP_VERSION3);
                // Only Negotiate is tried here. There is no simple-bind fallback, and the
                // credential carries no realm.
                await newConnection.BindAsync(LdapAuthType.Negotiate, cred);
                return true;
            }
            catch (LdapForNet.LdapException lfe)
            {
                throw new SelveVik.ActiveDirectory.Exceptions.DirectoryException(lfe.ResultCode, lfe.Message);
            }
            catch (Exception e)
            {
                throw new Exception("Invalid username and/or password.");
            }
            finally
            {
                newConnection?.Dispose();
            }
        }

        /// <summary>
        /// Returns the pooled connection for this configuration's Id while it still answers WhoAmI;
        /// otherwise it builds, binds and pools a new one. A failed check is swallowed and the
        /// entry is removed, so a dead connection leads to one reconnect attempt in this call.
        /// Errors from connecting or binding pass to the caller, LDAP ones as a DirectoryException,
        /// and in that case nothing is added to the pool.
        /// </summary>
        private async Task<LdapConnection> GetLdapConnection()
        {
            try
            {
                if (ldapConnectionPool.TryGetValue(this._configuration.Id, out var existingConnection))
                {
                    try
                    {
                        await existingConnection.Item2.WhoAmI();
                        return existingConnection.Item2;
                    }
                    catch
                    {
                        // do nothing
                    }
                }

                // Removing the entry first lets TryAdd below store the replacement. When no entry
                // exists, this does nothing.
                ldapConnectionPool.TryRemove(this._configuration.Id, out var connection);

                var newConnection = new LdapConnection();
                // The flag stored with the connection comes from the configuration, so a
                // connection on port 636 or 3269 counts as secure even when UseSSL is false.
                var isSecure = this._configuration.UseSSL || this._configuration.Port == 636 || this._configuration.Port == 3269;
                newConnection.Connect(this._configuration.Server, this._configuration.Port, isSecure ? LdapSchema.LDAPS : LdapSchema.LDAP, LdapVersion.LDAP_VERSION3);
                // This credential carries the configured domain as Realm, unlike the one built in
                // CreateOrUpdateLDAPConnection.
                var cred = new LdapCredential { UserName = this._configuration.Username, Password = this._configuration.Password, Realm = this._configuration.Domain };

                try
                {
                    // Negotiate is tried first. If it throws for any reason on a secure
                    // connection, the same credentials are retried with a simple bind, and only a
                    // failure of that second bind reaches the caller. On plain LDAP the simple
                    // bind would send the password as it is, so the Negotiate failure is raised.
                    await newConnection.BindAsync(LdapAuthType.Negotiate, cred);
                }
                catch (Exception) when (isSecure)
                {
                    await newConnection.BindAsync(LdapAuthType.Simple, cred);
                }

                // TryAdd does not overwrite. If another call stored an entry for the same Id after
                // the removal above, that entry stays, and this connection is returned without
                // being pooled.
                ldapConnectionPool.TryAdd(this._configuration.Id, (isSecure, newConnection));
                return newConnection;
            }
            catch (LdapForNet.LdapException lfe)
            {
                throw new SelveVik.ActiveDirectory.Exceptions.DirectoryException(lfe.ResultCode, lfe.Message);
            }
            catch (Exception e)
            {
                throw;
            }

        }

        /// <summary>
        /// Gives write operations a connection that uses the LDAPS scheme, and the first tuple item
        /// tells the caller whether it owns that connection. A pooled entry flagged secure is
        /// checked with WhoAmI and returned with false, so callers leave it open. Otherwise a new
        /// connection is opened, bound and returned with true, and it is never added to the pool.
        /// Unlike in GetLdapConnection, a failed WhoAmI here is not caught and ends the call.
        /// </summary>
        private async Task<(bool, LdapConnection)> GetSecureLdapConnection()
        {
            try
            {
                if (ldapConnectionPool.TryGetValue(this._configuration.Id, out var existingConnection) && existingConnection.Item1)
                {
                    await existingConnection.Item2.WhoAmI();
                    return (false, existingConnection.Item2);
                }

                var cred = new LdapCredential { UserName = this._configuration.Username, Password = this._configuration.Password, Realm = this._configuration.Domain };

                var newConnection = new LdapConnection();
                // The port is fixed at 636 whatever port the configuration names; only the server
                // name comes from the configuration.
                newConnection.Connect(this._configuration.Server, 636, LdapSchema.LDAPS, LdapVersion.LDAP_VERSION3);

                try
                {
                    await newConnection.BindAsync(LdapAuthType.Negotiate, cred);
                }
                catch (Exception)
                {
                    // Any Negotiate failure on this LDAPS connection is followed by a simple bind
                    // with the same credentials. Only a failure of that second bind reaches the
                    // caller.
                    await newConnection.BindAsync(LdapAuthType.Simple, cred);
                }

                return (true, newConnection);
            }
            catch (LdapForNet.LdapException lfe)
            {
                throw new SelveVik.ActiveDirectory.Exceptions.DirectoryException(lfe.ResultCode, lfe.Message);
            }
            catch (Exception e)
            {
                throw;
            }

        }

        /// <summary>
        /// Creates the user with four requests on one connection: add the entry, replace its
        /// password, set userAccountControl, then read the entry back. A null user returns null
        /// without connecting. For user jdoe in OU=Staff,DC=corp the DN is
        /// CN=jdoe,OU=Staff,DC=corp. If the password step fails, the new entry is deleted; a
        /// failure in a later step leaves the entry in place.
        /// </summary>
        public async Task<IDirectoryUser> AddUserAsync(IDirectoryUser directoryUser, CancellationToken cancellationToken = default)
        {
            if (directoryUser == null)
            {
                return null;
            }

            var (isSecure, ldapConnection) = await GetSecureLdapConnection();

            try
            {
                var entityDN = $"CN={directoryUser.Username},{directoryUser.DirectoryOrganizationUnit.DistinguishedName}";

                // displayName and name are both FirstName, a space and LastName, so with both
                // names null they hold a single space and are still sent. sAMAccountName falls
                // back to an empty string, and userPrincipalName is Username@Domain.
                var ldapEntryAdd = new LdapEntry()
                {
                    Dn = entityDN,
                    Attributes = new Dictionary<string, List<string>>()
                    {
                        {"sAMAccountName", new List<string>{ directoryUser.Username ?? "" } },
                        {"displayName",new List<string>{ $"{directoryUser.FirstName} {directoryUser.LastName}" } },
                        { "name", new List<string>{ $"{directoryUser.FirstName} {directoryUser.LastName}" } },
                        { "sn", new List<string>{ directoryUser.LastName } },
                        { "objectclass", new List<string>{ "User" } },
                        { "givenName", new List<string>{ directoryUser.FirstName } },
                        { "description", new List<string>{ "Created using GateKeeper Hub." } },
                        { "userPrincipalName", new List<string>{ $"{directoryUser.Username}@{directoryUser.Domain}" } },
                        { "telephonenumber", new List<string>{ directoryUser.PhoneNumber } },
                        { "mail", new List<string>{ directoryUser.Email } }
                    }
                };
                // LDAP has no null values, so a field left empty, such as the phone number or
                // email, is not sent.
                foreach (var name in ldapEntryAdd.Attributes.Where(_ => _.Value.Contains(null)).Select(_ => _.Key).ToList())
                {
                    ldapEntryAdd.Attributes.Remove(name);
                }

                // create user account
                await ldapConnection.SendRequestAsync(new AddRequest(ldapEntryAdd), cancellationToken);

                // set user password
                try
                {
                    var modify = new DirectoryModificationAttribute
                    {
                        Name = "unicodePwd",
                        LdapModOperation = Native.LdapModOperation.LDAP_MOD_REPLACE
                    };
                    // The password is quoted and encoded as UTF-16 little-endian, the same way
                    // SetPasswordAsync does it, before the replace.
                    var password = $"\"{directoryUser.Password}\"";
                    byte[] passwordBytes = Encoding.Unicode.GetBytes(password);
                    modify.Add(passwordBytes);
                    await ldapConnection.SendRequestAsync(new ModifyRequest(entityDN, modify), cancellationToken);
                }
                catch (Exception e)
                {
                    // going to assume the permissions could not be set, therefore bail out
                    await ldapConnection.DeleteAsync(entityDN);
                    // This DirectoryException is not an LdapException, so the outer catch blocks
                    // rethrow it unchanged to the caller.
                    throw new SelveVik.ActiveDirectory.Exceptions.DirectoryException((ResultCode)1001, null);
                }

                // set User Account Control
                var userAccountControl = new DirectoryModificationAttribute
                {
                    Name = "userAccountControl",
                    LdapModOperation = Native.LdapModOperation.LDAP_MOD_REPLACE
                };
                // The value goes out as the decimal string 512 and replaces whatever flags the add
                // request left. It is sent only after the password replace has succeeded.
                userAccountControl.Add(512.ToString());
                await ldapConnection.SendRequestAsync(new ModifyRequest(entityDN, userAccountControl), cancellationToken);

                // The DN is escaped for the filter so its parentheses match literally. The search
                // base is the new entry itself, so only that entry or anything below it can match.
                var filter = $"(&(objectClass=user)(objectCategory=Person)(distinguishedName={EscapeFilterValue(entityDN)}))";

                // retrieve newly created user to return
                var request = new SearchRequest(entityDN, filter, LdapSearchScope.LDAP_SCOPE_SUBTREE);
                var response = await ldapConnection.SendRequestAsync(request, cancellationToken) as SearchResponse;

                // The response is read as a SearchResponse, and its first entry, if any, is
                // converted and parsed.
                var entry = response.Entries.FirstOrDefault();
                if (entry != null)
                {
                    return this.ParseUserEntry(entry.ToLdapEntry());
                }
                else
                {
                    // When the read-back finds nothing, an empty DirectoryUser is returned instead
                    // of null, so a null check cannot tell the caller the entry is missing.
                    return new DirectoryUser();
                }
            }
            catch (LdapForNet.LdapException lfe)
            {
                throw new SelveVik.ActiveDirectory.Exceptions.DirectoryException(lfe.ResultCode, lfe.Message);
            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                if (isSecure)
                {
                    ldapConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends one modify request that replaces only the attributes whose model value is
        /// non-empty. An empty or null field leaves the directory value as it is and cannot clear
        /// it. The DN is rebuilt from Username and the OU's distinguished name, the same form
        /// AddUserAsync creates. Returns true once the request completes.
        /// </summary>
        public async Task<bool> UpdateUserAccountAsync(UpdateUserAccountModel updateUserAccountModel, CancellationToken cancellationToken = default)
        {
            var (isSecure, ldapConnection) = await GetSecureLdapConnection();
            try
            {
                var modifyAttributes = new List<DirectoryModificationAttribute>();

                if (!string.IsNullOrEmpty(updateUserAccountModel.Department))
                {
                    var department = new DirectoryModificationAttribute { Name = "department", LdapModOperation = Native.LdapModOperation.LDAP_MOD_REPLACE };
                    department.Add(updateUserAccountModel.Department);
                    modifyAttributes.Add(department);
                }

                if (!string.IsNullOrEmpty(updateUserAccountModel.PhoneNumber))
                {
                    var phoneNumber = new DirectoryModificationAttribute { Name = "telephonenumber", LdapModOperation = Native.LdapModOperation.LDAP_MOD_REPLACE };
                    phoneNumber.Add(updateUserAccountModel.PhoneNumber);
                    modifyAttributes.Add(phoneNumber);
                }

                if (!string.IsNullOrEmpty(updateUserAccountModel.Email))
                {
                    var email = new DirectoryModificationAttribute { Name = "mail", LdapModOperation = Native.LdapModOperation.LDAP_MOD_REPLACE };
                    email.Add(updateUserAccountModel.Email);
                    modifyAttributes.Add(email);
                }

                if (!string.IsNullOrEmpty(updateUserAccountModel.FirstName))
                {
                    var firstName = new DirectoryModificationAttribute { Name = "givenName", LdapModOperation = Native.LdapModOperation.LDAP_MOD_REPLACE };
                    firstName.Add(updateUserAccountModel.FirstName);
                    modifyAttributes.Add(firstName);
                }

                if (!string.IsNullOrEmpty(updateUserAccountModel.LastName))
                {
                    var lastName = new DirectoryModificationAttribute { Name = "sn", LdapModOperation = Native.LdapModOperation.LDAP_MOD_REPLACE };
                    lastName.Add(updateUserAccountModel.LastName);
                    modifyAttributes.Add(lastName);
                }

                // All collected replacements travel in this single modify request.
                var request = new ModifyRequest($"CN={updateUserAccountModel.Username},{updateUserAccountModel.DirectoryOrganizationUnit.DistinguishedName}", modifyAttributes.ToArray());
                await ldapConnection.SendRequestAsync(request, cancellationToken);

                return true;
            }
            catch (LdapForNet.LdapException lfe)
            {
                throw new SelveVik.ActiveDirectory.Exceptions.DirectoryException(lfe.ResultCode, lfe.Message);
            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                if (isSecure)
                {
                    ldapConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes the entry whose DN is given, over the pooled connection from GetLdapConnection,
        /// which is not disposed afterwards. An empty argument returns false without connecting.
        /// LDAP errors become a DirectoryException.
        /// </summary>
        public async Task<bool> DeleteUserAsync(string userIdOrUserDn, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(userIdOrUserDn))
            {
                return false;
            }

            var ldapConnection = await GetLdapConnection();
            try
            {
                await ldapConnection.DeleteAsync(userIdOrUserDn, cancellationToken);

                return true;
            }
            catch (LdapForNet.LdapException lfe)
            {
                throw new SelveVik.ActiveDirectory.Exceptions.DirectoryException(lfe.ResultCode, lfe.Message);
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// The same member value is sent to each group in turn. A group that already holds the
        /// member is skipped so the remaining groups are still tried. Any other error ends the loop
        /// and propagates. An empty DN or an empty group list throws before connecting.
        /// </summary>
        public async Task AddUserToGroupsAsync(string userIdOrUserDn, IEnumerable<string> groupDns, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(userIdOrUserDn) || !groupDns.Any())
            {
                throw new Exception();
            }

            // Uses the pooled connection rather than GetSecureLdapConnection, so group changes use
            // whatever scheme the configuration selected.
            var ldapConnection = await GetLdapConnection();

            try
            {
                var modify = new DirectoryModificationAttribute
                {
                    Name = "member",
                    LdapModOperation = Native.LdapModOperation.LDAP_MOD_ADD
                };
                modify.Add(userIdOrUserDn);

                // groupDns is enumerated twice, once by Any above and once here, so a lazily built
                // sequence is evaluated twice.
                foreach (var groupDn in groupDns)
                {
                    try
                    {
                        await ldapConnection.SendRequestAsync(new ModifyRequest(groupDn, modify), cancellationToken);
                    }
                    catch (LdapForNet.LdapException lfe) when (lfe.ResultCode == ResultCode.EntryAlreadyExists || lfe.ResultCode == ResultCode.AttributeOrValueExists)
                    {
                    }
                }
            }
            catch (LdapForNet.LdapException lfe)
            {
                throw new SelveVik.ActiveDirectory.Exceptions.DirectoryException(lfe.ResultCode, lfe.Message);
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Mirror of AddUserToGroupsAsync that deletes the one member value from each group. An
        /// empty DN or an empty group list throws before connecting. Every error for a single group
        /// is swallowed and the loop moves on, including for a group that does not hold the member,
        /// so the method completes normally even if no group changed.
        /// </summary>
        public async Task DeleteUserFromGroupsAsync(string userIdOrUserDn, IEnumerable<string> groupDns, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(userIdOrUserDn) || !groupDns.Any())
            {
                throw new Exception();
            }

            var ldapConnection = await GetLdapConnection();

            try
            {
                // LDAP_MOD_DELETE with a value removes only that value from member, and the
                // group's other members stay.
                var modify = new DirectoryModificationAttribute
                {
                    Name = "member",
                    LdapModOperation = Native.LdapModOperation.LDAP_MOD_DELETE
                };
                modify.Add(userIdOrUserDn);

                foreach (var groupDn in groupDns)
                {
                    try
                    {
                        await ldapConnection.SendRequestAsync(new ModifyRequest(groupDn, modify), cancellationToken);
                    }
                    catch (Exception e)
                    {
                        // do nothing
                    }
                }
            }
            catch (LdapForNet.LdapException lfe)
            {
                throw new SelveVik.ActiveDirectory.Exceptions.DirectoryException(lfe.ResultCode, lfe.Message);
            }
            catch (Exception e)
            {
                throw;
            }
        }


        /// <summary>
        /// Returns the identity text that WhoAmI reports for the bound connection.
        /// GetLdapConnection already runs WhoAmI on a pooled connection, so this queries twice when
        /// one exists. When there is none, or the old one fails, it opens and pools a new
        /// connection. An error from the final WhoAmI reaches the caller unconverted.
        /// </summary>
        public async Task<string> LDAPHeartBeat()
        {
            var ldapConnection = await GetLdapConnection();
            return await ldapConnection.WhoAmI();
        }

        /// <summary>
        /// Refreshes the pool entry for the given configuration, which may differ from the one this
        /// instance holds. An existing pooled connection is first rebound with the new credentials;
        /// if that works it is kept and only its flag is recomputed. Otherwise the old entry is
        /// removed and disposed, and a new connection is opened and bound with Negotiate only. Any
        /// exception yields false.
        /// </summary>
        public async Task<bool> CreateOrUpdateLDAPConnection(DirectoryConfiguration directoryConfiguration)
        {
            try
            {
                // No Realm is set on this credential, unlike the ones built in GetLdapConnection
                // and GetSecureLdapConnection.
                var cred = new LdapCredential { UserName = directoryConfiguration.Username, Password = directoryConfiguration.Password };
                bool isSecure = directoryConfiguration.UseSSL || directoryConfiguration.Port == 636 || directoryConfiguration.Port == 3269;
                if (ldapConnectionPool.TryGetValue(directoryConfiguration.Id, out var existingConnection))
                {
                    try
                    {
                        await existingConnection.Item2.BindAsync(LdapAuthType.Negotiate, cred);
                        // The indexer stores the same connection object again; the server and port
                        // it was opened with stay as they were.
                        ldapConnectionPool[directoryConfiguration.Id] = (isSecure, existingConnection.Item2);
                        return true;
                    }
                    catch
                    {
                        // do nothing
                    }
                }


                if (ldapConnectionPool.TryRemove(directoryConfiguration.Id, out var connection))
                {
                    connection.Item2?.Dispose();
                }

                var newConnection = new LdapConnection();
                newConnection.Connect(directoryConfiguration.Server, directoryConfiguration.Port, isSecure ? LdapSchema.LDAPS : LdapSchema.LDAP, LdapVersion.LDAP_VERSION3);
                await newConnection.BindAsync(LdapAuthType.Negotiate, cred);
                // As in GetLdapConnection, TryAdd keeps any entry that another call stored
                // meanwhile, and true is still returned.
                ldapConnectionPool.TryAdd(directoryConfiguration.Id, (isSecure, newConnection));

                return true;
            }
            catch (Exception e)
            {
                // A failure after the removal above leaves the pool without an entry for this Id,
                // so the next GetLdapConnection call opens a new connection.
                return false;
            }
        }

        /// <summary>
        /// Removes and disposes the pooled connection for the configuration's Id. It returns true
        /// even when no entry existed, and Task.FromResult only supplies an awaited value.
        /// </summary>
        public async Task<bool> RemoveLDAPConnection(DirectoryConfiguration directoryConfiguration)
        {
            try
            {
                if (ldapConnectionPool.TryRemove(directoryConfiguration.Id, out var connection))
                {
                    connection.Item2?.Dispose();
                }
                return await Task.FromResult(true);
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Makes a value usable inside a filter by replacing five characters with a backslash and
        /// their two-digit hex code: backslash as \5c, asterisk as \2a, parentheses as \28 and \29,
        /// and NUL as \00. For a(b)* the result is a\28b\29\2a. Null and empty values come back
        /// unchanged, and a null leaves an empty spot in an interpolated filter.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var escaped = new StringBuilder();
            foreach (var c in value)
            {
                switch (c)
                {
                    // The backslash has to be escaped too; otherwise a literal backslash in the
                    // value would read as the start of an escape sequence.
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }



        #region Parse From LDAP Attribute Entries

        /// <summary>
        /// Builds a group from its attributes, reading each one only when present. The display name
        /// is replaced by name whenever name is non-empty, so displayname survives only for groups
        /// without a name. Returns null unless both the distinguished name and the display name end
        /// up non-empty.
        /// </summary>
        private DirectoryGroup ParseGroupEntry(LdapForNet.LdapEntry ldapEntry)
        {
            // objectGUID is read as raw byte arrays, and only the first value is converted to
            // text.
            var objectGuid = ldapEntry.DirectoryAttributes.Contains("objectGUID") ? ldapEntry.DirectoryAttributes["objectGUID"].GetValues<byte[]>() : null;

            var group = new DirectoryGroup()
            {
                Id = this.ConvertADIDToGuid(objectGuid?.FirstOrDefault()),
                SamAccountName = ldapEntry.DirectoryAttributes.Contains("sAMAccountName") ? ldapEntry.DirectoryAttributes["sAMAccountName"]?.GetValue<string>() : null,
                Name = ldapEntry.DirectoryAttributes.Contains("name") ? ldapEntry.DirectoryAttributes["name"]?.GetValue<string>() : null,
                UserPrincipalName = ldapEntry.DirectoryAttributes.Contains("userprincipalname") ? ldapEntry.DirectoryAttributes["userprincipalname"]?.GetValue<string>() : null,
                DistinguishedName = ldapEntry.DirectoryAttributes.Contains("distinguishedName") ? ldapEntry.DirectoryAttributes["distinguishedName"]?.GetValue<string>() : null,
                DisplayName = ldapEntry.DirectoryAttributes.Contains("displayname") ? ldapEntry.DirectoryAttributes["displayname"]?.GetValue<string>() : null,
            };

            if (!string.IsNullOrEmpty(group.Name))
            {
                group.DisplayName = group.Name;
            }

            if (string.IsNullOrEmpty(group.DistinguishedName) || string.IsNullOrEmpty(group.DisplayName))
            {
                return null;
            }

            return group;
        }

        /// <summary>
        /// Reads distinguishedName and name through the indexer without a Contains check and never
        /// returns null, so every organizational unit entry is kept.
        /// </summary>
        private DirectoryOrganizationUnit ParseOrgUnitEntry(LdapForNet.LdapEntry ldapEntry)
        {
            var objectGuid = ldapEntry.DirectoryAttributes.Contains("objectGUID") ? ldapEntry.DirectoryAttributes["objectGUID"].GetValues<byte[]>() : null;

            var ou = new DirectoryOrganizationUnit()
            {
                Id = this.ConvertADIDToGuid(objectGuid?.FirstOrDefault()),
                DistinguishedName = ldapEntry.DirectoryAttributes["distinguishedName"]?.GetValue<string>(),
                Name = ldapEntry.DirectoryAttributes["name"]?.GetValue<string>()
            };

            return ou;
        }

        /// <summary>
        /// Maps a computer entry to a DirectoryDevice and never returns null. If userAccountControl
        /// is missing or not an integer, TryParse leaves val at 0, which counts as active.
        /// lastLogon is converted only when it is present, numeric and non-zero; zero leaves
        /// LastLogOn unset.
        /// </summary>
        private DirectoryDevice ParseComputerEntry(LdapForNet.LdapEntry ldapEntry)
        {
            int.TryParse(ldapEntry.DirectoryAttributes["userAccountControl"]?.GetValue<string>(), out var val);
            var objectGuid = ldapEntry.DirectoryAttributes.Contains("objectGUID") ? ldapEntry.DirectoryAttributes["objectGUID"].GetValues<byte[]>() : null;

            var computer = new DirectoryDevice()
            {
                Id = this.ConvertADIDToGuid(objectGuid?.FirstOrDefault()),
                Department = ldapEntry.DirectoryAttributes.Contains("department") ? ldapEntry?.DirectoryAttributes["department"]?.GetValue<string>() : null,
                Name = ldapEntry.DirectoryAttributes.Contains("name") ? ldapEntry.DirectoryAttributes["name"]?.GetValue<string>() : null,
                OperatingSystem = ldapEntry.DirectoryAttributes.Contains("OperatingSystem") ? ldapEntry?.DirectoryAttributes["OperatingSystem"]?.GetValue<string>() : null,
                Version = ldapEntry.DirectoryAttributes.Contains("OperatingSystemVersion") ? ldapEntry?.DirectoryAttributes["OperatingSystemVersion"]?.GetValue<string>() : null,
                IsActive = this.IsActiveObject(val),
                SamAccountName = ldapEntry.DirectoryAttributes.Contains("sAMAccountName") ? ldapEntry.DirectoryAttributes["sAMAccountName"]?.GetValue<string>() : null,
                DisplayName = ldapEntry.DirectoryAttributes.Contains("displayName") ? ldapEntry.DirectoryAttributes["displayName"]?.GetValue<string>() : null,
                DistinguishedName = ldapEntry.DirectoryAttributes.Contains("distinguishedName") ? ldapEntry.DirectoryAttributes["distinguishedName"]?.GetValue<string>() : null,
            };


            if (ldapEntry.DirectoryAttributes.Contains("lastLogon"))
            {
                if (Int64.TryParse(ldapEntry.DirectoryAttributes["lastLogon"]?.GetValue<string>(), out long lastLogon))
                {
                    if (lastLogon != 0)
                    {
                        // FromFileTimeUtc reads the value as a Windows file time and returns a UTC
                        // DateTime.
                        computer.LastLogOn = DateTime.FromFileTimeUtc(lastLogon);
                    }
                }
            }

            return computer;
        }

        /// <summary>
        /// Tests only bit 0x02 of the flag. For 514, which is 512 + 2, the bit is set and the
        /// result is false; for 512 the bit is clear and the result is true, and 0 also gives true.
        /// </summary>
        private bool IsActiveObject(Int32 flag)
        {
            // The account is disabled, otherwise the account is enabled.
            return !Convert.ToBoolean(flag & 0x02); // ADS_UF_ACCOUNTDISABLE = 0x02
        }

        /// <summary>
        /// Maps a user entry to a DirectoryUser, filling each property only when its attribute is
        /// present. Several values come from one attribute: userprincipalname feeds Domain, cut
        /// with After("@"), and UserPrincipalName, cut with Before("@"); userAccountControl feeds
        /// IsActive and three password flags. Date attributes are converted from file time only
        /// when numeric and non-zero.
        /// </summary>
        private DirectoryUser ParseUserEntry(LdapForNet.LdapEntry ldapEntry)
        {
            var user = new DirectoryUser();

            var objectGuid = ldapEntry.DirectoryAttributes.Contains("objectGUID") ? ldapEntry.DirectoryAttributes["objectGUID"].GetValues<byte[]>() : null;
            // A missing or non-numeric userAccountControl leaves val at 0, so IsActive becomes
            // true.
            int.TryParse(ldapEntry.DirectoryAttributes["userAccountControl"]?.GetValue<string>(), out var val);

            user.Id = this.ConvertADIDToGuid(objectGuid?.FirstOrDefault());
            user.Username = ldapEntry.DirectoryAttributes.Contains("samaccountname") ? ldapEntry?.DirectoryAttributes["samaccountname"]?.GetValue<string>() : null;
            // Cut with Before("$") only when the name contains $. SamAccountName gets the same
            // treatment from the same attribute further down.
            if (!string.IsNullOrEmpty(user.Username) && user.Username.Contains("$"))
            {
                user.Username = user.Username.Before("$");
            }

            // Domain first takes the whole userprincipalname value. After("@") is applied below
            // once the value is known to contain @.
            user.Domain = ldapEntry.DirectoryAttributes.Contains("userprincipalname") ? ldapEntry?.DirectoryAttributes["userprincipalname"]?.GetValue<string>() : null;
            user.DisplayName = ldapEntry.DirectoryAttributes.Contains("displayname") ? ldapEntry?.DirectoryAttributes["displayname"]?.GetValue<string>() : null;
            user.FirstName = ldapEntry.DirectoryAttributes.Contains("givenName") ? ldapEntry?.DirectoryAttributes["givenName"]?.GetValue<string>() : null;
            user.LastName = ldapEntry.DirectoryAttributes.Contains("sn") ? ldapEntry?.DirectoryAttributes["sn"]?.GetValue<string>() : null;
            user.Email = ldapEntry.DirectoryAttributes.Contains("mail") ? ldapEntry?.DirectoryAttributes["mail"]?.GetValue<string>() : null;

            if (!string.IsNullOrEmpty(user.Domain) && user.Domain.Contains("@"))
            {
                user.Domain = user.Domain.After("@");
            }

            user.SamAccountName = ldapEntry.DirectoryAttributes.Contains("samaccountname") ? ldapEntry?.DirectoryAttributes["samaccountname"]?.GetValue<string>() : null;
            if (!string.IsNullOrEmpty(user.SamAccountName) && user.SamAccountName.Contains("$"))
            {
                user.SamAccountName = user.SamAccountName.Before("$");
            }
            user.Department = ldapEntry.DirectoryAttributes.Contains("department") ? ldapEntry?.DirectoryAttributes["department"]?.GetValue<string>() : null;
            user.PhoneNumber = ldapEntry.DirectoryAttributes.Contains("telephoneNumber") ? ldapEntry?.DirectoryAttributes["telephoneNumber"]?.GetValue<string>() : null;
            user.UserPrincipalName = ldapEntry.DirectoryAttributes.Contains("userprincipalname") ? ldapEntry?.DirectoryAttributes["userprincipalname"]?.GetValue<string>() : null;
            if (!string.IsNullOrEmpty(user.UserPrincipalName) && user.UserPrincipalName.Contains("@"))
            {
                user.UserPrincipalName = user.UserPrincipalName.Before("@");
            }
            user.DistinguishedName = ldapEntry.DirectoryAttributes.Contains("distinguishedName") ? ldapEntry?.DirectoryAttributes["distinguishedName"]?.GetValue<string>() : null;
            user.IsActive = this.IsActiveObject(val);

            // An accountExpires of 0 or Int64.MaxValue leaves AccountExpirationDate unset.
            // Exceptions from the conversion are swallowed, so a value FromFileTimeUtc rejects as
            // out of range also leaves it unset.
            if (ldapEntry.DirectoryAttributes.Contains("accountExpires"))
            {
                try
                {
                    if (Int64.TryParse(ldapEntry.DirectoryAttributes["accountExpires"]?.GetValue<string>(), out long accountExpires))
                    {
                        if (accountExpires != 0 && accountExpires != Int64.MaxValue)
                        {
                            user.AccountExpirationDate = DateTime.FromFileTimeUtc(accountExpires);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            if (ldapEntry.DirectoryAttributes.Contains("pwdLastSet"))
            {
                if (Int64.TryParse(ldapEntry.DirectoryAttributes["pwdLastSet"]?.GetValue<string>(), out var pwdLastSet))
                {
                    if (pwdLastSet != 0)
                    {
                        user.LastPasswordSet = DateTime.FromFileTimeUtc(pwdLastSet);
                    }
                }
            }

            // Here lastLogon sets RealLastLoginDate, while ParseComputerEntry stores the same
            // attribute as LastLogOn.
            if (ldapEntry.DirectoryAttributes.Contains("lastLogon"))
            {
                if (Int64.TryParse(ldapEntry.DirectoryAttributes["lastLogon"]?.GetValue<string>(), out var lastLogon))
                {
                    if (lastLogon != 0)
                    {
                        user.RealLastLoginDate = DateTime.FromFileTimeUtc(lastLogon);
                    }
                }
            }

            try
            {
                // Lockout state comes from lockoutTime, not from a userAccountControl bit. A
                // non-zero time sets both the time and IsAccountLockedOut, zero sets it to false,
                // and a missing or non-numeric value leaves IsAccountLockedOut at its default.
                if (ldapEntry.DirectoryAttributes.Contains("lockoutTime"))
                {
                    if (Int64.TryParse(ldapEntry.DirectoryAttributes["lockoutTime"]?.GetValue<string>(), out var lockoutTime))
                    {
                        if (lockoutTime != 0)
                        {
                            user.AccountLockoutTime = DateTime.FromFileTimeUtc(lockoutTime);
                            user.IsAccountLockedOut = true;
                        }
                        else
                        {
                            user.IsAccountLockedOut = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }

            if (ldapEntry.DirectoryAttributes.Contains("logonCount"))
            {
                if (Int32.TryParse(ldapEntry.DirectoryAttributes["logonCount"]?.GetValue<string>(), out var logonCount))
                {
                    user.LogonCount = logonCount;
                }
            }

            // userAccountControl is parsed again, as Int64, for the password flags. For 66048,
            // which is 65536 + 512, PasswordNeverExpires is true, while UserCannotChangePassword
            // and IsPasswordExpired are false.
            if (ldapEntry.DirectoryAttributes.Contains("userAccountControl"))
            {
                if (Int64.TryParse(ldapEntry.DirectoryAttributes["userAccountControl"]?.GetValue<string>(), out var userAccountControl))
                {
                    user.PasswordNeverExpires = PasswordNeverExpires(userAccountControl);
                    user.UserCannotChangePassword = UserCantChangePassword(userAccountControl);
                    user.IsPasswordExpired = IsPasswordExpired(userAccountControl);
                }
            }


            return user;
        }

        /// <summary>
        /// The objectGUID bytes go to the Guid byte-array constructor, which needs exactly 16 bytes
        /// and reads the first three fields little-endian. Null input gives null.
        /// </summary>
        private string ConvertADIDToGuid(byte[] val)
        {
            return (val != null) ? new Guid(val).ToString() : null;
        }

        /// <summary>
        /// Turns GUID text into one backslash and two lowercase hex digits per byte, in ToByteArray
        /// order. For 00112233-4455-6677-8899-aabbccddeeff the bytes are 33 22 11 00 55 44 77 66 88
        /// 99 aa bb cc dd ee ff, giving \33\22\11\00\55\44\77\66\88\99\aa\bb\cc\dd\ee\ff, which is
        /// 48 characters. Text the Guid constructor cannot parse throws.
        /// </summary>
        public static string ConvertGuidToOctectString(string objectGuid)
        {
            var guid = new Guid(objectGuid);
            var guidBytes = guid.ToByteArray();
            var hexString = "";

            foreach (var b in guidBytes)
            {
                hexString += @"\" + b.ToString("x2");
            }
            return hexString;
        }

        #endregion





        /// <summary>
        /// Tests bit 8388608, which is 2 to the 23rd power, and any other bits do not matter. For
        /// 8389120, which is 8388608 + 512, the result is true.
        /// </summary>
        private static bool IsPasswordExpired(long val)
        {
            var isExpired = false;

            try
            {
                long passwordExpired = 8388608;

                if (Convert.ToBoolean(val & passwordExpired))
                {
                    isExpired = true;
                }
            }
            catch (Exception e)
            {

            }

            return isExpired;
        }

        /// <summary>
        /// Tests bit 65536, which is 2 to the 16th power. The result is true whenever that bit is
        /// set, whatever the other bits hold.
        /// </summary>
        private static bool PasswordNeverExpires(long val)
        {
            var neverExpires = false;

            try
            {
                long didNotExpire = 65536;

                if (Convert.ToBoolean(val & didNotExpire))
                {
                    neverExpires = true;
                }
            }
            catch (Exception e)
            {

            }

            return neverExpires;
        }

        /// <summary>
        /// Tests bit 64, which is 2 to the 6th power; the int mask is widened to long for the AND.
        /// For 576, which is 512 + 64, the result is true.
        /// </summary>
        private static bool UserCantChangePassword(long val)
        {
            var cantChangePassword = false;

            try
            {
                int cantChange = 64;

                if (Convert.ToBoolean(val & cantChange))
                {
                    cantChangePassword = true;
                }
            }
            catch (Exception e)
            {

            }

            return cantChangePassword;
        }

        private static bool IsAccountLocked(long val)
        {
            var isAccountLocked = false;

            try
            {
                long lockout = 16;

                if (Convert.ToBoolean(val & lockout))
                {
                    isAccountLocked = true;
                }
            }
            catch (Exception e)
            {

            }

            return isAccountLocked;
        }

        private static bool PasswordNotRequired(long val)
        {
            var passwordNotRequired = false;

            try
            {
                long notRequired = 32;

                if (Convert.ToBoolean(val & notRequired))
                {
                    passwordNotRequired = true;
                }
            }
            catch (Exception e)
            {

            }

            return passwordNotRequired;
        }
    }
}
