/*
 * Shape of a computer record returned by IDirectoryService's computer queries. IsActive and
 * LastLogOn are nullable, so a record can leave them unset rather than report false or a date.
 */
using System;

namespace ActiveDirectory.Core.ActiveDirectory
{
    public interface IDirectoryDevice
    {
        string Id { get; set; }
        string Name { get; set; }
        string DisplayName { get; set; }
        string SamAccountName { get; set; }
        string Department { get; set; }
        bool? IsActive { get; set; }
        string Location { get; set; }
        string OperatingSystem { get; set; }
        string Version { get; set; }
        string DistinguishedName { get; set; }
        DateTime? LastLogOn { get; set; }
    }
}
