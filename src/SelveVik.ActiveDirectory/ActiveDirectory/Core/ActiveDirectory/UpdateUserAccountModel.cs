/*
 * Input to IDirectoryService.UpdateUserAccountAsync, naming a user by UserDn and Username and
 * carrying account flags, dates, unit and contact fields. Every flag and date is nullable, so each
 * can be left unset in a given call.
 */
using System;

namespace ActiveDirectory.Core.ActiveDirectory
{
    public class UpdateUserAccountModel
    {
        public string UserDn { get; set; }
        public bool? MustChangePasswordOnNextLogin { get; set; }
        public bool? UserCannotChangePassword { get; set; }
        public bool? PasswordNeverExpires { get; set; }
        public DateTime? AccountExpirationDate { get; set; }
        public bool? Enabled { get; set; }
        public bool? UnlockAccount { get; set; }
        public bool? Locked { get; set; }
        public DateTime? PasswordExpirationDate { get; set; }
        public string Username { get; set; }
        public IDirectoryOrganizationUnit DirectoryOrganizationUnit { get; set; }
        public string Department { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
    }
}
