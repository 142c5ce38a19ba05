/*
 * Reads the directory settings from environment variables, has OnPremiseConnectionValidator check
 * them and report the domain, container and bind type, then builds a DirectoryService over the
 * same settings and prints its users, groups, organizational units and computers, in that order.
 * The validation has to come first, because the container it finds is used whenever AD_CONTAINER
 * is unset.
 */
using ActiveDirectory.Core.ActiveDirectory;
using SelveVik.ActiveDirectory.Implementations;
using System;
using System.Threading.Tasks;

namespace DirectoryExample
{
    /// <summary>
    /// Checks the directory settings held in AD_SERVER, AD_PORT, AD_DOMAIN, AD_USERNAME,
    /// AD_PASSWORD and AD_CONTAINER, then lists what the directory holds.
    /// </summary>
    public static class Program
    {
        public static async Task Main()
        {
            var server = Environment.GetEnvironmentVariable("AD_SERVER");
            // When AD_PORT is unset, the port is 389; when it is set to something that is not a
            // whole number, int.Parse throws a FormatException before anything is contacted.
            var port = int.Parse(Environment.GetEnvironmentVariable("AD_PORT") ?? "389");
            var domain = Environment.GetEnvironmentVariable("AD_DOMAIN");
            var username = Environment.GetEnvironmentVariable("AD_USERNAME");
            var password = Environment.GetEnvironmentVariable("AD_PASSWORD");

            var domainInfo = await new OnPremiseConnectionValidator().ValidateOnPremiseADAsync(server, domain, port, username, password);
            Console.WriteLine($"Domain: {domainInfo.Domain}, container: {domainInfo.Container}, bind: {domainInfo.BindType}");

            // Each run gives the configuration a fresh Id, and every field except Container is
            // copied from the variables read above.
            var directoryService = new DirectoryService(new DirectoryConfiguration
            {
                Id = Guid.NewGuid(),
                Server = server,
                Port = port,
                Domain = domain,
                Username = username,
                Password = password,
                Container = Environment.GetEnvironmentVariable("AD_CONTAINER") ?? domainInfo.Container
            });

            // null goes to both GetUsersAsync and GetComputersAsync as their only argument.
            foreach (var user in await directoryService.GetUsersAsync(null))
            {
                Console.WriteLine($"User: {user.Username} ({user.DisplayName})");
            }
            foreach (var group in await directoryService.GetGroupsAsync())
            {
                Console.WriteLine($"Group: {group.SamAccountName}");
            }
            foreach (var unit in await directoryService.GetOrganizationalUnitsAsync())
            {
                Console.WriteLine($"Organizational unit: {unit.DistinguishedName}");
            }
            foreach (var computer in await directoryService.GetComputersAsync(null))
            {
                Console.WriteLine($"Computer: {computer.Name}");
            }
        }
    }
}
