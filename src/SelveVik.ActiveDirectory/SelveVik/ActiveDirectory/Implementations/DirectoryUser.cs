/*
 * Settable implementation of IDirectoryUser. Most members are plain auto-properties, but Domain
 * trims its stored value on read when it contains "@". Groups and DirectoryOrganizationUnit start
 * as empty instances, so new users never hold null for them.
 */
using ActiveDirectory.Core.ActiveDirectory;
using SelveVik.Extensions;
using System;
using System.Collections.Generic;

namespace SelveVik.ActiveDirectory.Implementations
{
    public class DirectoryUser : IDirectoryUser
    {
        private string _domain;
        /// <summary>
        /// The getter changes state: on the first read of a value containing "@", _domain is
        /// overwritten with _domain.After("@"), and that result is what later reads return. Null or
        /// empty values and values without "@" come back unchanged.
        /// </summary>
        public string Domain
        {
            get
            {
                if (!string.IsNullOrEmpty(_domain) && _domain.Contains("@"))
                {
                    _domain = _domain.After("@");
                    return _domain;
                }
                else
                {
                    return _domain;
                }
            }
            set
            {
                _domain = value;
            }

        }
        /// <summary>
        /// Starts as an empty list, so callers can add groups without a null check.
        /// </summary>
        public List<IDirectoryGroup> Groups { get; set; } = new List<IDirectoryGroup>();

        public string Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string UserPrincipalName { get; set; }
        /// <summary>
        /// Defaults to an empty unit whose Id, Name and DistinguishedName are null, not to null
        /// itself.
        /// </summary>
        public IDirectoryOrganizationUnit DirectoryOrganizationUnit { get; set; } = new DirectoryOrganizationUnit();
        public string Department { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public bool? IsActive { get; set; }
        public string SamAccountName { get; set; }
        public DateTime? AccountExpirationDate { get; set; }
        public bool? PasswordNeverExpires { get; set; }
        public bool? IsAccountLockedOut { get; set; }
        public DateTime? RealLastLoginDate { get; set; }
        public DateTime? AccountLockoutTime { get; set; }
        public int? LogonCount { get; set; }
        public int? BadLogonCount { get; set; }
        public DateTime? LastPasswordSet { get; set; }
        public bool? UserCannotChangePassword { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool? IsPasswordExpired { get; set; }
        public string DistinguishedName { get; set; }
    }
}
