/*
 * Result of checking a directory domain, as OnPremiseConnectionValidator fills it, including which
 * bind type succeeded.
 */
namespace ActiveDirectory.Core.ActiveDirectory
{
    public interface IDirectoryDomain
    {
        string Domain { get; set; }
        bool IsConnected { get; set; }
        bool IsUserVerified { get; set; }
        string DnsHostName { get; set; }
        string Container { get; set; }
        string BindType { get; set; }
    }
}
