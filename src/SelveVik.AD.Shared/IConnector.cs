/*
 * CallConnectorAsync sends a HubRequest to the connector chosen by its Guid and returns a task
 * that yields that connector's ConnectorResponse.
 */
using System;
using System.Threading.Tasks;

namespace SelveVik.AD.Shared
{
    public interface IConnector
    {
        Task<ConnectorResponse> CallConnectorAsync(Guid connectorId, HubRequest hubRequest);
    }
}
