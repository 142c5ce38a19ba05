namespace SelveVik.AD.Connector.UI.Models
{
    /// <summary>
    /// The connector's settings: the hub it reports to, the directory it reads and the proxy it
    /// goes through. LdapPort is kept as typed; Setup parses it.
    /// </summary>
    public class HubConnection
    {
        public string HubAddress { get; set; }
        public string SecretKey { get; set; }
        public string LdapServer { get; set; }
        public string LdapContainer { get; set; }
        public string LdapUsername { get; set; }
        public string LdapPassword { get; set; }
        public string LdapDomain { get; set; }
        public string LdapPort { get; set; }
        public bool LdapUseSSL { get; set; }
        public string LdapDnsHostName { get; set; }
        public ProxySettings Proxy { get; set; } = new ProxySettings();
    }
}
