using SelveVik.AD.Connector.UI.Models;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace SelveVik.AD.Connector.UI.Helpers
{
    /// <summary>
    /// Talks to the hub at HubConnection.HubAddress, naming the connector by its secret key, and
    /// through the proxy while it is enabled.
    /// </summary>
    public static class HttpClientHelper
    {
        #region The hub's paths

        private const string ConnectorPath = "api/connectors/{0}";
        private const string ConnectorDirectoryPath = "api/connectors/{0}/directory";
        private const string ConnectivityPath = "api/connectivity";
        private const string LatestVersionPath = "api/connectors/latest-version";

        #endregion

        /// <summary>
        /// Asks the hub for the connector that the secret key names; the message tells the user why
        /// it failed.
        /// </summary>
        public static async Task<(bool isSuccess, string message, HubConnection hubConnection)> IsHubSecretKeyValid(HubConnection hubConnection)
        {
            try
            {
                using (var client = CreateClient(hubConnection, hubConnection.Proxy.Enabled))
                using (var response = await client.GetAsync(ConnectorUri(ConnectorPath, hubConnection)))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return (true, string.Empty, hubConnection);
                    }
                    return (false, $"The hub refused the secret key: {(int)response.StatusCode} {response.ReasonPhrase}.", hubConnection);
                }
            }
            catch (Exception ex)
            {
                return (false, $"Could not reach the hub: {ex.Message}", hubConnection);
            }
        }

        /// <summary>
        /// Reads the hub's record of this connector; true while the hub sees it active.
        /// </summary>
        public static async Task<bool> IsConnectorConnected(HubConnection hubConnection)
        {
            using (var client = CreateClient(hubConnection, hubConnection.Proxy.Enabled))
            using (var response = await client.GetAsync(ConnectorUri(ConnectorPath, hubConnection)))
            {
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }
                var connector = await response.Content.ReadFromJsonAsync<SelveVik.AD.Shared.Connector>();
                return connector?.IsActive == true;
            }
        }

        /// <summary>
        /// Reaches the hub's connectivity endpoint through the proxy in the form, enabled or not.
        /// </summary>
        public static async Task<bool> ValidateProxy(HubConnection hubConnection)
        {
            using (var client = CreateClient(hubConnection, true))
            using (var response = await client.GetAsync(ConnectivityPath))
            {
                return response.IsSuccessStatusCode;
            }
        }

        /// <summary>
        /// Hands the hub the directory settings that Setup found; the password stays here.
        /// </summary>
        public static async Task UpdateHubAsync(HubConnection hubConnection)
        {
            var directory = new
            {
                Server = hubConnection.LdapServer,
                Port = int.Parse(hubConnection.LdapPort),
                UseSSL = hubConnection.LdapUseSSL,
                Domain = hubConnection.LdapDomain,
                Container = hubConnection.LdapContainer,
                DnsHostName = hubConnection.LdapDnsHostName
            };
            using (var client = CreateClient(hubConnection, hubConnection.Proxy.Enabled))
            using (var response = await client.PutAsJsonAsync(ConnectorUri(ConnectorDirectoryPath, hubConnection), directory))
            {
                response.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Asks the hub of the stored settings for the latest connector version; an update is
        /// available when it is newer than the installed one.
        /// </summary>
        public static async Task<(bool, string)> IsUpdateAvailableAsync()
        {
            var hubConnection = RegistryHelper.GetHubConnection();
            if (string.IsNullOrEmpty(hubConnection.HubAddress))
            {
                return (false, null);
            }

            using (var client = CreateClient(hubConnection, hubConnection.Proxy.Enabled))
            {
                var latestVersion = await client.GetFromJsonAsync<string>(LatestVersionPath);
                var isNewer = Version.TryParse(latestVersion, out var latest)
                    && Version.TryParse(RegistryHelper.GetApplicationVersion(), out var installed)
                    && latest > installed;
                return (isNewer, latestVersion);
            }
        }

        private static string ConnectorUri(string path, HubConnection hubConnection)
        {
            return string.Format(path, Uri.EscapeDataString(hubConnection.SecretKey ?? string.Empty));
        }

        private static HttpClient CreateClient(HubConnection hubConnection, bool useProxy)
        {
            var handler = new HttpClientHandler();
            if (useProxy && !string.IsNullOrEmpty(hubConnection.Proxy.Address))
            {
                handler.UseProxy = true;
                handler.Proxy = new WebProxy(hubConnection.Proxy.Address)
                {
                    Credentials = string.IsNullOrEmpty(hubConnection.Proxy.Username) ? null : new NetworkCredential(hubConnection.Proxy.Username, hubConnection.Proxy.Password, hubConnection.Proxy.Domain)
                };
            }
            return new HttpClient(handler) { BaseAddress = new Uri(hubConnection.HubAddress.TrimEnd('/') + "/") };
        }
    }
}
