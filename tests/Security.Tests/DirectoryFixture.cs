/*
 * Builds the directory settings, services and throwaway users that the integration tests share,
 * all read from environment variables at the moment each property is used. Configuration copies
 * the current values into a fresh DirectoryConfiguration with a new Id on every call, and Service
 * and AddUserAsync build on it. Port parses its variable on each read, so an unset or non-numeric
 * AD_PORT throws as soon as any configuration is built.
 */
using ActiveDirectory.Core.ActiveDirectory;
using SelveVik.ActiveDirectory.Implementations;
using System;
using System.Threading.Tasks;

namespace Security.Tests
{
    /// <summary>
    /// The settings of the domain controller that scripts/dc.sh starts, read from the environment.
    /// </summary>
    public static class DirectoryFixture
    {
        public static string Server => Environment.GetEnvironmentVariable("AD_SERVER");
        public static int Port => int.Parse(Environment.GetEnvironmentVariable("AD_PORT"));
        public static string Domain => Environment.GetEnvironmentVariable("AD_DOMAIN");
        public static string Username => Environment.GetEnvironmentVariable("AD_USERNAME");
        public static string Password => Environment.GetEnvironmentVariable("AD_PASSWORD");
        public static string Container => Environment.GetEnvironmentVariable("AD_CONTAINER");
        /// <summary>
        /// The Staff OU sits directly under the container, so its DN is the container's DN with one
        /// more component in front.
        /// </summary>
        public static string StaffOu => "OU=Staff," + Container;

        /// <summary>
        /// A password passed in replaces the environment's, which lets a test build a configuration
        /// whose bind must fail while every other setting stays valid.
        /// </summary>
        public static DirectoryConfiguration Configuration(string password = null)
        {
            return new DirectoryConfiguration
            {
                Id = Guid.NewGuid(),
                Server = Server,
                Port = Port,
                Domain = Domain,
                Username = Username,
                Password = password ?? Password,
                Container = Container
            };
        }

        public static DirectoryService Service()
        {
            return new DirectoryService(Configuration());
        }

        /// <summary>
        /// Creates a user with a name of its own in OU=Staff, as the hub asks for one.
        /// </summary>
        public static async Task<IDirectoryUser> AddUserAsync(DirectoryService service, string password = "Str0ng-Pa55word!", string username = null)
        {
            // "t" plus the first 12 hex digits of a GUID gives a 13-character name that differs
            // from run to run, so tests that create users can share one directory without
            // colliding.
            username = username ?? "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // The username doubles as the last name, and the user is placed in the Staff OU, so
            // tests can predict both its DN and its fields.
            return await service.AddUserAsync(new DirectoryUser
            {
                Username = username,
                FirstName = "Test",
                LastName = username,
                Domain = Domain,
                Password = password,
                DirectoryOrganizationUnit = new DirectoryOrganizationUnit { DistinguishedName = StaffOu }
            });
        }
    }
}
