/*
 * Group record returned by IDirectoryService.GetGroupsAsync and held in IDirectoryUser.Groups.
 * IsSecurityGroup is nullable, so it can stay unknown.
 */
namespace ActiveDirectory.Core.ActiveDirectory
{
    public interface IDirectoryGroup
    {
        string Id { get; set; }
        string Name { get; set; }
        string DisplayName { get; set; }
        string SamAccountName { get; set; }
        string UserPrincipalName { get; set; }
        bool? IsSecurityGroup { get; set; }
        string DistinguishedName { get; set; }
    }
}
