/*
 * Organizational unit record: an Id, a Name and its distinguished name.
 */
namespace ActiveDirectory.Core.ActiveDirectory
{
    public interface IDirectoryOrganizationUnit
    {
        string Id { get; set; }
        string Name { get; set; }
        string DistinguishedName { get; set; }
    }
}
