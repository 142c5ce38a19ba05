/*
 * SendCommandAsync delivers a HubRequest, and its Task carries no result, so this call returns no
 * reply.
 */
using System.Threading.Tasks;

namespace SelveVik.AD.Shared
{
    public interface IConnectorCalls
    {
        Task SendCommandAsync(HubRequest hubRequest);
    }
}
