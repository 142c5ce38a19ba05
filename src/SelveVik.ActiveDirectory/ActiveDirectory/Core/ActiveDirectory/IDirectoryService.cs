/*
 * Contract for reading and changing an LDAP directory, plus managing the stored connection
 * settings for it. Lookups of computers, users, groups and organizational units take an optional
 * container to search under, and the list queries take a query string, which for groups and units
 * may also be omitted. User changes identify the user by id or distinguished name and report
 * success as a bool. Credential checks, adding a user and account updates take the plain values or
 * IDirectoryUser and UpdateUserAccountModel objects. Every directory call accepts a
 * CancellationToken, while the two connection-setting calls do not.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ActiveDirectory.Core.ActiveDirectory
{
    public interface IDirectoryService
    {
        Task<bool> RemoveLDAPConnection(DirectoryConfiguration directoryConfiguration);
        Task<IDirectoryDevice> GetComputerByNameAsync(string name, string container = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<IEnumerable<IDirectoryDevice>> GetComputersAsync(string query, string container = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Batch forms of the single-name and single-username lookups, taking a list and returning
        /// a sequence of records.
        /// </summary>
        Task<IEnumerable<IDirectoryDevice>> GetComputersByNamesAsync(List<string> names, string container = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<IDirectoryUser> GetUserByUsernameAsync(string username, string container = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<IEnumerable<IDirectoryUser>> GetUsersByUsernamesAsync(List<string> usernames, string container = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<IEnumerable<IDirectoryUser>> GetUsersAsync(string query, string container = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<IEnumerable<IDirectoryGroup>> GetGroupsAsync(string query = null, string container = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<IEnumerable<IDirectoryOrganizationUnit>> GetOrganizationalUnitsAsync(string query = null, string container = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<IDirectoryUser> AddUserAsync(IDirectoryUser directoryUser, CancellationToken cancellationToken = default(CancellationToken));
        Task<bool> UpdateUserAccountAsync(UpdateUserAccountModel updateUserAccountModel, CancellationToken cancellationToken = default(CancellationToken));
        Task<bool> DeleteUserAsync(string userIdOrUserDn, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Membership changes return a bare Task, so unlike the bool-returning user calls, a
        /// failure can only show up as a faulted task or thrown exception.
        /// </summary>
        Task AddUserToGroupsAsync(string userIdOrUserDn, IEnumerable<string> groupUserDn, CancellationToken cancellationToken = default(CancellationToken));
        Task DeleteUserFromGroupsAsync(string userIdOrUserDn, IEnumerable<string> groupUserDn, CancellationToken cancellationToken = default(CancellationToken));
        Task<bool> SetPasswordAsync(string userIdOrUserDn, string newPassword, CancellationToken cancellationToken = default(CancellationToken));
        Task<bool> ValidateDomainCredentialAsync(string username, string password, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Pairs with RemoveLDAPConnection: both take a DirectoryConfiguration and report success
        /// as a bool, and neither takes a CancellationToken.
        /// </summary>
        Task<bool> CreateOrUpdateLDAPConnection(DirectoryConfiguration directoryConfiguration);
    }
}
