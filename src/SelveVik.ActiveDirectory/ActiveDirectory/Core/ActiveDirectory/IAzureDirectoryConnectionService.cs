/*
 * Contract for adding and removing a return URL on an Azure application found by objectId. Only
 * the add call yields a string result.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ActiveDirectory.Core.ActiveDirectory
{
    public interface IAzureDirectoryConnectionService
    {
        Task<string> AddApplicationUrlOnAzureAsync(string objectId, string returnUrl, CancellationToken cancellationToken = default(CancellationToken));

        Task RemoveApplicationUrlOnAzureAsync(string objectId, string returnUrl, CancellationToken cancellationToken = default(CancellationToken));
    }
}
