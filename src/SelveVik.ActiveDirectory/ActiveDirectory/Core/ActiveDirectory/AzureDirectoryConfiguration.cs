/*
 * Settings for an Azure directory: tenant, application, secret and domain, held as public fields.
 */
namespace ActiveDirectory.Core.ActiveDirectory
{
    public class AzureDirectoryConfiguration
    {
        public string TenantId;
        public string ApplicationId;
        public string Secret;
        public string Domain;
    }
}
