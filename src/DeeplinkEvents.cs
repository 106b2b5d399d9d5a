/*
 * Defines a three-valued connection state and callback signatures for reporting account
 * credentials and server-client connection state.
 */
namespace BeltaTia
{
    enum DeepLinkConnectState { UNKNOWN = -1, DISCONNECTED = 0, CONNECTED = 1 }

    delegate void SendDeeplinkAccount(string id, string password);
    delegate void SendDeeplinkRemoteConnectStat(string server_id, string client_id, DeepLinkConnectState stat);
}
