/*
 * These are two handlers: one receives ConnectorResponse replies and the other receives HeartBeat
 * reports.
 */
using System.Threading.Tasks;

namespace SelveVik.AD.Shared
{
    public interface IConnectorResponseHandlers
    { 
        Task ConnectorResponseHandler(ConnectorResponse response);
        Task ConnectorHeartbeatHandler(HeartBeat response);
    }
}
