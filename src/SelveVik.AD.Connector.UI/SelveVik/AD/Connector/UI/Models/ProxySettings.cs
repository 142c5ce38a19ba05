namespace SelveVik.AD.Connector.UI.Models
{
    /// <summary>
    /// The proxy between the connector and the hub; used only while Enabled.
    /// </summary>
    public class ProxySettings
    {
        public string Address { get; set; }
        public string Domain { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool Enabled { get; set; }
    }
}
