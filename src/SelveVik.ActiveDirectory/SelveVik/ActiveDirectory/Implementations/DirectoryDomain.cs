/*
 * Plain implementation of IDirectoryDomain. OnPremiseConnectionValidator fills it after a bind
 * succeeds, and both flags stay false until set.
 */
using ActiveDirectory.Core.ActiveDirectory;

namespace SelveVik.ActiveDirectory.Implementations
{
    public class DirectoryDomain: IDirectoryDomain
    {
        public string Domain { get; set; }
        public bool IsConnected { get; set; }
        public bool IsUserVerified { get; set; }
        public string DnsHostName { get; set; }
        public string Container { get; set; }
        public string BindType { get; set; }
    }
}
