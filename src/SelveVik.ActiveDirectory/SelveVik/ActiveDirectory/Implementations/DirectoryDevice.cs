/*
 * Settable implementation of IDirectoryDevice with auto-properties only. No member has a default,
 * so strings stay null and IsActive and LastLogOn stay unset until a caller fills them.
 */
using System;
using ActiveDirectory.Core.ActiveDirectory;

namespace SelveVik.ActiveDirectory.Implementations
{
    public class DirectoryDevice : IDirectoryDevice
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string SamAccountName { get; set; }
        public string Department { get; set; }
        public bool? IsActive { get; set; }
        public string Location { get; set; }
        public string OperatingSystem { get; set; }
        public string Version { get; set; }
        public DateTime? LastLogOn{ get; set; }
        public string DistinguishedName { get; set; }

    }
}
