/*
 * Wraps a ServerIPC pipe server. The constructor subscribes to four of its events, and Setup opens
 * the local pipe with the given credentials. The handlers forward account updates and
 * remote-control start and stop through two events. The device ID from the latest account event is
 * kept so connection notifications can pair it with the remote device's ID.
 */
using Deeplink_IPC;
using System.ServiceProcess;

namespace BeltaTia
{
    internal class Deeplink
    {
        internal event SendDeeplinkAccount EVENT_SendDeeplinkAccount;
        internal event SendDeeplinkRemoteConnectStat EVENT_SendDeeplinkRemoteConnectStat;

        private ServerIPC m_server;
        /// <summary>
        /// Stays empty until the first account event; connection events before that report an empty
        /// local ID.
        /// </summary>
        private string _machine_device_id = string.Empty;

        public ServerIPC IPCServer { get { return m_server; } }
        public Deeplink()
        {
            m_server = new ServerIPC();
            m_server.EVENT_DeviceInfo += OnDeviceInfo;
            m_server.EVENT_DeviceInfoChanged += OnDeviceInfoChanged;
            m_server.EVENT_RemoteControlStarted += OnRemoteControlStarted;
            m_server.EVENT_RemoteControlStoped += OnRemoteControlStoped;
        }
        public bool Setup(string pipe_name, string auth_id, string auth_pwd)
        {
            // Returns whatever SetupLocalPIPE reports; null is passed through as its fourth
            // argument.
            if (!m_server.SetupLocalPIPE(pipe_name, auth_id, auth_pwd, null, az.bk.i()))
                return false;
            return true;
        }

        private void OnDeviceInfo(int resultCode, string deviceID, string password)
        {
            // Subscribers are notified before the ID is stored, so they receive the new values
            // directly.
            EVENT_SendDeeplinkAccount?.Invoke(deviceID, password);
            _machine_device_id = deviceID;
            Logger.INFO(string.Format(az.bk.J(), deviceID, "******"));
        }
        private void OnDeviceInfoChanged(string deviceID, string password)
        {
            EVENT_SendDeeplinkAccount?.Invoke(deviceID, password);
            _machine_device_id = deviceID;
            Logger.INFO(string.Format(az.bk.j(), deviceID, "******"));
        }
        private void OnRemoteControlStarted(string deviceID)
        {
            // Pairs the stored local ID with the remote ID for subscribers, marked CONNECTED; the
            // stop handler below does the same with DISCONNECTED.
            EVENT_SendDeeplinkRemoteConnectStat?.Invoke(_machine_device_id, deviceID, DeepLinkConnectState.CONNECTED);
            Logger.INFO(string.Format(az.bk.K(), deviceID));
        }
        private void OnRemoteControlStoped(string deviceID)
        {
            EVENT_SendDeeplinkRemoteConnectStat?.Invoke(_machine_device_id, deviceID, DeepLinkConnectState.DISCONNECTED);
            Logger.INFO(string.Format(az.bk.k(), deviceID));
        }
    }
}
