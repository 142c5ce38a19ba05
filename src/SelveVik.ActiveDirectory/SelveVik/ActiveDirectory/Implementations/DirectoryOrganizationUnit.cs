/*
 * Plain implementation of IDirectoryOrganizationUnit; DirectoryUser creates an empty one by
 * default.
 */
using ActiveDirectory.Core.ActiveDirectory;

namespace SelveVik.ActiveDirectory.Implementations
{
    public class DirectoryOrganizationUnit : IDirectoryOrganizationUnit
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DistinguishedName { get; set; }
    }
}
