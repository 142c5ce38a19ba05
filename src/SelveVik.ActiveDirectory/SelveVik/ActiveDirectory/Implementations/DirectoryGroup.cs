/*
 * Plain implementation of IDirectoryGroup with auto-properties only. Nothing has a default, so
 * IsSecurityGroup stays null until set, and callers must tell that apart from false.
 */
using ActiveDirectory.Core.ActiveDirectory;

namespace SelveVik.ActiveDirectory.Implementations
{
    public class DirectoryGroup : IDirectoryGroup
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string SamAccountName { get; set; }
        public string UserPrincipalName { get; set; }
        public string DistinguishedName { get; set; }
        public bool? IsSecurityGroup { get; set; }
    }
}
