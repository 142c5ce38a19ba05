/*
 * Shape of a directory user as returned by lookups and passed to AddUserAsync. Identity and
 * contact fields are strings, while account state such as active, locked, password flags, logon
 * counts and dates is nullable, so a record can leave any of it unknown. The user also carries its
 * groups and organizational unit, and a Password field for use when a user is created.
 */
using System;
using System.Collections.Generic;

namespace ActiveDirectory.Core.ActiveDirectory
{
    public interface IDirectoryUser
    {
        string Id { get; set; }
        string Domain { get; set; }
        string Name { get; set; }
        string Username { get; set; }
        string DisplayName { get; set; }
        string UserPrincipalName { get; set; }
        string Department { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string Email { get; set; }
        string PhoneNumber { get; set; }
        bool? IsActive { get; set; }
        string SamAccountName { get; set; }
        DateTime? AccountExpirationDate { get; set; }
        bool? PasswordNeverExpires { get; set; }
        bool? IsAccountLockedOut { get; set; }
        DateTime? RealLastLoginDate { get; set; }
        DateTime? AccountLockoutTime { get; set; }
        int? LogonCount { get; set; }
        int? BadLogonCount { get; set; }
        DateTime? LastPasswordSet { get; set; }
        bool? UserCannotChangePassword { get; set; }
        string Password { get; set; }
        bool? IsPasswordExpired { get; set; }
        string DistinguishedName { get; set; }
        /// <summary>
        /// Holds group records directly, so a user and its memberships travel together in one
        /// object.
        /// </summary>
        List<IDirectoryGroup> Groups { get; set; }
        IDirectoryOrganizationUnit DirectoryOrganizationUnit { get; set; }
    }
}
