/*
 * Stores the connector's settings as string values under one key in HKEY_LOCAL_MACHINE and reads
 * them back into a HubConnection. Booleans are written with ToString ("True" or "False") and read
 * with bool.TryParse, so a missing or unreadable flag reads as false. SetHubConnection writes
 * every value on each call, and ClearHubConnection relies on that to blank them all. The Version
 * value is never written here, so it survives a clear.
 */
using Microsoft.Win32;
using SelveVik.AD.Connector.UI.Models;

namespace SelveVik.AD.Connector.UI.Helpers
{
    /// <summary>
    /// The settings live under one key in HKEY_LOCAL_MACHINE, where the connector's service reads
    /// them: one value a field, the proxy's beside them with a "Proxy" prefix.
    /// </summary>
    public static class RegistryHelper
    {
        private const string KeyPath = @"SOFTWARE\SelveVik\AD Connector";
        private const string VersionName = "Version";

        public static HubConnection GetHubConnection()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(KeyPath))
            {
                // Without the key, every string reads as null. A value stored as anything but a
                // string (for example a DWORD) also reads as null, because of the as-cast.
                string Read(string name) => key?.GetValue(name) as string;

                // Proxy is always a new, non-null object, even when the key is missing.
                return new HubConnection
                {
                    HubAddress = Read(nameof(HubConnection.HubAddress)),
                    SecretKey = Read(nameof(HubConnection.SecretKey)),
                    LdapServer = Read(nameof(HubConnection.LdapServer)),
                    LdapContainer = Read(nameof(HubConnection.LdapContainer)),
                    LdapUsername = Read(nameof(HubConnection.LdapUsername)),
                    LdapPassword = Read(nameof(HubConnection.LdapPassword)),
                    LdapDomain = Read(nameof(HubConnection.LdapDomain)),
                    LdapPort = Read(nameof(HubConnection.LdapPort)),
                    LdapUseSSL = bool.TryParse(Read(nameof(HubConnection.LdapUseSSL)), out var useSSL) && useSSL,
                    LdapDnsHostName = Read(nameof(HubConnection.LdapDnsHostName)),
                    Proxy = new ProxySettings
                    {
                        Address = Read("ProxyAddress"),
                        Domain = Read("ProxyDomain"),
                        Username = Read("ProxyUsername"),
                        Password = Read("ProxyPassword"),
                        Enabled = bool.TryParse(Read("ProxyEnabled"), out var enabled) && enabled
                    }
                };
            }
        }

        public static void SetHubConnection(HubConnection hubConnection)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(KeyPath))
            {
                // null is stored as an empty string, so after a save or a clear the unset fields
                // read back as "" rather than null. IsUpdateAvailableAsync and the validator's
                // NotEmpty treat "" and null alike. CreateSubKey opens the key for writing, so the
                // process needs write access to HKEY_LOCAL_MACHINE.
                void Write(string name, object value) => key.SetValue(name, value?.ToString() ?? string.Empty);

                Write(nameof(HubConnection.HubAddress), hubConnection.HubAddress);
                Write(nameof(HubConnection.SecretKey), hubConnection.SecretKey);
                Write(nameof(HubConnection.LdapServer), hubConnection.LdapServer);
                Write(nameof(HubConnection.LdapContainer), hubConnection.LdapContainer);
                Write(nameof(HubConnection.LdapUsername), hubConnection.LdapUsername);
                Write(nameof(HubConnection.LdapPassword), hubConnection.LdapPassword);
                Write(nameof(HubConnection.LdapDomain), hubConnection.LdapDomain);
                Write(nameof(HubConnection.LdapPort), hubConnection.LdapPort);
                Write(nameof(HubConnection.LdapUseSSL), hubConnection.LdapUseSSL);
                Write(nameof(HubConnection.LdapDnsHostName), hubConnection.LdapDnsHostName);
                Write("ProxyAddress", hubConnection.Proxy?.Address);
                Write("ProxyDomain", hubConnection.Proxy?.Domain);
                Write("ProxyUsername", hubConnection.Proxy?.Username);
                Write("ProxyPassword", hubConnection.Proxy?.Password);
                // A null Proxy is saved as disabled ("False").
                Write("ProxyEnabled", hubConnection.Proxy?.Enabled ?? false);
            }
        }

        /// <summary>
        /// Blanks every setting; the installed version stays.
        /// </summary>
        public static void ClearHubConnection()
        {
            // A new HubConnection has null strings and a non-null Proxy with Enabled false, so
            // every value becomes "" and ProxyEnabled becomes "False".
            SetHubConnection(new HubConnection());
        }

        /// <summary>
        /// The version that the installer recorded; empty when there is none or the key cannot be
        /// read.
        /// </summary>
        public static string GetApplicationVersion()
        {
            // Any failure is swallowed here and gives "", which Version.TryParse in
            // IsUpdateAvailableAsync rejects, so no update is reported.
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(KeyPath))
                {
                    return key?.GetValue(VersionName) as string ?? string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
