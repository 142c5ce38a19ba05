// Stands in for LdapForNet: a connection to one directory server, handing the work on to
// System.DirectoryServices.Protocols (libldap on Linux, wldap32 on Windows).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static LdapForNet.Native.Native;
using Protocols = System.DirectoryServices.Protocols;

namespace LdapForNet
{
    public class LdapConnection : IDisposable
    {
        /// <summary>
        /// The "Who am I?" extended operation of RFC 4532.
        /// </summary>
        private const string WhoAmIOid = "1.3.6.1.4.1.4203.1.11.3";

        private Protocols.LdapConnection _connection;

        /// <summary>
        /// The Kerberos ticket cache is one for the process, so a ticket is got and used by one
        /// bind at a time.
        /// </summary>
        private static readonly SemaphoreSlim KerberosLock = new SemaphoreSlim(1, 1);

        public TimeSpan Timeout
        {
            get { return this._connection.Timeout; }
            set { this._connection.Timeout = value; }
        }

        /// <summary>
        /// Names the server; LDAPS speaks TLS from the start. Nothing goes over the network until
        /// the bind.
        /// </summary>
        public void Connect(string server, int port, LdapSchema schema = LdapSchema.LDAP, LdapVersion version = LdapVersion.LDAP_VERSION3)
        {
            this._connection = new Protocols.LdapConnection(new Protocols.LdapDirectoryIdentifier(server, port));
            this._connection.AutoBind = false;
            this._connection.SessionOptions.ProtocolVersion = (int)version;
            this._connection.SessionOptions.SecureSocketLayer = schema == LdapSchema.LDAPS;
        }

        /// <summary>
        /// Simple binds with the user name as given. Negotiate binds with the credential on
        /// Windows; elsewhere System.DirectoryServices.Protocols takes no credential for it, so a
        /// Kerberos ticket for the credential is got first with kinit and the bind uses it.
        /// </summary>
        public async Task BindAsync(LdapAuthType authType, LdapCredential credential)
        {
            if (authType == LdapAuthType.Simple)
            {
                this._connection.AuthType = Protocols.AuthType.Basic;
                await this.BindAsync(new NetworkCredential(credential.UserName, credential.Password));
                return;
            }

            this._connection.AuthType = Protocols.AuthType.Negotiate;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                await this.BindAsync(new NetworkCredential(credential.UserName, credential.Password, credential.Realm));
                return;
            }

            await KerberosLock.WaitAsync();
            try
            {
                await GetKerberosTicketAsync(credential);
                await this.BindAsync(null);
            }
            finally
            {
                KerberosLock.Release();
            }
        }

        private Task BindAsync(NetworkCredential networkCredential)
        {
            return Run(() =>
            {
                this._connection.Bind(networkCredential);
                return true;
            });
        }

        public IList<LdapEntry> Search(string @base, string filter, string[] attributes = null, LdapSearchScope scope = LdapSearchScope.LDAP_SCOPE_SUBTREE)
        {
            var request = new SearchRequest(@base, filter, scope) { Attributes = attributes };
            var response = (SearchResponse)this.SendRequestAsync(request).GetAwaiter().GetResult();
            return response.Entries.Select(_ => _.ToLdapEntry()).ToList();
        }

        /// <summary>
        /// Sends one request; a search with a PageResultRequestControl follows the server's cookie
        /// until every page is read, and answers with one SearchResponse.
        /// </summary>
        public Task<DirectoryResponse> SendRequestAsync(DirectoryRequest request, CancellationToken token = default)
        {
            return Run<DirectoryResponse>(() =>
            {
                var protocolsRequest = request.ToProtocolsRequest();
                if (!(request is SearchRequest))
                {
                    var response = this._connection.SendRequest(protocolsRequest);
                    return new DirectoryResponse { ResultCode = (ResultCode)response.ResultCode };
                }

                var pageControl = request.Controls.OfType<PageResultRequestControl>().Select(_ => new Protocols.PageResultRequestControl(_.PageSize)).FirstOrDefault();
                if (pageControl != null)
                {
                    protocolsRequest.Controls.Add(pageControl);
                }

                var searchResponse = new SearchResponse();
                while (true)
                {
                    token.ThrowIfCancellationRequested();
                    var page = (Protocols.SearchResponse)this._connection.SendRequest(protocolsRequest);
                    searchResponse.ResultCode = (ResultCode)page.ResultCode;
                    searchResponse.Entries.AddRange(page.Entries.Cast<Protocols.SearchResultEntry>().Select(ToDirectoryEntry));

                    var cookie = page.Controls.OfType<Protocols.PageResultResponseControl>().FirstOrDefault()?.Cookie;
                    if (pageControl == null || cookie == null || cookie.Length == 0)
                    {
                        return searchResponse;
                    }
                    pageControl.Cookie = cookie;
                }
            }, token);
        }

        public Task DeleteAsync(string dn, CancellationToken token = default)
        {
            return Run(() => this._connection.SendRequest(new Protocols.DeleteRequest(dn)), token);
        }

        /// <summary>
        /// The identity that the server holds for this connection's bind, e.g. "u:CORP\jdoe".
        /// </summary>
        public Task<string> WhoAmI()
        {
            return Run(() =>
            {
                var response = (Protocols.ExtendedResponse)this._connection.SendRequest(new Protocols.ExtendedRequest(WhoAmIOid));
                return response.ResponseValue == null ? string.Empty : Encoding.UTF8.GetString(response.ResponseValue);
            });
        }

        public void Dispose()
        {
            this._connection?.Dispose();
        }

        private static DirectoryEntry ToDirectoryEntry(Protocols.SearchResultEntry entry)
        {
            var directoryEntry = new DirectoryEntry { Dn = entry.DistinguishedName };
            foreach (Protocols.DirectoryAttribute attribute in entry.Attributes.Values)
            {
                var directoryAttribute = new DirectoryAttribute { Name = attribute.Name };
                foreach (byte[] value in attribute.GetValues(typeof(byte[])))
                {
                    directoryAttribute.Add(value);
                }
                directoryEntry.Attributes.Add(directoryAttribute);
            }
            return directoryEntry;
        }

        /// <summary>
        /// Runs a call of System.DirectoryServices.Protocols off the caller's thread and turns its
        /// failures into LdapException.
        /// </summary>
        private static async Task<T> Run<T>(Func<T> call, CancellationToken token = default)
        {
            try
            {
                return await Task.Run(call, token);
            }
            catch (Exception e) when (LdapException.From(e) is LdapException ldapException)
            {
                throw ldapException;
            }
        }

        /// <summary>
        /// kinit reads the password on standard input; a user name holding "@" is taken as an
        /// enterprise name, any other gets the realm in upper case.
        /// </summary>
        private static async Task GetKerberosTicketAsync(LdapCredential credential)
        {
            var start = new ProcessStartInfo("kinit")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            if (credential.UserName?.Contains("@") == true)
            {
                start.ArgumentList.Add("-E");
                start.ArgumentList.Add(credential.UserName);
            }
            else
            {
                start.ArgumentList.Add(string.IsNullOrEmpty(credential.Realm) ? credential.UserName : $"{credential.UserName}@{credential.Realm.ToUpperInvariant()}");
            }

            using (var kinit = Process.Start(start))
            {
                await kinit.StandardInput.WriteLineAsync(credential.Password);
                kinit.StandardInput.Close();
                var output = kinit.StandardOutput.ReadToEndAsync();
                var error = await kinit.StandardError.ReadToEndAsync();
                await output;
                await kinit.WaitForExitAsync();
                if (kinit.ExitCode != 0)
                {
                    throw new LdapException(error.Trim(), ResultCode.InvalidCredentials);
                }
            }
        }
    }
}
