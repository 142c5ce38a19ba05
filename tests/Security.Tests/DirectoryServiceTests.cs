/*
 * Integration tests that run the directory service and the connection validator against a live
 * domain controller, whose settings come from DirectoryFixture. The read-only tests rely on seeded
 * objects (jdoe, asmith, PC1, PC2, DC1, Engineers, Marketing, Sales, OU=Staff) already existing.
 * The writing tests create a fresh user through DirectoryFixture.AddUserAsync and only
 * DeletesAUser removes one, so they assume nothing about leftovers from earlier runs. Failures are
 * expected as DirectoryException carrying the server's LDAP result code, and Members reads group
 * membership through its own connection rather than through the service under test.
 */
using LdapForNet;
using LdapForNet.Native;
using SelveVik.ActiveDirectory.Exceptions;
using SelveVik.ActiveDirectory.Implementations;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static Security.Tests.DirectoryFixture;

namespace Security.Tests
{
    public class DirectoryServiceTests
    {
        [Fact]
        public async Task ValidatesAnOnPremiseConnection()
        {
            // With valid credentials on the configured port, the validator is expected to bind
            // with Negotiate and report the domain's container and the DNS name of a controller
            // called dc1.
            var domain = await new OnPremiseConnectionValidator().ValidateOnPremiseADAsync(Server, Domain, Port, Username, Password);

            Assert.True(domain.IsConnected);
            Assert.Equal("Negotiate", domain.BindType);
            Assert.Equal(Container, domain.Container);
            Assert.Equal(Domain, domain.Domain);
            Assert.Equal("dc1." + Domain, domain.DnsHostName);
        }

        [Fact]
        public async Task ARejectedBindRaisesTheServersResultCode()
        {
            // The task is started here and awaited inside ThrowsAsync; the exception stays in the
            // task until it is awaited, so it is still caught there.
            var validation = new OnPremiseConnectionValidator().ValidateOnPremiseADAsync(Server, Domain, Port, Username, "wrong");
            var exception = await Assert.ThrowsAsync<DirectoryException>(() => validation);
            Assert.Equal(Native.ResultCode.InvalidCredentials, exception.ResultCode);
            // The message is expected to be the name of the result code, here InvalidCredentials
            // for code 49, rather than the server's text.
            Assert.Equal("InvalidCredentials", exception.ExceptionMessage);

            var service = new ActiveDirectory.Core.ActiveDirectory.DirectoryService(Configuration("wrong"));
            // A search through the service binds first, so the rejected bind's code reaches the
            // caller before any search runs.
            exception = await Assert.ThrowsAsync<DirectoryException>(() => service.GetUsersAsync(null));
            Assert.Equal(Native.ResultCode.InvalidCredentials, exception.ResultCode);
        }

        [Fact]
        public async Task FallsBackToASimpleBindOnlyWithCredentialsOverLdaps()
        {
            var validator = new OnPremiseConnectionValidator();
            var administratorDn = "CN=Administrator,CN=Users," + Container;

            // Three cases in order: no credentials fail, a DN with its password fails on the plain
            // port, and the same pair succeeds on 636 with a Simple bind.
            await Assert.ThrowsAsync<DirectoryException>(() => validator.ValidateOnPremiseADAsync(Server, Domain, Port));
            await Assert.ThrowsAsync<DirectoryException>(() => validator.ValidateOnPremiseADAsync(Server, Domain, Port, administratorDn, Password));
            Assert.Equal("Simple", (await validator.ValidateOnPremiseADAsync(Server, Domain, 636, administratorDn, Password)).BindType);
        }

        [Fact]
        public async Task ASearchFailureRaisesTheServersResultCode()
        {
            // Searching under a base DN that does not exist makes the server answer NoSuchObject
            // (32), which must come back as the exception's code and message.
            var exception = await Assert.ThrowsAsync<DirectoryException>(() => Service().GetUsersAsync(null, "OU=Missing," + Container));
            Assert.Equal(Native.ResultCode.NoSuchObject, exception.ResultCode);
            Assert.Equal("NoSuchObject", exception.ExceptionMessage);
        }

        [Fact]
        public async Task FindsComputers()
        {
            var service = Service();

            // The lookup takes the sAMAccountName with its trailing $, while Name is expected
            // without it.
            var computer = await service.GetComputerByNameAsync("PC1$");
            Assert.Equal("PC1", computer.Name);

            var byNames = await service.GetComputersByNamesAsync(new List<string> { "PC1$", "PC2$" });
            // Results are sorted before comparing because the order in which the directory returns
            // entries is not asserted.
            Assert.Equal(new[] { "PC1", "PC2" }, byNames.Select(_ => _.Name).OrderBy(_ => _));

            Assert.Contains("DC1", (await service.GetComputersAsync(null)).Select(_ => _.Name));
            // A null query lists every computer, including the controller DC1, while "PC" keeps
            // PC1 and PC2 and leaves DC1 out.
            Assert.Equal(new[] { "PC1", "PC2" }, (await service.GetComputersAsync("PC")).Select(_ => _.Name).OrderBy(_ => _));
        }

        [Fact]
        public async Task FindsUsers()
        {
            var service = Service();

            var user = await service.GetUserByUsernameAsync("jdoe");
            Assert.Equal("John", user.FirstName);
            Assert.Equal("jdoe@corp.example.com", user.Email);
            Assert.Equal(Domain, user.Domain);
            Assert.Equal("jdoe", user.UserPrincipalName);
            Assert.Equal("CN=John Doe," + StaffOu, user.DistinguishedName);
            Assert.NotNull(user.Id);

            var byNames = await service.GetUsersByUsernamesAsync(new List<string> { "jdoe", "asmith" });
            Assert.Equal(new[] { "asmith", "jdoe" }, byNames.Select(_ => _.Username).OrderBy(_ => _));

            Assert.Contains("Administrator", (await service.GetUsersAsync(null)).Select(_ => _.Username));
            // The query "Anna" finds asmith, so a user query is expected to match more than the
            // username.
            Assert.Equal(new[] { "asmith" }, (await service.GetUsersAsync("Anna")).Select(_ => _.Username));
        }

        [Fact]
        public async Task FindsGroupsAndOrganizationalUnits()
        {
            var service = Service();

            var groups = await service.GetGroupsAsync("Engineers");
            Assert.Equal("Engineers", Assert.Single(groups).SamAccountName);
            Assert.True((await service.GetGroupsAsync()).Count() > 2);

            var units = await service.GetOrganizationalUnitsAsync();
            Assert.Contains(StaffOu, units.Select(_ => _.DistinguishedName));
            // The OU query "Sales" must give exactly one unit, and Assert.Single fails on zero or
            // several.
            Assert.Equal("Sales", Assert.Single(await service.GetOrganizationalUnitsAsync("Sales")).Name);
        }

        [Fact]
        public async Task TheComputersAndUsersKeywordsBringTheirContainers()
        {
            var service = Service();

            // The keyword "computers" adds the CN=Computers container to the OUs but not CN=Users;
            // "users" below adds CN=Users, and both keep OU=Staff.
            var computers = (await service.GetOrganizationalUnitsAsync("computers")).Select(_ => _.DistinguishedName).ToList();
            Assert.Contains("CN=Computers," + Container, computers);
            Assert.Contains(StaffOu, computers);
            Assert.DoesNotContain("CN=Users," + Container, computers);

            var users = (await service.GetOrganizationalUnitsAsync("users")).Select(_ => _.DistinguishedName).ToList();
            Assert.Contains("CN=Users," + Container, users);
            Assert.Contains(StaffOu, users);
        }

        [Fact]
        public async Task AQueryIsMatchedLiterally()
        {
            var service = Service();

            // Each query would widen or break an LDAP filter if inserted as filter syntax, so
            // empty results show it is matched as plain text.
            Assert.Empty(await service.GetUsersAsync("*"));
            Assert.Empty(await service.GetComputersAsync("PC)(cn=*"));
            Assert.Empty(await service.GetGroupsAsync("("));
        }

        [Fact]
        public async Task EmptyInputsGiveEmptyAnswers()
        {
            var service = Service();

            // Empty names, empty lists and an empty password give null, empty or false rather than
            // an exception.
            Assert.Null(await service.GetUserByUsernameAsync(""));
            Assert.Null(await service.GetComputerByNameAsync(""));
            Assert.Empty(await service.GetUsersByUsernamesAsync(new List<string>()));
            Assert.Empty(await service.GetComputersByNamesAsync(new List<string>()));
            // An empty password returns false, whereas a wrong one throws, as SetsAPassword shows.
            Assert.False(await service.ValidateDomainCredentialAsync("jdoe", ""));
            Assert.False(await service.DeleteUserAsync(""));
        }

        [Fact]
        public async Task AddsAUser()
        {
            var service = Service();

            var user = await AddUserAsync(service);

            Assert.Equal($"CN={user.Username},{StaffOu}", user.DistinguishedName);
            Assert.Equal("Test", user.FirstName);
            Assert.True(user.IsActive);
            // Validating with the password given at creation shows that the password was set and
            // the account can bind.
            Assert.True(await service.ValidateDomainCredentialAsync(user.Username, "Str0ng-Pa55word!"));
        }

        [Fact]
        public async Task ARefusedPasswordRemovesTheNewUser()
        {
            var service = Service();

            // A five-character password is expected to fail the domain's password rules, and the
            // fixed name "refused" lets the next lookup check for it.
            var exception = await Assert.ThrowsAsync<DirectoryException>(() => AddUserAsync(service, "short", "refused"));

            // The expected code is not a member of ResultCode, so it is compared through a cast.
            Assert.Equal((Native.ResultCode)1001, exception.ResultCode);
            // The user is created before its password is set, so after the refusal that entry must
            // be gone.
            Assert.Null(await service.GetUserByUsernameAsync("refused"));
        }

        [Fact]
        public async Task UpdatesTheNonEmptyFieldsOfAUser()
        {
            var service = Service();
            var user = await AddUserAsync(service);

            // Fields given non-empty values change, while the empty LastName must leave the stored
            // last name as it was.
            await service.UpdateUserAccountAsync(new ActiveDirectory.Core.ActiveDirectory.UpdateUserAccountModel
            {
                Username = user.Username,
                DirectoryOrganizationUnit = new DirectoryOrganizationUnit { DistinguishedName = StaffOu },
                Department = "Sales",
                Email = "new@corp.example.com",
                PhoneNumber = "555-0100",
                LastName = ""
            });

            var updated = await service.GetUserByUsernameAsync(user.Username);
            Assert.Equal("Sales", updated.Department);
            Assert.Equal("new@corp.example.com", updated.Email);
            Assert.Equal("555-0100", updated.PhoneNumber);
            Assert.Equal(user.LastName, updated.LastName);
        }

        [Fact]
        public async Task SetsAPassword()
        {
            var service = Service();
            var user = await AddUserAsync(service);

            // SetPasswordAsync takes the user's DN, while validation below takes the username.
            Assert.True(await service.SetPasswordAsync(user.DistinguishedName, "N3w-Pa55word!"));

            Assert.True(await service.ValidateDomainCredentialAsync(user.Username, "N3w-Pa55word!"));
            // The old password no longer binds, and the failure is thrown with InvalidCredentials
            // instead of being returned as false.
            var exception = await Assert.ThrowsAsync<DirectoryException>(() => service.ValidateDomainCredentialAsync(user.Username, "Str0ng-Pa55word!"));
            Assert.Equal(Native.ResultCode.InvalidCredentials, exception.ResultCode);
        }

        [Fact]
        public async Task AddsAUserToGroupsAndRemovesIt()
        {
            var service = Service();
            var user = await AddUserAsync(service);
            var groups = new[] { "CN=Engineers,CN=Users," + Container, "CN=Marketing,CN=Users," + Container };

            await service.AddUserToGroupsAsync(user.DistinguishedName, groups);
            // Membership is checked through Members, which reads each group's member attribute
            // directly, so the result does not depend on the service's own reads.
            Assert.All(groups, group => Assert.Contains(user.DistinguishedName, Members(group)));

            await service.DeleteUserFromGroupsAsync(user.DistinguishedName, groups);
            Assert.All(groups, group => Assert.DoesNotContain(user.DistinguishedName, Members(group)));
        }

        [Fact]
        public async Task DeletesAUser()
        {
            var service = Service();
            var user = await AddUserAsync(service);

            // DeleteUserAsync takes the DN, and a later lookup by username returning null shows
            // the entry itself is removed.
            Assert.True(await service.DeleteUserAsync(user.DistinguishedName));

            Assert.Null(await service.GetUserByUsernameAsync(user.Username));
        }

        [Fact]
        public async Task KeepsAPoolOfConnections()
        {
            var configuration = Configuration();
            var service = new ActiveDirectory.Core.ActiveDirectory.DirectoryService(configuration);

            // Adding a working configuration to the pool returns true, and the service then
            // answers through it; removing it returns true as well.
            Assert.True(await service.CreateOrUpdateLDAPConnection(configuration));
            Assert.NotNull(await service.GetUserByUsernameAsync("jdoe"));
            Assert.True(await service.RemoveLDAPConnection(configuration));

            // The same configuration object, changed to a wrong password, can no longer be added,
            // and the call reports false rather than throwing.
            configuration.Password = "wrong";
            Assert.False(await service.CreateOrUpdateLDAPConnection(configuration));

            var unreachable = Configuration();
            unreachable.Port = 1;
            // A service built for port 1, where nothing answers, is still constructed, and it can
            // then be given a working configuration that reports true.
            Assert.True(await new ActiveDirectory.Core.ActiveDirectory.DirectoryService(unreachable).CreateOrUpdateLDAPConnection(Configuration()));
        }

        /// <summary>
        /// The members of a group, read straight from the directory.
        /// </summary>
        private static List<string> Members(string groupDn)
        {
            using (var connection = new LdapConnection())
            {
                connection.Connect(Server, Port, Native.LdapSchema.LDAP);
                // The bind is waited on synchronously because Members is called from the
                // synchronous lambdas of Assert.All.
                connection.BindAsync(Native.LdapAuthType.Simple, new LdapCredential { UserName = Username, Password = Password }).GetAwaiter().GetResult();
                // A base-scope search returns only the entry at groupDn itself, and Single throws
                // if the group is not found.
                var group = connection.Search(groupDn, "(objectClass=group)", new[] { "member" }, Native.LdapSearchScope.LDAP_SCOPE_BASE).Single();
                // LDAP leaves out an attribute that has no values, so a group without members has
                // no member entry and yields an empty list.
                return group.Attributes.TryGetValue("member", out var members) ? members : new List<string>();
            }
        }
    }
}
